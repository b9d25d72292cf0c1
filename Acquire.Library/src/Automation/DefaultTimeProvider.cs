namespace Acquire.Library.Automation
{
    using System;

    /// <summary>
    /// ITimeProvider implementation driven from DateTime.Now
    /// </summary>
    public class DefaultTimeProvider : ITimeProvider
    {
        /// <inheritdoc cref="ITimeProvider" />
        public DateTime Now()
        {
            // Local time. Use UtcNow for comparisons across time-zone or daylight-saving changes.
            return DateTime.Now;
        }

        /// <inheritdoc cref="ITimeProvider" />
        public DateTime UtcNow()
        {
            return DateTime.UtcNow;
        }
        
        /// <inheritdoc cref="ITimeProvider" />
        public DateTime Today()
        {
            return DateTime.Today;
        }
    }
}
