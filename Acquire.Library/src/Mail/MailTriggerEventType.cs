namespace Acquire.Library.Mail
{
    /// <summary>
    /// Data of the Mail Trigger Event type.
    /// </summary>
    public enum MailTriggerEventType
    {
        /// <summary>
        /// Success
        /// </summary>
        Success,
        /// <summary>
        /// Failure.
        /// </summary>
        Failure,
        /// <summary>
        /// Success, Failure, NotRun, Cancelled and Finished keep their implicit values 0 to 4, so
        /// inserting a member shifts every value after it.
        /// </summary>
        NotRun,
        /// <summary>
        /// Cancelled
        /// </summary>
        Cancelled,
        /// <summary>
        /// Finished
        /// </summary>
        Finished
    }
}
