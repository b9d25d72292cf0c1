using Acquire.Direct.Settings;

namespace Acquire.Direct
{
    /// <summary>
    /// Root class for acQuire Direct. All objects in the Direct workflow start here.
    /// </summary>
    internal class SybeVia : ISybeVia
    {
        /// <summary>
        /// Creates connection from connecting string.
        /// </summary>
        /// <param name="mode">
        /// Mode that should be used for specified connection.
        /// </param>
        /// <param name="connectionString">
        /// Connection string without defined database, i.e. "[DRIVER={SQL Server}];
        /// SERVER=???;UID=???;PWD=???;TRUSTED_CONNECTION?"
        /// </param>
        /// <returns>
        /// An object representing acQuire Direct connection object.
        /// </returns>
        public ISybeViaConnection CreateConnection(OperationMode mode, string connectionString)
        {
            // The caller supplies the mode explicitly here, unlike the selection file overloads,
            // which derive it from the loaded selection.
            SybeViaConnection connection = new SybeViaConnection(mode, false);
            // Only the connection string is set on this path; no selection file is loaded.
            connection.SetConnectionString(connectionString);
            return connection;
        }

        /// <summary>
        /// Creates connection from the odbc name and credentials.
        /// </summary>
        /// <param name="mode">
        /// Mode that should be used for specified connection.
        /// </param>
        /// <param name="odbcName">
        /// Name of odbc connection.
        /// </param>
        /// <param name="userName">
        /// User name to access database.
        /// </param>
        /// <param name="password">
        /// Password to access database.
        /// </param>
        /// <param name="trustedConnection">
        /// Should trusted connection be used.
        /// </param>
        /// <returns>
        /// An object representing acQuire Direct connection object.
        /// </returns>
        public ISybeViaConnection CreateConnection(OperationMode mode, string odbcName,
            string userName, string password, bool trustedConnection)
        {
            SybeViaConnection connection = new SybeViaConnection(mode, false);
            // The mode is fixed by the caller, and no selection is loaded on this path.
            connection.SetConnection(odbcName, userName, password, trustedConnection);
            return connection;
        }

        /// <summary>
        /// Creates connection from standard *.atq selection file.
        /// </summary>
        /// <param name="selectionFilePath">
        /// Path to *.atq selection file.
        /// </param>
        /// <returns>
        /// An object representing acQuire Direct connection object.
        /// </returns>
        public ISybeViaConnection CreateConnection(string selectionFilePath)
        {
            SybeViaConnection connection = new SybeViaConnection();
            // The selection must be loaded before SetModeFromSelection, because the mode is read
            // from the loaded parameters. Swapping the two calls would take the mode from the
            // connection before any selection was read.
            connection.LoadAndSetParams(selectionFilePath);
            connection.SetModeFromSelection();

            return connection;
        }

        /// <summary>
        /// Creates connection for acQuire Direct.
        /// </summary>
        /// <param name="selectionFilePath">
        /// Path to *.atq selection file.
        /// </param>
        /// <param name="connectionString">
        /// Connection string without defined database, i.e. "[DRIVER={SQL Server}];
        /// SERVER=???;UID=???;PWD=???;TRUSTED_CONNECTION?"
        /// </param>
        /// <returns>
        /// An object representing acQuire Direct connection object.
        /// </returns>
        public ISybeViaConnection CreateConnection(string selectionFilePath, string connectionString)
        {
            SybeViaConnection connection = new SybeViaConnection();
            // The connection string is set before the selection file is loaded and before the mode
            // is derived from it.
            connection.SetConnectionString(connectionString);
            connection.LoadAndSetParams(selectionFilePath);
            connection.SetModeFromSelection();

            return connection;
        }

        /// <summary>
        /// Creates connection for acQuire Direct.
        /// </summary>
        /// <param name="selectionFilePath">
        /// Path to *.atq selection file.
        /// </param>
        /// <param name="odbcName">
        /// Name of odbc connection.
        /// </param>
        /// <param name="userName">
        /// User name to access database.
        /// </param>
        /// <param name="password">
        /// Password to access database.
        /// </param>
        /// <param name="trustedConnection">
        /// Should trusted connection be used.
        /// </param>
        /// <returns>
        /// An object representing acQuire Direct connection object.
        /// </returns>
        public ISybeViaConnection CreateConnection(string selectionFilePath, string odbcName,
            string userName, string password, bool trustedConnection)
        {
            SybeViaConnection connection = new SybeViaConnection();
            // This keeps the same load-then-mode order as the single path overload.
            connection.LoadAndSetParams(selectionFilePath);
            connection.SetModeFromSelection();
            // The ODBC name and credentials are applied after the selection file has been read.
            // This makes them the last connection values written to this object.
            connection.SetConnection(odbcName, userName, password, trustedConnection);

            return connection;
        }
    }
}
