namespace Acquire.Library.Tracking
{
    /// <summary>
    /// Supported metric type enumeration value.
    /// Metrics like Events are basically untyped bags of a `Name` and a payload.
    /// But by using a valid metric type, we assure the payload to fit a certain specification.
    /// </summary>
    public enum MetricType
    {
        /// <summary>
        /// Default type of metric value indicating the event type.
        /// </summary>
        Information = 0,

        /// <summary>
        /// Licence based metric
        /// </summary>
        Licensing = 1
    }
}
