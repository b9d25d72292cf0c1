namespace Acquire.Library.Tracking
{
    /// <summary>
    /// Metric equivalent to Event.
    /// </summary>
    public interface IMetric
    {
        /// <summary>
        /// A string or name for grouping and identifying what activity
        /// happened, and if this kind of metric has been recorded
        /// before in this bunch.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// The date and time this metric should be posted.
        /// The notes may use this to make it easier to search.
        /// </summary>
        System.Nullable<System.DateTime> Date { get; set; }

        /// <summary>
        /// Identifies the category of metric this happens to be
        /// </summary>
        System.Nullable<MetricType> MetricType { get; }

        /// <summary>
        /// Identifies a specific session or run being performed, so that
        /// all metrics from one session (eg a particular run of a compound test)
        /// can be identified.  Can be anything, such as a number or a complex string.
        /// </summary>
        string SessionId { get; set; }

        /// <summary>
        /// The number of milliseconds that the task that this metric respresents took to complete.
        /// </summary>
        System.Nullable<int> TimeElapsed { get; set; }

        /// <summary>
        /// Gets the payload of this metric.
        /// </summary>
        string Payload { get; }
    }
}
