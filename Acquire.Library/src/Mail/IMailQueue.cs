using Acquire.Library.Database;
using Acquire.Library.Settings;

namespace Acquire.Library.Mail
{
    /// <summary>
    /// Stores outgoing mail in the database and sends it later in a batch.
    /// </summary>
    public interface IMailQueue
    {
        /// <summary>
        /// Get the next record (for queueing);
        /// Add message to unsent mssage queue.
        /// </summary>
        /// <param name="context">database connection</param>
        /// <param name="mailModel">the mail model data</param>
        /// <returns>>true upon successfuladd</returns>
        bool AddMessage(IDatabaseAccess context, MailModel mailModel);

        /// <summary>
        /// Send all mail messages in the queue.
        /// </summary>
        /// <param name="context">database connection</param>
        /// <param name="mailConfigurationModel">The mail configuration settings</param>
        /// <returns>true upon success</returns>
        bool SendAllMail(IDatabaseAccess context, MailConfigurationModel mailConfigurationModel);

    }
}
