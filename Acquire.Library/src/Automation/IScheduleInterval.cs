/*
 * Recurrence rule for a schedule. The recurrence type picks the day pattern and the sub-day type
 * picks repeats within a day; days of week, the two interval counts and the relative interval act
 * as parameters. RecurrenceType is not marked Flags, even though its values are powers of two.
 */
using System;
using System.Collections.Generic;

namespace Acquire.Library.Automation
{
    public interface IScheduleInterval
    {
        RecurrenceType RecurrenceType { get; set; }
        RecurrenceSubDayType RecurrenceSubDayType { get; set; }

        IEnumerable<DayOfWeek> DaysOfWeek { get; set; }

        int? Interval { get; set; }

        int? SubDayInterval { get; set; }

        RelativeIntervals RelativeInterval { get; set; }
    }

    public enum RecurrenceType : int
    {
        None = 0,
        Once = 1,
        EveryNDays = 4,
        DaysOfWeek = 8,
        DayOfMonth = 16,
        RelativeToStartOfMonth = 32
    }

    public enum RecurrenceSubDayType : int
    {
        None,
        OncePerDay,

        EveryNSeconds = 1 << 2, // 00100
        EveryNMinutes = 1 << 3, // 01000
        EveryNHours = 1 << 4    // 10000
    }

    /// <summary>
    /// Values combine bitwise; for example, First | Last = 1 + 32 = 33 holds both.
    /// </summary>
    [Flags]
    public enum RelativeIntervals : int
    {
        None = 0,
        First = 1,
        Second = 2,
        Third = 4,
        Fourth = 8,
        Fifth = 16,
        Last = 32
    }
}
