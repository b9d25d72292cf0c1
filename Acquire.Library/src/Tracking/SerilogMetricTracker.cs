/*
 * Writes logging metrics as JSON entries to rolling local log files through an asynchronous file
 * logger, and links each entry to the one before it by a hash. Each entry's Hash covers the event
 * name, date, meta version, datastore and the previous entry's Hash, which is kept in
 * PreviousLogCheck. While PreviousLogCheck is empty, the last Hash is read back from the newest
 * file for the current period, so the chain carries on across restarts. The seed lookup, logger
 * creation, hashing and write all run under one lock, so entries are hashed in the order they are
 * queued.
 */
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Configuration;
using Serilog.Sinks.Async;

namespace Acquire.Library.Tracking
{
    public class SerilogMetricTracker : MetricTracker, IDisposable
    {
        private bool disposedValue;
        private readonly object loggerLock = new object();
        private readonly Settings.Setting serilogLocationSetting = new Settings.Setting("TrackerPath", Settings.SettingScope.User, Settings.SettingScope.Any);
        private readonly Settings.Setting serilogFileRetainCountSetting = new Settings.Setting("TrackerFileCountLimit", Settings.SettingScope.User, Settings.SettingScope.Any);
        /// <summary>
        /// Number of files the sink keeps. The constructor reads it from configuration and raises
        /// it to at least 3.
        /// </summary>
        private int retainFileCount = 10;

        public SerilogMetricTracker() : base()
        {
            this.PreviousLogCheck = string.Empty;
            // The configured path is used as given. The sink inserts the period before the
            // extension, and RecordMetric rebuilds that name to find the file.
            this.OutputFilePath = ConfigurationManager.AppSettings["TrackerPath"];

            if (string.IsNullOrEmpty(this.OutputFilePath))
            {
                this.OutputFilePath = Path.Combine(SystemInformation.DataFolder, "logs", "acQuire Arena - MetricLog -.txt");
            }

            // A missing or non-numeric value makes TryParse fail and falls back to 10, and values
            // below 3, such as 0, become 3.
            if (!int.TryParse(ConfigurationManager.AppSettings["TrackerFileCountLimit"], out this.retainFileCount))
            {
                this.retainFileCount = 10;
            }

            if (this.retainFileCount < 3)
            {
                this.retainFileCount = 3;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Disposing the logger flushes the asynchronous buffer to the file before closing it, and
        /// the flag makes repeated calls do nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (this.Serilog is global::Serilog.Core.Logger)
                    {
                        (this.Serilog as global::Serilog.Core.Logger).Dispose();
                    }
                    base.Dispose();
                }
                this.disposedValue = true;
            }
        }

        protected string OutputFilePath { get; set; }

        protected string PreviousLogCheck { get; set; }

        protected ILogger Serilog { get; set; }

        /// <summary>
        /// 512 × 1000 = 512,000 bytes, which is less than 512 KiB (524,288 bytes).
        /// </summary>
        protected virtual long FileSizeLimit
        {
            get
            {
                return 512L * 1000L;
            }
        }

        /// <summary>
        /// Day makes RecordMetric look for a yyyyMMdd part in the file name; only Day and Month are
        /// matched when seeding.
        /// </summary>
        protected virtual RollingInterval FileRollingInterval
        {
            get
            {
                return RollingInterval.Day;
            }
        }

        /// <summary>
        /// Read once, when the logger is built, so setting it afterwards does not change the
        /// running sink.
        /// </summary>
        protected virtual int RetainedFileCount
        {
            get
            {
                return this.retainFileCount;
            }
            set
            {
                this.retainFileCount = value;
            }
        }

        /// <summary>
        /// Licensing metrics never reach the log file.
        /// </summary>
        public override void Record(IMetric metric)
        {
            if (metric.MetricType == MetricType.Licensing)
            {
                return;
            }
            this.RecordMetric(metric);
        }

        protected void RecordMetric(IMetric metric)
        {
            lock (this.loggerLock)
            {
                // This runs until a hash is found or an entry is written, so while the log holds
                // no hash, every call rescans the directory, even for a metric that is not a
                // LoggingMetric.
                if (string.IsNullOrEmpty(this.PreviousLogCheck))
                {
                    // Without a dot after the first character there is no extension to split on,
                    // and seeding is skipped.
                    int dotPosition = this.OutputFilePath.LastIndexOf('.');
                    if (dotPosition > 0)
                    {
                        string logFileName;
                        if (this.FileRollingInterval == RollingInterval.Month)
                        {
                            // Month puts the year and two-digit month before the extension, so
                            // "Log -.txt" becomes "Log -yyyyMM.txt", and Day adds the two-digit
                            // day.
                            logFileName = this.OutputFilePath.Substring(0, dotPosition) + DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("d2", System.Globalization.CultureInfo.InvariantCulture) + this.OutputFilePath.Substring(dotPosition);
                        }
                        else if (this.FileRollingInterval == RollingInterval.Day)
                        {
                            logFileName = this.OutputFilePath.Substring(0, dotPosition) + DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("d2", System.Globalization.CultureInfo.InvariantCulture) + DateTime.Now.Day.ToString("d2", System.Globalization.CultureInfo.InvariantCulture) + this.OutputFilePath.Substring(dotPosition);
                        }
                        else
                        {
                            // Any other interval leaves an empty name. Path.GetFullPath then
                            // throws, the catch below swallows it, and the chain starts from an
                            // empty seed.
                            logFileName = string.Empty;
                        }
                        try
                        {
                            // Past the size limit the sink goes on in <name><date>_001.txt, _002 and so
                            // on, and writes to the highest of these, so the seed is read from that one.
                            logFileName = Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(logFileName)), Path.GetFileNameWithoutExtension(logFileName) + "*" + Path.GetExtension(logFileName))
                                .OrderBy(f => f.Length).ThenBy(f => f, StringComparer.Ordinal).LastOrDefault();
                            // Sorting by length first places the base file before any numbered
                            // one. With no match, LastOrDefault gives null and File.Exists(null)
                            // is false, so the seed stays empty.
                            if (File.Exists(logFileName))
                            {
                                using (StreamReader logFileContent = File.OpenText(logFileName))
                                {
                                    string previousLogLine = string.Empty;
                                    // Reads the whole file to keep its last non-empty line, which
                                    // is the newest entry because the file is only appended to.
                                    while (!logFileContent.EndOfStream)
                                    {
                                        string line = logFileContent.ReadLine();
                                        if (!string.IsNullOrEmpty(line))
                                        {
                                            previousLogLine = line;
                                        }
                                    }
                                    // If the line has no Hash marker, the seed stays empty and is
                                    // looked for again on the next call.
                                    int jsonStartPosition = previousLogLine.LastIndexOf("\"Hash\":\"");
                                    if (jsonStartPosition > 0)
                                    {
                                        // The offset 8 skips past the eight-character "Hash":"
                                        // marker, which Serilog writes with no spaces.
                                        int jsonEndPosition = previousLogLine.IndexOf('"', jsonStartPosition + 8);
                                        // For example, with ..."Hash":"AB12" starting at index p,
                                        // the value starts at p+8, the closing quote is at p+12,
                                        // and the length is p+12 − p − 8 = 4.
                                        this.PreviousLogCheck = previousLogLine.Substring(jsonStartPosition + 8, jsonEndPosition - jsonStartPosition - 8);
                                    }
                                    logFileContent.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure while reading the old log is ignored, and the chain
                            // starts from whatever seed was found.
                            string msg = ex.Message;
                        }
                    }
                }

                // Metrics that are not LoggingMetrics still trigger the seed lookup above but
                // write nothing.
                if (!(metric is LoggingMetric))
                {
                    return;
                }

                LoggingMetric commandMetric = metric as LoggingMetric;
                // The hash has to be made before PreviousLogCheck is replaced at the end, because
                // it chains on the current value.
                string check = this.CreateCheck(commandMetric);

                Dictionary<string, object> properties = new Dictionary<string, object>
                {
                    { "Event", commandMetric.Name },
                    { "Hash", check },
                };

                this.GetCommonProperties(properties, commandMetric);

                // The logger is built lazily on the first logging metric, so FileSizeLimit,
                // FileRollingInterval and RetainedFileCount are read at that point only.
                if (this.Serilog == null)
                {
                    // The async wrapper queues up to 10000 events and, with blockWhenFull false,
                    // drops new events when the queue is full. With shared: true, several
                    // processes can append to the same file, which rolls both daily and at the
                    // size limit.
                    this.Serilog = new LoggerConfiguration()
                      .MinimumLevel.Information()
                      .WriteTo.Async(w => w.File(this.OutputFilePath, LogEventLevel.Verbose,
                                            "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                                            fileSizeLimitBytes: this.FileSizeLimit, rollingInterval: this.FileRollingInterval, rollOnFileSizeLimit: true, retainedFileCountLimit: this.RetainedFileCount, shared: true), 10000, false)
                      .CreateLogger();
                }

                // The @ operator destructures the dictionary, so its keys, including Hash, appear
                // as JSON in the line that the seed lookup parses back.
                this.Serilog.Information("{@log}", properties);

                // Set after queueing, under the same lock, so the next hash chains on this entry.
                this.PreviousLogCheck = check;

            }
        }

        /// <summary>
        /// Joins the fields with "|" and ends with the previous hash, as in
        /// "Open|&lt;date&gt;|3|Main|AB12". It hashes the UTF-8 bytes with Md5.ComputeHash and
        /// returns upper-case hex without BitConverter's hyphens. A null Date leaves its field
        /// empty.
        /// </summary>
        protected string CreateCheck(LoggingMetric metric)
        {
            string contents = metric.Name + "|" + metric.Date?.ToString("yyyy-MM-ddThh:mm:ss.fffZ", CultureInfo.InvariantCulture) + "|" + metric.MetaVersion + "|" + metric.Datastore + "|" + this.PreviousLogCheck;
            return BitConverter.ToString(Md5.ComputeHash(Encoding.UTF8.GetBytes(contents))).Replace("-", string.Empty);
        }
    }
}
