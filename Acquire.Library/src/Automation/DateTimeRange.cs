namespace Acquire.Library.Automation
{
    using System;

    /// <summary>
    /// Date time range from a start to an optional end.
    /// </summary>
    public class DateTimeRange
    {
        /// <summary>
        /// Intialises a date time range.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public DateTimeRange(DateTime start, DateTime? end = null)
        {
            // End is optional. Null means the range is open-ended.
            Start = start;
            End = end;
        }

        /// <summary>
        /// Start datetime of this range.
        /// </summary>
        public DateTime Start { get; }

        /// <summary>
        /// End datetime of this range.
        /// </summary>
        public DateTime? End { get; set; }
    }
}
