/*
 * Describes when something may run: an enabled flag, a start date with an optional end date, a
 * daily start time with an optional duration, and a recurrence interval. It computes a hard end
 * time, the next start range from a given moment, and whether that moment may be running, and
 * flattens itself into a name-to-value dictionary.
 */
using Acquire.Library.Logging;
using Acquire.Library.Database;
using Acquire.Library.Utilities;
using System;
using System.Collections.Generic;

namespace Acquire.Library.Automation
{
    public interface ISchedule
    {
        int Id { get; set; }
        string Name { get; set; }
        IDatabaseAccess Provider { get; set; }

        bool IsEnabled { get; set; }

        DateTime StartDate { get; set; }
        DateTime? EndDate { get; set; }

        TimeSpan StartTime { get; set; }
        TimeSpan? Duration { get; set; }

        IScheduleInterval Interval { get; set; }

        Action<object> QueueAction { get; set; }
        Action<object> StartAction { get; set; }

        DateTime? GetHardEndTime();
        DateTimeRange GetNextStartRangeFrom(DateTime dateTime);

        bool CanBeRunning(DateTime dateTime);


        Dictionary<string,object> ToDataRow();

    }
    
}
