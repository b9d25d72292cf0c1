/*
 * Forwards logging metrics to TenDukeTracker as events built from each metric's common properties.
 * Configuration can turn tracking off, but licensing metrics are still sent when it does.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace Acquire.Library.Tracking
{
    public class TenDukeMetricTracker : MetricTracker, IDisposable
    {

        private readonly TenDukeTracker tenDukeTracker;
        private readonly bool enableTracking;
        private readonly bool isInitialized;
        private readonly Settings.Setting disableTrackerSetting = new Settings.Setting("DisableTracker", Settings.SettingScope.User, Settings.SettingScope.Any);

        public TenDukeMetricTracker() : base()
        {
            // Only the exact text "true" disables tracking, so a missing key or "True" leaves it
            // on.
            enableTracking = ConfigurationManager.AppSettings["DisableTracker"] != "true";

            tenDukeTracker = new TenDukeTracker();
            isInitialized = true;
        }

        public override void Record(IMetric metric)
        {
            if (!isInitialized)
            {
                return;
            }

            if (!enableTracking && metric.MetricType != MetricType.Licensing)
            {
                return;
            }

            // Metrics of any other class are dropped, whether or not they are licensing metrics.
            if (!(metric is LoggingMetric))
            {
                return;
            }

            LoggingMetric commandMetric = metric as LoggingMetric;
            Dictionary<string, object> properties = new Dictionary<string, object>();
            GetCommonProperties(properties, commandMetric);

            // IsGalsavex selects the test event source suffix in TenDukeTracker.
            this.tenDukeTracker.Track(commandMetric.Name, properties, commandMetric.IsGalsavex);
        }

    }
}
