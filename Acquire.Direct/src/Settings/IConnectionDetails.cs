/*
 * Connection settings: ODBC name, user name and trusted-connection flag; the password can be set
 * only through SetPassword and has no getter.
 */
namespace Acquire.Direct.Settings
{
    public interface IConnectionDetails
    {
        #region Public Properties

        string Odbc { get; set; }

        string UserName { get; set; }

        bool IsTrustedConnection { get; set; }

        #endregion Public Properties

        #region Public Methods

        void SetPassword(string password);

        #endregion Public Methods
    }
}
