/*
 * Checks how a Direct connection is opened and how its parameters are saved and loaded, against a
 * holes file in the test output directory. DirectData builds the connection string and the
 * temporary parameter-file paths shared with DirectDataTests. The tests cover connecting by
 * connection string or by ODBC name with a trusted flag, and restoring mode and field selection
 * from a saved parameter file. They also cover the error reported for an unreadable source,
 * reloading saved parameters, and how IsSilent changes the selection dialog's answer.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Acquire.Direct;
using Acquire.Direct.Settings;
using Xunit;

namespace Acquire.Tests.Direct
{
    /// <summary>
    /// The data file of the Direct example, read by the engine stand-in in stubs/AcqEngine.
    /// </summary>
    internal static class DirectData
    {
        /// <summary>
        /// The data file sits in the Direct folder under the test output directory. Its path
        /// becomes the SERVER part of the connection string.
        /// </summary>
        internal static readonly string File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Direct", "holes.txt");
        /// <summary>
        /// UID and PWD supply the user that the connection options report back.
        /// </summary>
        internal static readonly string ConnectionString = "DRIVER={acQuire};SERVER=" + File + ";UID=geologist;PWD=secret";

        /// <summary>
        /// Drillholes is the default mode. Callers connect or load data themselves after this
        /// returns.
        /// </summary>
        internal static ISybeViaConnection Open(OperationMode mode = OperationMode.Drillholes)
        {
            return SybeViaFactory.CreateSybeVia().CreateConnection(mode, ConnectionString);
        }

        internal static string TempFile()
        {
            // A GUID in the name gives each call its own .dtd parameter file in the temp folder.
            return Path.Combine(Path.GetTempPath(), "direct-" + Guid.NewGuid().ToString("N") + ".dtd");
        }
    }

    public class DirectConnectionTests
    {
        [Fact]
        public void ConnectionStringConnectsWithItsUser()
        {
            using (ISybeViaConnection connection = DirectData.Open())
            {
                Assert.True(connection.Connect());
                // Odbc keeps the whole connection string as given, while UserName comes from its
                // UID part.
                Assert.Equal(DirectData.ConnectionString, connection.Options.Connection.Odbc);
                Assert.Equal("geologist", connection.Options.Connection.UserName);
            }
        }

        [Fact]
        public void OdbcNameConnectsTrusted()
        {
            // This overload takes the ODBC name, user, password and trusted flag as separate
            // arguments instead of one connection string.
            using (ISybeViaConnection connection = SybeViaFactory.CreateSybeVia().CreateConnection(OperationMode.Drillholes, DirectData.File, "me", "pw", true))
            {
                Assert.True(connection.Connect());
                Assert.True(connection.Options.Connection.IsTrustedConnection);
                Assert.Equal("me", connection.Options.Connection.UserName);
            }
        }

        [Fact]
        public void SelectionFileGivesItsModeAndSelection()
        {
            string file = DirectData.TempFile();
            using (ISybeViaConnection connection = DirectData.Open(OperationMode.PointSamples))
            {
                connection.Connect();
                // Dropping HOLETYPE from the collar fields and applying the options puts that
                // narrower selection into the saved parameters.
                connection.Options.Collar.Fields.Remove(connection.Options.Collar.Fields.First(f => f.Name == "HOLETYPE"));
                connection.ApplySelectionOptions();
                Assert.True(connection.SaveParams(connection.FullParametersData, file));
            }

            ISybeVia direct = SybeViaFactory.CreateSybeVia();
            // The one-argument overload takes mode and selection from the file. The second
            // overload reads the same file but connects with its own ODBC name and user.
            using (ISybeViaConnection fromFile = direct.CreateConnection(file))
            using (ISybeViaConnection withOdbc = direct.CreateConnection(file, DirectData.File, "other", null, false))
            {
                Assert.Equal(OperationMode.PointSamples, fromFile.Mode);
                Assert.DoesNotContain(fromFile.Options.Collar.Fields, f => f.Name == "HOLETYPE");
                Assert.True(withOdbc.GetDataFromAcquire());
                Assert.Equal("other", withOdbc.Options.Connection.UserName);
            }
        }

        [Fact]
        public void BadConnectionStringFailsWithItsError()
        {
            // The SERVER path does not exist, so connecting and loading both fail and exactly one
            // error names that path.
            using (ISybeViaConnection connection = SybeViaFactory.CreateSybeVia().CreateConnection(OperationMode.Drillholes, "SERVER=/no/such/holes.txt"))
            {
                Assert.False(connection.Connect());
                Assert.False(connection.GetDataFromAcquire());
                Assert.StartsWith("Cannot open the data source /no/such/holes.txt", connection.GetErrors().Single());
            }
        }

        [Fact]
        public void SavedParametersLoadBackAndJunkIsRefused()
        {
            string file = DirectData.TempFile();
            using (ISybeViaConnection connection = DirectData.Open())
            {
                connection.Connect();
                IParamData saved = connection.FullParametersData;
                Assert.True(connection.SaveParams(saved, file));
                // Saved parameters load back with equal Data, while a file of plain text is
                // refused with SybeViaException.
                Assert.Equal(saved.Data, connection.LoadParams(file).Data);

                File.WriteAllText(file, "not parameters");
                Assert.Throws<SybeViaException>(() => connection.LoadParams(file));
            }
        }

        [Fact]
        public void SelectionDialogNeedsAnInteractiveConnection()
        {
            using (ISybeViaConnection connection = DirectData.Open())
            {
                // An interactive connection answers OK, and setting IsSilent makes the same call
                // answer Cancel.
                Assert.Equal(DialogResult.OK, connection.ShowSelectionDialog());
                connection.IsSilent = true;
                Assert.Equal(DialogResult.Cancel, connection.ShowSelectionDialog());
            }
        }
    }
}
