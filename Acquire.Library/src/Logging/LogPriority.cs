namespace Acquire.Library.Logging
{
    /// <summary>
    /// Logging priority enumeration.
    /// Explicit integer values are used to easily extend the enumeration, and to compare priority values.
    /// </summary>
    public enum LogPriority
    {
        /// <summary>
        /// No priority is allocated to this item.
        /// </summary>
        None = -1,
        /// <summary>
        /// Only to be used while actively debugging.
        /// </summary>
        Debug = 1,
        /// <summary>
        /// Very detailed data tracing along code blobs.
        /// </summary>
        FinestTrace = 3,
        /// <summary>
        /// Detailed data tracing along code blobs.
        /// </summary>
        FinerTrace = 4,
        /// <summary>
        /// Coarse data tracing along major code areas.
        /// </summary>
        Trace = 5,
        /// <summary>
        /// Highest priority severe error but (to the best of our knowledge) 
        /// these will not affect anything to do with anything else running, 
        /// execution of jobs or anything silly like BSOD. 
        /// These are still severe and should be alerted on as if they shouldn't have occurred.
        /// </summary>
        Low = 6,
        /// <summary>
        /// Severe error that cannot be handled without high risk to data integrity or outcome.
        /// </summary>
        Normal = 7,
        /// <summary>
        /// Operational information (actual operation).
        /// </summary>
        High = 8,
        /// <summary>
        /// Warning information.
        /// </summary>
        Ultra = 9
    }
}
