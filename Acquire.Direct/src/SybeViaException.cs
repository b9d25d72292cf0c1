using System;
using System.Runtime.Serialization;

namespace Acquire.Direct
{
    /// <summary>
    /// Defines an Exception class for this assembly.
    /// </summary>
    [Serializable]
    public class SybeViaException : Exception
    {
        /// <summary>
        /// Default exception message for client serialized exceptions.
        /// </summary>
        private const string SybeViaExceptionMessage = "acQuire Direct error";

        /// <summary>
        /// Defines an Exception class for this assembly.
        /// </summary>
        public SybeViaException() : base(SybeViaExceptionMessage + ".")
        {
        }

        /// <summary>
        /// Defines the Exception that takes a single message string as the input.
        /// </summary>
        /// <param name="message">
        /// Message to attached to the Exception.
        /// </param>
        public SybeViaException(string message) : base(SybeViaExceptionMessage + ": " + message)
        {
        }

        /// <summary>
        /// Defines the Exception that takes a message string and an inner exception as input.
        /// </summary>
        /// <param name="message">
        /// Message attached to the Exception.
        /// </param>
        /// <param name="innerException">
        /// Inner exception to be used.
        /// </param>
        public SybeViaException(string message, Exception innerException) :
            base(SybeViaExceptionMessage + ": " + message, innerException)
        {
        }

        /// <summary>
        /// Defines a serializable Exception object.
        /// </summary>
        /// <param name="serializatioInfo">
        /// Serialization info for this Exception.
        /// </param>
        /// <param name="streamingContext">
        /// The streaming context this instance was created in.
        /// </param>
        protected SybeViaException(SerializationInfo serializatioInfo,
            StreamingContext streamingContext)
            : base(serializatioInfo, streamingContext)
        {
        }
    }
}
