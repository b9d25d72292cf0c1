/*
 * Runs ReflexIntegration.SaveLatestData against a local Hub server on a free port and a fresh SQL
 * Server database from SqlServerFixture, then checks what the integration stored, which settings
 * it updated and what it wrote to AUTO_LOG. ReflexFetchTests also holds two helpers that the other
 * classes call: SaveSettings writes the ApiUrl, ApiSubscriptionKey and IntegrationKey settings
 * that point a fetch at the hub, and ReflexLog reads back the Reflex entries with LOGTYPEID 2.
 * Each class takes its own fixture, so the successful, refused and failed fetches land in separate
 * databases and their logs do not mix.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Acquire.Library.Database;
using Acquire.Library.Security;
using Acquire.Library.Settings;
using Acquire.Reflex;
using Acquire.Tests.Database;
using ReflexHubStandIn;
using Xunit;

namespace Acquire.Tests.Reflex
{
    /// <summary>
    /// A fetch from the hub stand-in into a database of its own that holds the Reflex settings.
    /// </summary>
    public class ReflexFetchTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture database;

        public ReflexFetchTests(SqlServerFixture database)
        {
            this.database = database;
        }

        [Fact]
        public void OnePassStoresConfirmsAndLogsTheHubsDataAndTheNextPassStoresNothing()
        {
            // payload.json is read from the test output folder, and the test expects the stored
            // INTEGRATIONDATA to equal this text unchanged.
            var payload = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "payload.json"));
            // The same port goes to the hub and, through SaveSettings, into ApiUrl, so the two
            // must always be passed together.
            var port = SqlServerFixture.FreePort();
            // The hub takes the integration and subscription keys it accepts; SaveSettings below
            // writes matching values, while ReflexLogTests writes a different subscription key to
            // make a fetch fail.
            using (var hub = new Hub(port, payload, "integration-key", "subscription-key"))
            {
                // The hub is started before the settings are saved and before any fetch, so every
                // SaveLatestData call finds it listening.
                hub.Start();
                var db = new DatabaseAccess(database.ConnectionString);
                SaveSettings(db, port, "subscription-key");

                // One instance makes three passes in a row; every count checked below is that of a
                // single pass, so the second and third passes must add nothing.
                var reflex = new ReflexIntegration();
                reflex.SaveLatestData(db);
                reflex.SaveLatestData(db);
                reflex.SaveLatestData(db);

                // Loads the rows for every value of the section enum; 17 rows sharing one
                // INTEGRATIONID are the sections of one pass, and a stored repeat pass would bring
                // a second id.
                var sections = db.LoadIntegrationData(Enum.GetValues(typeof(ReflexIntegrationSectionTypes)).Cast<ReflexIntegrationSectionTypes>());
                Assert.Equal(17, sections.Count);
                Assert.Single(sections.Select(s => s["INTEGRATIONID"]).Distinct());
                // Only the first row is checked for the payload text and the type name Reflex.
                Assert.Equal(payload, sections[0]["INTEGRATIONDATA"]);
                Assert.Equal("Reflex", sections[0]["INTEGRATIONTYPE"]);
                Assert.True(new DatabaseSettings(db).TryGetSetting(new Setting("Reflex", "LastSuccessfulDate"), out string lastSuccess));
                // An unmarked parsed time is treated as local by ToUniversalTime before it is
                // compared with UtcNow; the five-minute window shows the value was written by this
                // run.
                Assert.True(DateTime.UtcNow - DateTime.Parse(lastSuccess).ToUniversalTime() < TimeSpan.FromMinutes(5));
                // After three passes the log holds one message of this type, so passes that store
                // nothing log nothing here.
                Assert.Equal(new[] { "Received latest Reflex data from API" }, ReflexLog(database.ConnectionString));
            }
        }

        /// <summary>
        /// Points the Reflex settings at the hub on the port, with the subscription key as the settings
        /// hold it: encoded, in an XmlSerializer byte[] document.
        /// </summary>
        internal static void SaveSettings(DatabaseAccess db, int port, string subscriptionKey)
        {
            using (var writer = new StringWriter())
            {
                // The key is stored as the settings hold it: SimpleEncode's bytes serialised by
                // XmlSerializer as a byte[] document, which puts them in base64 inside XML, so the
                // integration must undo both layers to read the key.
                new XmlSerializer(typeof(byte[])).Serialize(writer, FileObfuscation.SimpleEncode(subscriptionKey));
                var settings = new DatabaseSettings(db);
                settings.SetSetting(new Setting("Reflex", "ApiUrl"), $"http://127.0.0.1:{port}/api/data");
                settings.SetSetting(new Setting("Reflex", "ApiSubscriptionKey"), writer.ToString());
                settings.SetSetting(new Setting("Reflex", "IntegrationKey"), "integration-key");
                // Nothing reaches the database until Save.
                settings.Save();
            }
        }

        /// <summary>
        /// Returns the MESSAGE of each AUTO_LOG row whose CONTEXT is Reflex and whose LOGTYPEID is
        /// 2, in the order the reader gives them; an empty list means there is none.
        /// </summary>
        internal static List<string> ReflexLog(string connectionString)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("SELECT [MESSAGE] FROM [dbo].[AUTO_LOG] WHERE [CONTEXT] = 'Reflex' AND [LOGTYPEID] = 2", connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    var messages = new List<string>();
                    while (reader.Read())
                    {
                        messages.Add(reader.GetString(0));
                    }

                    return messages;
                }
            }
        }
    }

    /// <summary>
    /// A fetch from a database of its own that holds no Reflex settings.
    /// </summary>
    public class ReflexMissingSettingsTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture database;

        public ReflexMissingSettingsTests(SqlServerFixture database)
        {
            this.database = database;
        }

        [Fact]
        public void FetchWithoutSettingsIsLoggedAndRefused()
        {
            var db = new DatabaseAccess(database.ConnectionString);

            // Assert.Throws requires exactly Exception, not a subclass, so the refusal must throw
            // that base type.
            var error = Assert.Throws<Exception>(() => new ReflexIntegration().SaveLatestData(db));

            // The thrown message is the only Reflex entry in the log, so the refusal is logged as
            // well as thrown.
            Assert.Equal(new[] { error.Message }, ReflexFetchTests.ReflexLog(database.ConnectionString));
            // Nothing is stored for a refused fetch, checked here with the EzGyroSurvey section.
            Assert.Empty(db.LoadIntegrationData(new[] { ReflexIntegrationSectionTypes.EzGyroSurvey }));
        }
    }

    /// <summary>
    /// The integration's own log, from a database of its own, paged newest first.
    /// </summary>
    public class ReflexLogTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture database;

        public ReflexLogTests(SqlServerFixture database)
        {
            this.database = database;
        }

        [Fact]
        public void GetLogsPagesTheRefusedAndFailedFetchesNewestFirst()
        {
            var db = new DatabaseAccess(database.ConnectionString);
            var reflex = new ReflexIntegration();
            // This first fetch runs before any settings exist and is refused.
            var refused = Assert.Throws<Exception>(() => reflex.SaveLatestData(db));
            var port = SqlServerFixture.FreePort();
            using (var hub = new Hub(port, "[]", "integration-key", "subscription-key"))
            {
                hub.Start();
                // The settings now reach the hub, but with a subscription key it does not accept,
                // so this fetch fails instead of being refused.
                ReflexFetchTests.SaveSettings(db, port, "wrong-key");
                var failed = Assert.Throws<Exception>(() => reflex.SaveLatestData(db));

                // With no paging arguments both entries come back, newest first: the failure, then
                // the refusal.
                var logs = reflex.GetLogs(db).ToList();
                Assert.Equal(new[] { failed.Message, refused.Message }, logs.Select(l => l.Message));
                Assert.True(logs[0].Date >= logs[1].Date && DateTime.UtcNow - logs[1].Date < TimeSpan.FromMinutes(5));
                // A page size of 1 keeps only the newest entry.
                Assert.Equal(failed.Message, Assert.Single(reflex.GetLogs(db, 1)).Message);
                // With 50 per page, a page index of 1 would hold nothing for two entries, so the
                // returned refusal shows the third argument skips that many entries from the
                // newest.
                Assert.Equal(refused.Message, Assert.Single(reflex.GetLogs(db, 50, 1)).Message);
            }
        }
    }
}
