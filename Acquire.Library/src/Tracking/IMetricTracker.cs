namespace Acquire.Library.Tracking
{
    /// <summary>
    /// Definition of a metric tracker.
    /// </summary>
    public interface IMetricTracker
    {
        /// <summary>
        /// Track a given metric.
        /// </summary>
        /// <param name="metric">the metric to track</param>
        void Record(IMetric metric);
    }
}
