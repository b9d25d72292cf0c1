namespace Acquire.Library.Logging
{
    using System.Diagnostics;

    using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
    using Microsoft.Practices.EnterpriseLibrary.Logging;
    using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
    using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

    [ConfigurationElementType(typeof(CustomTraceListenerData))]
    public class DebugTraceListener : CustomTraceListener
    {
        #region Public Methods and Operators

        // Trace
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            // Log entries go through the configured formatter when one is present; anything else
            // uses ToString.
            if (data is Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry && this.Formatter != null)
            {
                Debug.WriteLine(this.Formatter.Format((Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry)data));
            }
            else
            {
                // Trace records go to the debug output; WriteLine below stays silent.
                Debug.WriteLine(data.ToString());
            }
        }

        /// <summary>
        ///  Unlike Trace, Write and WriteLine don't have log level info, so we don't want to capture anything here
        /// </summary>
        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
        }

        #endregion
    }
}
