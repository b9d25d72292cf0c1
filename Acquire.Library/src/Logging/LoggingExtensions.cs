using System;
using System.Collections.Generic;

namespace Acquire.Library.Logging
{
    /// <summary>
    /// Extension methods on the object type for simple performing common tasks throughout the application.
    /// </summary>
    public static class LoggingExtensions
    {
        /// <summary>
        /// Instantiates a new LogEntry entry type.
        /// </summary>
        /// <param name="owner">The owning class.</param>
        /// <param name="developerId">The developer id for the owning class.</param>
        /// <param name="message">The message with string formatting placeholders, eg {0}, {1}, etc.</param>
        /// <param name="description">The description with string formatting placeholders, eg {0}, {1}, etc.</param>
        /// <param name="arguments">An collection containing the parameters sent to the message.</param>
        /// <returns></returns>
        public static LogEntry CreateLogEntry(this object owner, string developerId, string message, string description = null, params object[] arguments)
        {
            return new LogEntry(message, description, arguments);
        }

        /// <summary>
        /// Instantiates a new LogEntry entry type.
        /// </summary>
        /// <param name="owner">The owning class.</param>
        /// <param name="developerId">The developer id for the owning class.</param>
        /// <param name="message">The message with string formatting placeholders, eg {0}, {1}, etc.</param>
        /// <param name="description">The description with string formatting placeholders, eg {0}, {1}, etc.</param>
        /// <param name="messageArgs">An collection containing the parameters sent to the message.</param>
        /// <param name="descriptionArgs">An collection containing the parameters sent to the description.</param>
        /// <returns></returns>
        public static LogEntry CreateLogEntry(this object owner, string developerId, string message, string description, object[] messageArgs, object[] descriptionArgs)
        {
            // DescriptionArgs is set after construction; its setter turns null into an empty
            // array.
            var log = CreateLogEntry(owner, developerId, message, description, messageArgs);
            log.DescriptionArgs = descriptionArgs;

            return log;
        }

        /// <summary>
        /// This returns 0 in every case and writes nothing.
        /// </summary>
        public static long LogToStore(string logType, string message, IList<Tuple<string, Exception>> exceptions = null)
        {
            // originally this function was adding the loggin to a table in the PowerApps dataStore
            // in newer version the log messages may only be output to rolling flat files so DataStore
            // information is no longer available.

            if (message.Length > 4000)
            {
                message = message.Substring(0, 3999) + "…";
            }

            return 0;
        }
    }
}
