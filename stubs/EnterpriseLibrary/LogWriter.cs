// Stand-in for Enterprise Library's log writer (Microsoft.Practices.EnterpriseLibrary.Logging and .Logging.Filters): builds the
// formatters, listeners and trace sources a loggingConfiguration section names, and sends each entry to the listeners of the
// sources its categories match. The section may name no log filters.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Filters;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Filters
{
    public interface ILogFilter
    {
    }

    /// <summary>
    /// The priority range Log reads from a configured filter; the writer builds none.
    /// </summary>
    public class PriorityFilter : ILogFilter
    {
        public int MinimumPriority { get; private set; }

        public int MaximumPriority { get; private set; }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        public LogEntry()
        {
            Message = string.Empty;
            Categories = new List<string>();
            Priority = -1;
            Severity = TraceEventType.Information;
            TimeStamp = DateTime.UtcNow;
        }

        public string Message { get; set; }

        public ICollection<string> Categories { get; set; }

        public int Priority { get; set; }

        public int EventId { get; set; }

        public TraceEventType Severity { get; set; }

        public DateTime TimeStamp { get; set; }
    }

    public interface ILogFormatter
    {
        string Format(LogEntry log);
    }

    /// <summary>
    /// Fills a template's tokens from an entry: {timestamp} (UTC) or {timestamp(local)}, {message}, {category} and
    /// {severity}. Unknown tokens are left as they are.
    /// </summary>
    public class TextFormatter : ILogFormatter
    {
        private readonly string template;

        public TextFormatter(string template)
        {
            this.template = template;
        }

        public string Format(LogEntry log)
        {
            return Regex.Replace(template, @"\{(\w+)(?:\((\w+)\))?\}", match => FormatToken(log, match.Groups[1].Value, match.Groups[2].Value) ?? match.Value);
        }

        private static string FormatToken(LogEntry log, string token, string argument)
        {
            switch (token)
            {
                case "timestamp":
                    var time = argument == "local" ? log.TimeStamp.ToLocalTime() : log.TimeStamp;
                    return time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case "message": return log.Message;
                case "category": return string.Join(", ", log.Categories);
                case "severity": return log.Severity.ToString();
                default: return null;
            }
        }
    }

    /// <summary>
    /// A named trace source: its switch level and its listeners.
    /// </summary>
    public class LogSource
    {
        public LogSource(string name, IEnumerable<TraceListener> listeners, SourceLevels level)
        {
            Name = name;
            Listeners = listeners.ToList();
            Level = level;
        }

        public string Name { get; private set; }

        public SourceLevels Level { get; private set; }

        public IEnumerable<TraceListener> Listeners { get; private set; }

        public void TraceData(TraceEventType eventType, int id, LogEntry logEntry)
        {
            // SourceLevels is a bit mask over the event types.
            if (((int)Level & (int)eventType) == 0)
            {
                return;
            }

            var eventCache = new TraceEventCache();
            foreach (var listener in Listeners)
            {
                if (listener.Filter == null || listener.Filter.ShouldTrace(eventCache, Name, eventType, id, null, null, logEntry, null))
                {
                    listener.TraceData(eventCache, Name, eventType, id, logEntry);
                    listener.Flush();
                }
            }
        }
    }

    public static class Logger
    {
        /// <summary>
        /// The container's writer; this throws when the application configuration holds no logging section.
        /// </summary>
        public static LogWriter Writer
        {
            get { return EnterpriseLibraryContainer.Current.GetInstance<LogWriter>(); }
        }
    }

    public class LogWriter : IDisposable
    {
        private readonly List<TraceListener> listeners = new List<TraceListener>();
        private readonly LogSource errors;

        public LogWriter(LoggingSettings settings)
        {
            if (settings.LogFilters.Count > 0)
            {
                throw new ConfigurationErrorsException("The log filter type " + settings.LogFilters[0].Type + " is not known.");
            }

            var formatters = settings.Formatters.ToDictionary(x => x.Name, x => (ILogFormatter)new TextFormatter(x.Attributes["template"]));
            var namedListeners = new Dictionary<string, TraceListener>();
            foreach (var data in settings.TraceListeners)
            {
                namedListeners[data.Name] = CreateListener(data, formatters);
            }

            listeners.AddRange(namedListeners.Values);
            TraceSources = settings.TraceSources.ToDictionary(x => x.Name, x => CreateSource(x, namedListeners));
            errors = CreateSource(settings.SpecialTraceSources.ErrorsTraceSource, namedListeners);
        }

        public IDictionary<string, LogSource> TraceSources { get; private set; }

        /// <summary>
        /// The writer has no filters, so there is none of any type.
        /// </summary>
        public T GetFilter<T>() where T : class, ILogFilter
        {
            return null;
        }

        /// <summary>
        /// With no filters every entry passes.
        /// </summary>
        public bool ShouldLog(LogEntry log)
        {
            return true;
        }

        /// <summary>
        /// The sources named by the entry's categories.
        /// </summary>
        public IEnumerable<LogSource> GetMatchingTraceSources(LogEntry logEntry)
        {
            return logEntry.Categories.Where(TraceSources.ContainsKey).Select(x => TraceSources[x]).ToList();
        }

        public void Write(LogEntry log)
        {
            try
            {
                foreach (var source in GetMatchingTraceSources(log))
                {
                    source.TraceData(log.Severity, log.EventId, log);
                }
            }
            catch (Exception ex)
            {
                // A failing listener must not fail the caller; the failure goes to the errors source when it has listeners.
                ReportFailure(ex, log);
            }
        }

        public void Dispose()
        {
            foreach (var listener in listeners)
            {
                listener.Dispose();
            }
        }

        /// <summary>
        /// Configuration written for the real library names assemblies this stand-in is not, so its own types are matched
        /// by full name alone.
        /// </summary>
        private static Type ResolveType(string typeName)
        {
            return typeof(LogWriter).Assembly.GetType(typeName.Split(',')[0].Trim()) ?? Type.GetType(typeName, true);
        }

        private static TraceListener CreateListener(TraceListenerData data, IDictionary<string, ILogFormatter> formatters)
        {
            var listener = (TraceListener)Activator.CreateInstance(ResolveType(data.Type));
            listener.Name = data.Name;
            var filter = data.Attributes["filter"];
            if (!string.IsNullOrEmpty(filter))
            {
                listener.Filter = new EventTypeFilter((SourceLevels)Enum.Parse(typeof(SourceLevels), filter, true));
            }

            var formatter = data.Attributes["formatter"];
            var custom = listener as CustomTraceListener;
            if (custom != null && !string.IsNullOrEmpty(formatter))
            {
                custom.Formatter = formatters[formatter];
            }

            return new ReconfigurableTraceListenerWrapper(new AttributeSettingTraceListenerWrapper(listener, data.Attributes));
        }

        private static LogSource CreateSource(TraceSourceData data, IDictionary<string, TraceListener> namedListeners)
        {
            return data == null ? null : new LogSource(data.Name, data.TraceListeners.Select(x => namedListeners[x]), data.DefaultLevel);
        }

        private void ReportFailure(Exception exception, LogEntry log)
        {
            if (errors == null)
            {
                return;
            }

            try
            {
                var report = new LogEntry { Message = "The log entry could not be written: " + exception + Environment.NewLine + log.Message, Severity = TraceEventType.Error };
                report.Categories.Add(errors.Name);
                errors.TraceData(TraceEventType.Error, 0, report);
            }
            catch (Exception)
            {
                // Nowhere is left to report to.
            }
        }
    }
}
