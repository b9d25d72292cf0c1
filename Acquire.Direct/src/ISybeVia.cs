/*
 * Declares the entry point for opening connections, in two families. One family takes an operation
 * mode with a connection string, or with an ODBC name and credentials. The other takes a selection
 * file path alone, with a connection string, or with ODBC details.
 */
using Acquire.Direct.Settings;

namespace Acquire.Direct
{
    /// <summary>
    /// Root of the acQuire Direct API: creates connections, see <see cref="SybeViaFactory"/>.
    /// </summary>
    public interface ISybeVia
    {
        ISybeViaConnection CreateConnection(OperationMode mode, string connectionString);

        ISybeViaConnection CreateConnection(OperationMode mode, string odbcName,
            string userName, string password, bool trustedConnection);

        /// <summary>
        /// The selection file overloads take no OperationMode argument.
        /// </summary>
        ISybeViaConnection CreateConnection(string selectionFilePath);

        ISybeViaConnection CreateConnection(string selectionFilePath, string connectionString);

        ISybeViaConnection CreateConnection(string selectionFilePath, string odbcName,
            string userName, string password, bool trustedConnection);
    }
}
