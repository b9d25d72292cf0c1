using Acquire.Library.Settings;
using Serilog;
using Serilog.Events;
using System;
using System.Configuration;
using System.IO;

namespace Acquire.Library.Tracking
{
    /// <summary>
    /// A metric tracker that provides a target for sending metrics to a file using the Serilog libraries
    /// </summary>
    public class SerilogLicenceMetricTracker : SerilogMetricTracker, IDisposable
    {
        readonly object loggerLock = new object();
        readonly Setting serilogLocationSetting = new Setting("LicenceTrackerPath", SettingScope.User, SettingScope.Any);

        public SerilogLicenceMetricTracker()
        {
            // This starts empty so that the base class has a known comparison value before the
            // first write.
            PreviousLogCheck = string.Empty;
            // The app setting takes precedence; only when it is blank does the default path under
            // the data folder apply.
            this.OutputFilePath = ConfigurationManager.AppSettings["LicenceTrackerPath"];
            if (string.IsNullOrEmpty(this.OutputFilePath))
            {
                this.OutputFilePath = Path.Combine(SystemInformation.DataFolder, "logs", "galsaVex Arena - Licensing MetricLog -.txt");
            }
        }

        /// <summary>
        /// This caps each file at about 1 GB, with monthly rolling and a year's worth of retained
        /// files.
        /// </summary>
        protected override long FileSizeLimit => 1000000000; // 1 Gb

        protected override RollingInterval FileRollingInterval => RollingInterval.Month;

        protected override int RetainedFileCount => 12;

        /// <summary>
        /// Entry point for this class to record a new metric
        /// </summary>
        /// <param name="metric">The metric to log</param>
        public override void Record(IMetric metric)
        {
            // Non-licensing metrics are ignored, even though MetricManager already routes only
            // licensing metrics here.
            if (metric.MetricType != MetricType.Licensing)
            {
                return;
            }
            this.RecordMetric(metric);
        }
    }
}
