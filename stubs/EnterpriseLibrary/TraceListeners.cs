// Stand-in for Enterprise Library's trace listeners (Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners): the base of
// custom listeners, the two wrappers the writer puts around each configured listener, and a rolling flat file listener that
// appends formatted entries to the file its fileName attribute names.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    public abstract class CustomTraceListener : TraceListener
    {
        public ILogFormatter Formatter { get; set; }
    }

    /// <summary>
    /// Passes everything to the wrapped listener, first checking that listener's own filter.
    /// </summary>
    public abstract class WrapperTraceListener : TraceListener
    {
        protected WrapperTraceListener(TraceListener innerTraceListener)
        {
            InnerTraceListener = innerTraceListener;
            Name = innerTraceListener.Name;
        }

        public TraceListener InnerTraceListener { get; private set; }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            var filter = InnerTraceListener.Filter;
            if (filter == null || filter.ShouldTrace(eventCache, source, eventType, id, null, null, data, null))
            {
                InnerTraceListener.TraceData(eventCache, source, eventType, id, data);
            }
        }

        public override void Write(string message)
        {
            InnerTraceListener.Write(message);
        }

        public override void WriteLine(string message)
        {
            InnerTraceListener.WriteLine(message);
        }

        public override void Flush()
        {
            InnerTraceListener.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                InnerTraceListener.Dispose();
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Copies the listener's configuration attributes (fileName and the like) into its Attributes.
    /// </summary>
    public class AttributeSettingTraceListenerWrapper : WrapperTraceListener
    {
        public AttributeSettingTraceListenerWrapper(TraceListener innerTraceListener, NameValueCollection attributes)
            : base(innerTraceListener)
        {
            foreach (string key in attributes)
            {
                innerTraceListener.Attributes[key] = attributes[key];
            }
        }
    }

    /// <summary>
    /// The outer wrapper the writer hands its sources.
    /// </summary>
    public class ReconfigurableTraceListenerWrapper : WrapperTraceListener
    {
        public ReconfigurableTraceListenerWrapper(TraceListener innerTraceListener)
            : base(innerTraceListener)
        {
        }
    }

    /// <summary>
    /// Appends each entry, formatted by the configured formatter, to the file named by the fileName attribute (environment
    /// variables expanded, the folder made when missing). When the rolling attribute is Minute and the file was last
    /// written in an earlier minute, the file is first renamed with that time.
    /// </summary>
    public class RollingFlatFileTraceListener : CustomTraceListener
    {
        private readonly object sync = new object();

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            var entry = data as LogEntry;
            WriteLine(entry != null && Formatter != null ? Formatter.Format(entry) : data.ToString());
        }

        public override void Write(string message)
        {
            Append(message);
        }

        public override void WriteLine(string message)
        {
            Append(message + Environment.NewLine);
        }

        private void Append(string text)
        {
            var fileName = Environment.ExpandEnvironmentVariables(Attributes["fileName"]);
            lock (sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
                Roll(fileName);
                File.AppendAllText(fileName, text);
            }
        }

        private void Roll(string fileName)
        {
            var interval = Attributes["rolling"];
            if (string.IsNullOrEmpty(interval) || interval == "None" || !File.Exists(fileName))
            {
                return;
            }

            var lastWrite = File.GetLastWriteTime(fileName);
            if (IntervalStart(lastWrite, interval) == IntervalStart(DateTime.Now, interval))
            {
                return;
            }

            var folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            var baseName = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            var archive = Path.Combine(folder, baseName + "." + lastWrite.ToString("yyyyMMdd-HHmm", CultureInfo.InvariantCulture) + extension);
            File.Delete(archive);
            File.Move(fileName, archive);
        }

        private static DateTime IntervalStart(DateTime time, string interval)
        {
            switch (interval)
            {
                case "Minute": return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0);
                default: throw new ConfigurationErrorsException("The rolling interval " + interval + " is not known.");
            }
        }
    }
}
