/*
 * Holds a log message and an optional description, each with its own argument list, and replaces
 * any null list with an empty array because Log.FormatLogEntry calls ToArray on both lists.
 */
using System.Collections.Generic;

namespace Acquire.Library.Logging
{
    /// <summary>
    /// Message and Description are composite format strings filled from their own argument lists
    /// when the entry is logged.
    /// </summary>
    public class LogEntry
    {
        /// <summary>
        /// Description arguments start empty here; for example, new LogEntry("a {0}", null, 5)
        /// gives MessageArgs [5] and no DescriptionArgs.
        /// </summary>
        public LogEntry(string message, string description = null, params object[] messageArgs)
            : this(message, description, messageArgs, null)
        {
        }

        public LogEntry(string message, string description, object[] messageArgs, object[] descriptionArgs)
        {
            Message = message;
            Description = description;
            // Null argument lists become empty arrays, so the getters never return null.
            this.messageArgs = messageArgs ?? new object[] { };
            this.descriptionArgs = descriptionArgs ?? new object[] { };
        }

        public string Message { get; set; }

        public IEnumerable<object> MessageArgs 
        {
            get
            {
                return messageArgs;
            }
            set
            {
                // The given sequence is stored as it is, so later changes to the caller's array
                // appear when the entry is formatted.
                messageArgs = value ?? new object[] { };
            }
        }

        public string Description { get; set; }

        public IEnumerable<object> DescriptionArgs 
        {
            get
            {
                return descriptionArgs;
            }
            set
            {
                descriptionArgs = value ?? new object[] { };
            }
        }

        /// <summary>
        /// With params, a call with no arguments passes an empty array, while an explicit null goes
        /// through the setter's null check.
        /// </summary>
        public void SetMessageArgs(params object[] args)
        {
            MessageArgs = args;
        }

        public void SetDescriptionArgs(params object[] args)
        {
            DescriptionArgs = args;
        }
        
        private IEnumerable<object> messageArgs;
        private IEnumerable<object> descriptionArgs;
    }
}
