/*
 * Holds the database connection details: an ODBC source name, a user name, a password and a
 * trusted-connection flag. SetData and GetData move the first three between these fields and an
 * AcqParamStruct3, and LogData writes the ODBC name and user to a log stream.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// Interface defining database connection strings
    /// </summary>
    internal class ConnectionDetails : IConnectionDetails
    {
        #region Fields

        private string odbc;
        private string userName;
        private string password;
        private bool trustedConnection;

        #endregion

        public ConnectionDetails()
        {
            // All three strings start empty rather than null, so reads before SetData return empty
            // strings.
            odbc = string.Empty;
            userName = string.Empty;
            password = string.Empty;
        }

        #region IConnectionDetail

        public string Odbc
        {
            get { return odbc; }
            set { odbc = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
        public bool IsTrustedConnection
        {
            get { return trustedConnection; }
            set { trustedConnection = value; }
        }
        /// <summary>
        /// The password can be set but has no getter here; GetData reads the private field directly
        /// to write it back to the struct.
        /// </summary>
        public void SetPassword(string password)
        {
            this.password = password;
        }
        #endregion

        /// <summary>
        /// Only the ODBC name, user and password are copied; IsTrustedConnection keeps whatever
        /// value it already had.
        /// </summary>
        internal void SetData(AcqParamStruct3 acqSettings)
        {
            Odbc = acqSettings.ODBC;
            UserName = acqSettings.User;
            SetPassword(acqSettings.Password);
        }
        internal void GetData(AcqParamStruct3 acqSettings)
        {
            acqSettings.ODBC = Odbc;
            acqSettings.User = UserName;
            acqSettings.Password = password;
        }
        /// <summary>
        /// The password is left out of the log.
        /// </summary>
        internal void LogData(StreamWriter writer)
        {
            writer.WriteLine("\nConnection settings");

            writer.WriteLine("ODBC: " + Odbc);
            writer.WriteLine("User: " + UserName);
            
        }
    }
}
