/*
 * Holds a schedule's recurrence rule and keeps its parameters consistent with the chosen
 * recurrence. Assigning a new recurrence type clears the interval, the days of week or the
 * relative interval where that type uses none, and choosing OncePerDay clears the sub-day
 * interval. Assigning the value already held returns early, so nothing is cleared. Days of week
 * are copied into a private list on assignment.
 */
using Serilog;
using System;
using System.Collections.Generic;

namespace Acquire.Library.Automation
{
    public class ScheduleInterval : IScheduleInterval
    {
        #region Serialisation Key Strings

        internal const string XmlTag = "ScheduleInterval";

        private const string RecurrenceTypeAttribute = "RecurrenceType";
        private const string RecurrenceSubDayTypeAttribute = "RecurrenceSubDayType";
        private const string DaysOfWeekAttribute = "DaysOfWeek";
        private const string DayOfWeekAttribute = "DayOfWeek";
        private const string IntervalAttribute = "Interval";
        private const string RelativeIntervalAttribute = "RelativeInterval";
        private const string SubDayIntervalAttribute = "SubDayInterval";

        #endregion Serialisation Key Strings

        #region Fields

        private List<DayOfWeek> daysOfWeek;
        private RecurrenceType recurrenceType;
        private RecurrenceSubDayType recurrenceSubDayType;
        private int? interval;
        private int? subDayInterval;
        private RelativeIntervals relativeInterval;

        #endregion Fields

        /// <summary>
        /// Assigns through the property setters, so the clearing rules apply. Fields start at None,
        /// so passing None for either argument hits the early return and changes nothing else.
        /// </summary>
        internal ScheduleInterval(RecurrenceType recurrenceType, RecurrenceSubDayType subDayRecurrenceType)
        {
            this.RecurrenceType = recurrenceType;
            this.RecurrenceSubDayType = subDayRecurrenceType;
        }

        #region Properties

        public RecurrenceType RecurrenceType
        {
            get { return this.recurrenceType; }

            set
            {
                // The early return stops a repeated assignment of the same type from wiping
                // Interval, DaysOfWeek or RelativeInterval.
                if (this.recurrenceType == value)
                    return;

                this.recurrenceType = value;

                // Every type other than RelativeToStartOfMonth resets RelativeInterval to None.
                if (value != RecurrenceType.RelativeToStartOfMonth)
                    this.RelativeInterval = RelativeIntervals.None;

                // DaysOfWeek, RelativeToStartOfMonth and Once clear Interval. For example,
                // switching from EveryNDays with Interval 3 to Once leaves Interval null, and the
                // next switch also sets DaysOfWeek to null.
                switch (value)
                {
                    case RecurrenceType.DaysOfWeek:
                    case RecurrenceType.RelativeToStartOfMonth:
                    case RecurrenceType.Once:
                        this.Interval = null;
                        break;
                }

                // EveryNDays, DayOfMonth and Once clear DaysOfWeek. DaysOfWeek and
                // RelativeToStartOfMonth keep it, and None keeps both DaysOfWeek and Interval.
                switch (value)
                {
                    case RecurrenceType.EveryNDays:
                    case RecurrenceType.DayOfMonth:
                    case RecurrenceType.Once:
                        this.DaysOfWeek = null;
                        break;
                }
            }
        }

        public RecurrenceSubDayType RecurrenceSubDayType
        {
            get { return this.recurrenceSubDayType; }
            set
            {
                if (this.recurrenceSubDayType == value)
                    return;

                this.recurrenceSubDayType = value;

                // Only OncePerDay clears SubDayInterval. Switching to None or to an EveryN type
                // keeps the previous count.
                if (value == RecurrenceSubDayType.OncePerDay)
                    this.SubDayInterval = null;
            }
        }

        public IEnumerable<DayOfWeek> DaysOfWeek
        {
            get { return this.daysOfWeek; }

            set
            {
                // Null is stored as null rather than as an empty list, so readers must handle
                // both.
                if (value == null)
                {
                    this.daysOfWeek = null;
                    return;
                }

                // Copies the sequence, so later changes to the caller's collection do not affect
                // this interval. The getter, however, returns the internal list itself.
                this.daysOfWeek = new List<DayOfWeek>(value);
            }
        }

        public int? Interval
        {
            get
            {
                return this.interval;
            }
            set
            {
                // Any value, including zero, a negative number or null, is stored without checks.
                if (this.interval != value)
                    this.interval = value;
            }
        }

        public RelativeIntervals RelativeInterval
        {
            get { return this.relativeInterval; }

            set
            {
                if (this.relativeInterval != value)
                {
                    this.relativeInterval = value;
                }
            }
        }

        public int? SubDayInterval
        {
            get { return this.subDayInterval; }

            set
            {
                if (this.subDayInterval != value)
                    this.subDayInterval = value;
            }
        }

        public string ElementName => ScheduleInterval.XmlTag;

        #endregion Properties
    }
}
