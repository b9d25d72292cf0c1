using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Filters;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;
using Microsoft.Practices.ServiceLocation;
using LogWriter = Microsoft.Practices.EnterpriseLibrary.Logging.LogWriter;

namespace Acquire.Library.Logging
{
    /// <summary>
    ///     Log instances are used to log trace/logging messages with categorical (tag/log-type) information.
    ///     These instances are written to all enabled trace listeners.
    ///     The name of each instance corresponds to the log type.
    ///     There are 3 log types: general, data access and data store.
    /// </summary>
    /// <example>
    ///     Copy the following code into a local method in order to log a message for each level (debug/trace/error)...
    ///     <code>
    /// Log.General.Debug("What are you up to?  You exited ThisMethod!");
    /// Log.General.Trace("Entered ThisMethod with the parameters; {0}, {1}, {2}.", param1, param2, param3);
    /// Log.General.Error(this.CreateLogEntry(developerId, "Something has gone wrong in ThisMethod: {0}", null, ex.Message));
    /// </code>
    /// </example>
    public sealed class Log
    {
        #region Member Variables

        /// <summary>
        /// Priorities run from 1 (debug) to 8 (error); each level method checks its priority
        /// against the configured priority filter range before building a message.
        /// </summary>
        private const int DebugPriority = 1;
        private const int FinestTracePriority = 3;
        private const int FineTracePriority = 4;
        private const int TracePriority = 5;
        private const int LowPriority = 6;
        private const int WarningPriority = 7;
        private const int ErrorPriority = 8;
        private const string NonLocalizedCategory = "Non-Localised";
        private const string UnknownProduct = "Unknown";
        private static readonly List<Log> logs = new List<Log>();
        private static bool isInitialised;
        private static LogWriter writer;
        private static Log general;
        private static Log dataStore;
        private static Log dataAccess;
        private readonly string name;
        /// <summary>
        /// The three bounds below are refreshed by SetCategoryLoggingLevels whenever the logging
        /// configuration changes, so the level checks stay cheap.
        /// </summary>
        private int maximumPriority;
        private int maximumSeverity;
        private int minimumPriority;

        #endregion

        /// <summary>
        /// Every instance subscribes to the static configuration event and joins the static list,
        /// so instances are never released; only the three named logs are created.
        /// </summary>
        private Log(string name)
        {
            this.name = name;
            SetCategoryLoggingLevels();
            ConfigurationChanged += HandleCategoryConfigurationChange;

            logs.Add(this);
        }

        #region Properties

        /// <summary>
        /// Returns the directories in which the log files are saved.
        /// </summary>
        public static IEnumerable<string> LogFileDirectories
        {
            get
            {
                // File names may hold environment variables such as %LOCALAPPDATA%, so they are
                // expanded before taking the directory.
                return GetFileListeners().Select(x => Path.GetDirectoryName(Environment.ExpandEnvironmentVariables(x.Attributes["filename"]))).ToArray();
            }
        }

        /// <summary>
        ///     Log instance intendend for logging activity pertaining to general system use.
        /// </summary>
        public static Log General
        {
            get
            {
                // Using a log before Initialise falls back to the "Unknown" product name, and a
                // later Initialise call with the real name then returns early.
                if (!isInitialised)
                {
                    Initialise(UnknownProduct);
                }

                return general;
            }
        }

        /// <summary>
        ///     Log instance intendend for logging activity pertaining to the data store.
        /// </summary>
        public static Log DataStore
        {
            get
            {
                if (!isInitialised)
                {
                    Initialise(UnknownProduct);
                }

                return dataStore;
            }
        }

        /// <summary>
        ///     Log instance intendend for logging activity pertaining to data access.
        /// </summary>
        public static Log DataAccess
        {
            get
            {
                if (!isInitialised)
                {
                    Initialise(UnknownProduct);
                }

                return dataAccess;
            }
        }

        /// <summary>
        /// Allows replacing the entire LogWriter of this library. This is required in order to be able to unit test the
        /// logging of other tiers. 
        /// ***NEVER USE THIS IN APPLICATION CODE***
        /// </summary>
        internal static LogWriter Writer
        {
            get
            {
                return writer;
            }

            set
            {
                // A null writer would make every later write throw, so clearing is ignored.
                if (value == null)
                {
                    // Dont allow clearing the writer. This should never happen.
                    return;
                }

                if (writer != null)
                {
                    writer.Dispose();
                }

                writer = value;
                // The new writer may have different filters, so every log recomputes its cached
                // levels.
                HandleConfigurationChange(null, null);
            }
        }

        private static bool IsServiceApplication { get; set; }
        #endregion


        #region Public Methods

        /// <summary>
        /// Call this once to initialise the logging framework.
        /// </summary>
        /// <param name="productName">The name of the product that will be logged.</param>
        /// <param name="isServiceApplication">Should we consider this a SERVICE or NON-SERVICE application.
        /// The default is false.</param>
        public static void Initialise(string productName, bool isServiceApplication = false)
        {
            // This is set before the initialised check, so a later call can still change where a
            // default configuration would be saved.
            IsServiceApplication = isServiceApplication;
            if (isInitialised)
            {
                return;
            }

            // Locking on the shared list serialises initialisation and the list additions made by
            // the constructors below.
            lock (logs)
            {
                // Check again for race conditions.
                if (isInitialised)
                {
                    return;
                }

                try
                {
                    // The string returned by Replace is discarded here, so this line does not
                    // change the configuration.
                    LoggingResources.DefaultConfiguration.Replace("{ProductName}", productName);
                    // This will fail if logging is not initilised for this application and the given section cannot be found.
                    writer = Logger.Writer;

                    ConfigurationSourceFactory.Create().AddSectionChangeHandler(LoggingSettings.SectionName, HandleConfigurationChange);
                }
                catch (Exception)
                {
                    if (writer != null)
                    {
                        writer.Dispose();
                    }

                    // Any failure, including a missing logging section, builds a writer from the
                    // built-in default configuration instead.
                    writer = GetDefaultWriter(productName);
                }

                // The logs are created after the writer is set because their constructors read the
                // writer's filters.
                general = new Log("General");
                dataAccess = new Log("Data Access");
                dataStore = new Log("Data Store");

                // Set last so that another thread's unlocked check cannot see a true flag before
                // the three logs exist.
                isInitialised = true;
            }
        }

        /// <summary>
        ///     Configures log file listeners so that logging messages are output to them.
        /// </summary>
        public static void EnableTracingToFiles()
        {
            // Get a list of file listeners
            var fileListeners = GetFileListeners();

            // Next we set all the file listeners to log all messages.
            foreach (TraceListener listener in fileListeners)
            {
                // SourceLevels.All lets every event type through these listeners, including
                // verbose tracing.
                listener.Filter = new EventTypeFilter(SourceLevels.All);
            }

            // Then ensure log categories are updated so that messages are logged.
            foreach (Log log in logs)
            {
                // Cached severity bounds were computed against the old listener filters, so
                // without this refresh Trace calls would still be skipped.
                log.SetCategoryLoggingLevels();
                log.Trace(@"Enabled tracing for the {0} log.", log.name);
            }

            // Finally log the changes
            foreach (TraceListener listener in fileListeners)
            {
                General.TraceFine(@"Changed the filter for the for the trace listener {0} to allow all logging levels.", listener.Name);
            }
        }

        public bool ShouldLog(Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry log)
        {
            // Rejecting entries outside the cached bounds first avoids asking the writer about
            // messages no listener would take.
            if ((int)log.Severity > maximumSeverity
                || log.Priority < minimumPriority
                || log.Priority > maximumPriority)
            {
                return false;
            }

            return Writer.ShouldLog(log);
        }

        [Conditional("DEBUG")]
        public void Debug(object message)
        {
            // Debug output needs at least one listener accepting verbose events.
            if (maximumSeverity >= (int)TraceEventType.Verbose && minimumPriority <= DebugPriority && maximumPriority >= DebugPriority)
            {
                WriteEntry(message.ToString(), name, DebugPriority, TraceEventType.Verbose);
            }
        }

        [Conditional("DEBUG")]
        public void Debug(string messageFormat, params object[] args)
        {
            if (maximumSeverity >= (int)TraceEventType.Verbose && minimumPriority <= DebugPriority && maximumPriority >= DebugPriority)
            {
                // The formatted string goes through the object overload, so the level check runs
                // twice.
                Debug(GetFormattedString(CultureInfo.InvariantCulture, messageFormat, args));
            }
        }

        public void TraceFinest(object message)
        {
            if (minimumPriority <= FinestTracePriority && maximumPriority >= FinestTracePriority && maximumSeverity >= (int)TraceEventType.Verbose)
            {
                WriteEntry(message.ToString(), name, FinestTracePriority, TraceEventType.Verbose);
            }
        }

        public void TraceFinest(string messageFormat, params object[] args)
        {
            if (minimumPriority <= FinestTracePriority && maximumPriority >= FinestTracePriority && maximumSeverity >= (int)TraceEventType.Verbose)
            {
                TraceFinest(GetFormattedString(CultureInfo.InvariantCulture, messageFormat, args));
            }
        }

        public void TraceFine(object message)
        {
            if (minimumPriority <= FineTracePriority && maximumPriority >= FineTracePriority && maximumSeverity >= (int)TraceEventType.Verbose)
            {
                WriteEntry(message.ToString(), name, FineTracePriority, TraceEventType.Verbose);
            }
        }

        public void TraceFine(string messageFormat, params object[] args)
        {
            if (minimumPriority <= FineTracePriority && maximumPriority >= FineTracePriority && maximumSeverity >= (int)TraceEventType.Verbose)
            {
                TraceFine(GetFormattedString(CultureInfo.InvariantCulture, messageFormat, args));
            }
        }

        public void Trace(object message)
        {
            if (minimumPriority <= TracePriority && maximumPriority >= TracePriority && maximumSeverity >= (int)TraceEventType.Verbose)
            {
                WriteEntry(message.ToString(), name, TracePriority, TraceEventType.Verbose);
            }
        }

        public void Trace(string messageFormat, params object[] args)
        {
            if (minimumPriority <= TracePriority && maximumPriority >= TracePriority && maximumSeverity >= (int)TraceEventType.Verbose)
            {
                Trace(GetFormattedString(CultureInfo.InvariantCulture, messageFormat, args));
            }
        }

        public void Info(LogEntry entry)
        {
            Info(entry, null);
        }

        public void Info(LogEntry entry, string logPrefix)
        {
            // TraceEventType values grow as severity falls (Error 2, Warning 4, Information 8,
            // Verbose 16), so a larger maximum means more detail is allowed.
            if (maximumSeverity >= (int)TraceEventType.Information
                && minimumPriority <= LowPriority
                && maximumPriority >= LowPriority)
            {
                WriteEntry(FormatLogEntry(entry, logPrefix), name, LowPriority, TraceEventType.Information);
            }
        }

        public void Warn(LogEntry entry)
        {
            Warn(entry, null);
        }

        public void Warn(LogEntry entry, string logPrefix)
        {
            if (maximumSeverity >= (int)TraceEventType.Warning
                && minimumPriority <= WarningPriority
                && maximumPriority >= WarningPriority)
            {
                WriteEntry(FormatLogEntry(entry, logPrefix), name, WarningPriority, TraceEventType.Warning);
            }
        }

        public void Error(LogEntry entry)
        {
            Error(entry, null);
        }

        public void Error(LogEntry entry, string logPrefix)
        {
            if (maximumSeverity >= (int)TraceEventType.Error
                && minimumPriority <= ErrorPriority
                && maximumPriority >= ErrorPriority)
            {
                WriteEntry(FormatLogEntry(entry, logPrefix), name, ErrorPriority, TraceEventType.Error);
            }
        }

        #endregion

        #region Private Methods

        private static string FormatLogEntry(LogEntry entry, string logPrefix = null)
        {
            // A null message becomes "{0}" with the given arguments, so a null message with no
            // arguments makes string.Format throw FormatException and fall back to a blank line.
            var message = (string)GetFormattedString(CultureInfo.InvariantCulture, entry.Message, entry.MessageArgs.ToArray());

            if (!string.IsNullOrWhiteSpace(entry.Description))
            {
                /* If a description exists, then add it to the message with a separating new line. */
                message += Environment.NewLine + GetFormattedString(CultureInfo.InvariantCulture, entry.Description, entry.DescriptionArgs.ToArray());
            }

            return PrependLogPrefix(message, logPrefix);
        }

        private static string PrependLogPrefix(string message, string logPrefix)
        {
            return !string.IsNullOrEmpty(logPrefix)
                       ? logPrefix + " " + message
                       : message;
        }

        private static IEnumerable<TraceListener> GetFileListeners()
        {
            var uniqueListeners = new List<TraceListener>();
            foreach (LogSource logSource in Writer.TraceSources.Values)
            {
                // Only rolling flat-file listeners wrapped first by the reconfigurable wrapper and
                // then by the attribute wrapper are found; other listeners are ignored.
                var listeners = logSource.Listeners.OfType<ReconfigurableTraceListenerWrapper>().Select(x => x.InnerTraceListener).OfType<AttributeSettingTraceListenerWrapper>().Select(x => x.InnerTraceListener).OfType<RollingFlatFileTraceListener>();

                // One listener can be shared by several trace sources, so duplicates are skipped
                // by reference.
                uniqueListeners.AddRange(listeners.Where(x => !uniqueListeners.Contains(x)));
            }

            return uniqueListeners;
        }

        private static object GetFormattedString(CultureInfo culture, string messageFormat, params object[] args)
        {
            if (args == null)
            {
                args = new object[0];
            }

            // An empty format becomes "{0}" so that a lone argument is still written.
            if (string.IsNullOrWhiteSpace(messageFormat))
            {
                messageFormat = "{0}";
            }

            try
            {
                // Always use the invariant culture when deciding what should be written to a log.
                return string.Format(culture, messageFormat, args);
            }
            catch (FormatException)
            {
                // On a bad format the raw format is written, then the arguments separated by
                // spaces; for example "a {x}" with 1 and 2 gives "a {x}", a new line, then "1 2".
                var message = new StringBuilder(messageFormat + Environment.NewLine);
                foreach (var arg in args)
                {
                    message.Append(arg);
                    message.Append(' ');
                }
                if (args.Length > 0)
                {
                    // This removes the trailing space added after the last argument.
                    message.Remove(message.Length - 1, 1);
                }
                return message.ToString();
            }
        }

        private static void WriteEntry(string message, string[] categories, int priority, TraceEventType severity)
        {
            var entry = new Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry { Message = message, Categories = categories, Priority = priority, Severity = severity };
            Writer.Write(entry);
        }

        private static void WriteEntry(string message, string category, int priority, TraceEventType severity)
        {
            WriteEntry(message, new[] { category }, priority, severity);
        }

        private static void HandleConfigurationChange(object sender, ConfigurationChangedEventArgs e)
        {
            // The section change handler and the Writer setter both forward here, so every Log
            // refreshes its cached levels.
            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(sender, EventArgs.Empty);
            }
        }

        private static event EventHandler ConfigurationChanged;

        private static void SaveConfiguration(LoggingSettings loggingSettings)
        {
            if (!IsServiceApplication)
            {
                // The default configuration is written to the per-user configuration file, which
                // is not done for service applications.
                var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

                // We should try and figure out whether the method is running from a unit test since it often fails when running from gallio/nunit and catch the error.
                if (configuration.FilePath.IndexOf("NUnit", StringComparison.OrdinalIgnoreCase) >= 0
                    || configuration.FilePath.IndexOf("Gallio", StringComparison.OrdinalIgnoreCase) >= 0
                    || configuration.FilePath.IndexOf("jetbrains", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return;
                }

                // Merge with any possible existing settings.
                var builder = new ConfigurationSourceBuilder();
                builder.AddSection(LoggingSettings.SectionName, loggingSettings);

                // At this stage we also double-check any already  configured settings would be overwritten...
                var existingSettings = LoggingSettings.FromSettings(builder.Get<Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.LoggingSettings>(LoggingSettings.SectionName));

                // Removing before adding replaces any existing section rather than adding a
                // duplicate name.
                configuration.Sections.Remove(LoggingSettings.SectionName);
                configuration.Sections.Add(LoggingSettings.SectionName, existingSettings);
                configuration.Save(ConfigurationSaveMode.Modified);
            }
        }

        private static LogWriter GetDefaultWriter(string productName)
        {
            // An existing application section takes priority over the built-in default.
            if (ConfigurationManager.GetSection(LoggingSettings.SectionName) != null)
            {
                return EnterpriseLibraryContainer.Current.GetInstance<LogWriter>();
            }

            var loggingSettings = new LoggingSettings();
            // Services log under the shared data folder, while desktop programs log under the
            // user's local application data.
            using (var reader = XmlReader.Create(new StringReader(LoggingResources.DefaultConfiguration.Replace("{ProductName}", productName).Replace("{RootLoggingDir}", IsServiceApplication ? SystemInformation.DataFolder : @"%LOCALAPPDATA%\acQuire"))))
            {
                reader.MoveToContent();
                loggingSettings.ReadXml(reader);
            }

            SaveConfiguration(loggingSettings);

            var config = new DictionaryConfigurationSource();

            // Add the loggingSettings to the in-memory  DictionaryConfigurationSource. Then we use this dictionary to create an in-memory source of configuration information. ...
            config.Add(LoggingSettings.SectionName, loggingSettings);

            // Then we create a EnterPriseLibraryContainer using our  in-memory configuration source and use this to create an instance of the LogWriter. The Logger class delegates to this instance.
            EnterpriseLibraryContainer.Current = EnterpriseLibraryContainer.CreateDefaultContainer(config);
            // Replacing the container's current instance means later container lookups of
            // LogWriter also return this configuration.
            return EnterpriseLibraryContainer.Current.GetInstance<LogWriter>();
        }

        private static bool ShouldTrace(LogSource logSource, TraceEventType severity)
        {
            // SourceLevels is a bit mask, so an event type is traced only when its bit is set in
            // the source level.
            return ((int)logSource.Level & (int)severity) != 0;
        }

        private void HandleCategoryConfigurationChange(object sender, EventArgs e)
        {
            SetCategoryLoggingLevels();
        }

        private void SetCategoryLoggingLevels()
        {
            if (writer == null)
            {
                // Not initialised.
                return;
            }

            // Starting from int.MinValue means no severity is allowed until a listener below
            // accepts one.
            maximumSeverity = int.MinValue;
            minimumPriority = int.MinValue;
            maximumPriority = int.MaxValue;

            var priorityFilter = Writer.GetFilter<PriorityFilter>();
            if (priorityFilter != null)
            {
                minimumPriority = priorityFilter.MinimumPriority;
                maximumPriority = priorityFilter.MaximumPriority;
            }

            var logEntry = new Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry();
            logEntry.Categories.Add(name);
            // The probe uses the lowest allowed priority so that the priority filter itself does
            // not reject it.
            logEntry.Priority = minimumPriority;
            logEntry.Severity = TraceEventType.Verbose;

            // Each event type is probed in turn, and maximumSeverity keeps the numerically largest
            // (least severe) type some listener accepts.
            foreach (TraceEventType severity in Enum.GetValues(typeof(TraceEventType)))
            {
                logEntry.Severity = severity;
                if (!Writer.ShouldLog(logEntry))
                {
                    continue;
                }

                var traceSources = Writer.GetMatchingTraceSources(logEntry);
                if (traceSources == null)
                {
                    continue;
                }

                foreach (var logSource in traceSources)
                {
                    if (!ShouldTrace(logSource, severity) || logSource.Listeners == null)
                    {
                        continue;
                    }

                    foreach (TraceListener listener in logSource.Listeners)
                    {
                        // Listeners are unwrapped the same way as in GetFileListeners so the inner
                        // listener's own filter is checked.
                        TraceListener inner = listener;
                        var reconfigurable = inner as ReconfigurableTraceListenerWrapper;
                        if (reconfigurable != null)
                        {
                            inner = reconfigurable.InnerTraceListener;
                            var attribute = inner as AttributeSettingTraceListenerWrapper;

                            if (attribute != null)
                            {
                                inner = attribute.InnerTraceListener;
                            }
                        }

                        // A listener without a filter accepts every event type.
                        if (inner.Filter == null
                            || inner.Filter.ShouldTrace(new TraceEventCache(), logSource.Name, severity, logEntry.EventId, string.Empty, null, null, null))
                        {
                            maximumSeverity = Math.Max(maximumSeverity, (int)severity);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
