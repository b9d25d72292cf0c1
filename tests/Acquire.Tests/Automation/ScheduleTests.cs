/*
 * Checks Schedule's GetNextStartRangeFrom and CanBeRunning for each recurrence type, building
 * every schedule from a row shaped like an AUTO_SCHEDULE record. Dates go in as yyyymmdd integers
 * and times of day as hhmmss integers, so 90000 is 09:00:00 and 220000 is 22:00:00; a null end
 * time leaves the daily window open. For days of the week the interval is a bit mask indexed by
 * DayOfWeek, and for a day of the month it is the day number. Expected starts and ends are worked
 * out by hand from those values.
 */
using System;
using System.Collections.Generic;
using Acquire.Library.Automation;
using Xunit;

namespace Acquire.Tests.Automation
{
    /// <summary>
    /// Schedule rules as the job loader builds schedules: from AUTO_SCHEDULE rows. Dates sit near
    /// today because the searches are capped relative to today.
    /// </summary>
    public class ScheduleTests
    {
        /// <summary>
        /// Read once when the class is first used, so every test in the class counts from the same
        /// midnight.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;

        /// <summary>
        /// A start date such as 15 April 2031 becomes 20310415. ACTIVEENDDATE stays null unless
        /// endDate is given, and the second constructor argument is always null here.
        /// </summary>
        private static Schedule Row(RecurrenceType type, DateTime startDate, int startTime, int? endTime, int interval = 0, int relative = 0, RecurrenceSubDayType subDay = RecurrenceSubDayType.OncePerDay, int subDayInterval = 0, DateTime? endDate = null, bool enabled = true)
        {
            return new Schedule(
                new Dictionary<string, object>
                {
                    ["SCHEDULEID"] = 1, ["NAME"] = "s", ["ISENABLED"] = enabled,
                    ["ACTIVESTARTDATE"] = (startDate.Year * 10000) + (startDate.Month * 100) + startDate.Day,
                    ["ACTIVEENDDATE"] = endDate.HasValue ? (object)((endDate.Value.Year * 10000) + (endDate.Value.Month * 100) + endDate.Value.Day) : null,
                    ["ACTIVESTARTTIME"] = startTime, ["ACTIVEENDTIME"] = endTime,
                    ["FREQUENCYTYPE"] = (int)type, ["FREQUENCYINTERVAL"] = interval, ["FREQUENCYRELATIVEINTERVAL"] = relative,
                    ["FREQUENCYSUBDAYTYPE"] = subDay, ["FREQUENCYSUBDAYINTERVAL"] = subDayInterval,
                },
                null);
        }

        [Fact]
        public void OnceRunsFromItsStartUntilItsEndAndNotWhenDisabled()
        {
            // Once, starting tomorrow at 09:00 with no end time. Before that start, the next range
            // begins at the start and the schedule is not running.
            var schedule = Row(RecurrenceType.Once, Today.AddDays(1), 90000, null);
            Assert.Equal(Today.AddDays(1).AddHours(9), schedule.GetNextStartRangeFrom(Today).Start);
            Assert.False(schedule.CanBeRunning(Today));

            // At tomorrow 10:00, past the start with no end time, the range returned starts at the
            // query time itself and the schedule counts as running.
            var due = Today.AddDays(1).AddHours(10);
            Assert.Equal(due, schedule.GetNextStartRangeFrom(due).Start);
            Assert.True(schedule.CanBeRunning(due));

            // An end date two days back closes the schedule: there is no next range, and it is not
            // running.
            var ended = Row(RecurrenceType.Once, Today.AddDays(-3), 90000, null, endDate: Today.AddDays(-2));
            Assert.Null(ended.GetNextStartRangeFrom(Today));
            Assert.False(ended.CanBeRunning(Today));

            // Disabling stops both the search and CanBeRunning, even at a time inside the due
            // range.
            schedule.IsEnabled = false;
            Assert.Null(schedule.GetNextStartRangeFrom(Today));
            Assert.False(schedule.CanBeRunning(due));
        }

        [Fact]
        public void EveryNDaysKeepsItsStepFromTheStartDateAndItsWindow()
        {
            // Every 2 days from ten days ago, with a 08:00 to 10:00 window. Ten days is a whole
            // number of steps, so today is a run day.
            var schedule = Row(RecurrenceType.EveryNDays, Today.AddDays(-10), 80000, 100000, interval: 2);
            Assert.Equal(Today.AddHours(8), schedule.GetNextStartRangeFrom(Today).Start);
            // From 09:00 today, inside today's window, the next start skips two days ahead to the
            // next step rather than returning today.
            Assert.Equal(Today.AddDays(2).AddHours(8), schedule.GetNextStartRangeFrom(Today.AddHours(9)).Start);
            Assert.True(schedule.CanBeRunning(Today.AddHours(9)));
            // 11:00 is past the 10:00 window end, and tomorrow falls between steps, so neither
            // time can be running.
            Assert.False(schedule.CanBeRunning(Today.AddHours(11)));
            Assert.False(schedule.CanBeRunning(Today.AddDays(1).AddHours(9)));
        }

        [Theory]
        [InlineData(RecurrenceSubDayType.EveryNSeconds, 30, 0, 0, 30)]
        [InlineData(RecurrenceSubDayType.EveryNMinutes, 15, 0, 15, 0)]
        [InlineData(RecurrenceSubDayType.EveryNHours, 1, 1, 0, 0)]
        public void SubDayRecurrenceStepsWithinTheWindow(RecurrenceSubDayType subDay, int step, int hours, int minutes, int seconds)
        {
            // A daily 08:00 to 12:00 window that repeats every step inside it. Querying one second
            // past 08:00 lands on the first repeat, for example 08:15 for every 15 minutes.
            var schedule = Row(RecurrenceType.EveryNDays, Today.AddDays(-1), 80000, 120000, interval: 1, subDay: subDay, subDayInterval: step);
            var next = schedule.GetNextStartRangeFrom(Today.AddHours(8).AddSeconds(1));
            Assert.Equal(Today.AddHours(8) + new TimeSpan(hours, minutes, seconds), next.Start);
            // The range ends at the window's end, not at the following repeat.
            Assert.Equal(Today.AddHours(12), next.End);
            // At 12:00 the window is over, so the search moves on to tomorrow's 08:00.
            Assert.Equal(Today.AddDays(1).AddHours(8), schedule.GetNextStartRangeFrom(Today.AddHours(12)).Start);
        }

        [Fact]
        public void DaysOfWeekRunsOnlyOnTheChosenDays()
        {
            // Only the weekday two days from today is set in the mask, so tomorrow, a different
            // weekday, cannot run.
            var day = Today.AddDays(2);
            var schedule = Row(RecurrenceType.DaysOfWeek, Today.AddDays(-30), 70000, 90000, interval: 1 << (int)day.DayOfWeek);
            Assert.Equal(day.AddHours(7), schedule.GetNextStartRangeFrom(Today).Start);
            Assert.True(schedule.CanBeRunning(day.AddHours(8)));
            Assert.False(schedule.CanBeRunning(Today.AddDays(1).AddHours(8)));
            // 10:00 is after the 09:00 window end, even on the chosen day.
            Assert.False(schedule.CanBeRunning(day.AddHours(10)));

            // With no end time, the start on the chosen day is found the same way.
            var open = Row(RecurrenceType.DaysOfWeek, Today.AddDays(-30), 70000, null, interval: 1 << (int)day.DayOfWeek);
            Assert.Equal(day.AddHours(7), open.GetNextStartRangeFrom(Today).Start);
        }

        [Fact]
        public void DayOfMonthRunsOnItsDayAndSkipsShortMonths()
        {
            // Day 15 of each month with a 06:00 to 07:00 window. Counting from the 1st, the 15th
            // is AddDays(14).
            var schedule = Row(RecurrenceType.DayOfMonth, new DateTime(2000, 1, 1), 60000, 70000, interval: 15);
            var start = new DateTime(Today.Year, Today.Month, 1);
            Assert.Equal(start.AddDays(14).AddHours(6), schedule.GetNextStartRangeFrom(start).Start);
            Assert.True(schedule.CanBeRunning(start.AddDays(14).AddHours(6.5)));
            Assert.False(schedule.CanBeRunning(start.AddDays(13).AddHours(6.5)));

            // Day 31 counted from 1 April 2031: April has 30 days, so the search skips to 31 May.
            var thirtyFirst = Row(RecurrenceType.DayOfMonth, new DateTime(2000, 1, 1), 60000, 70000, interval: 31);
            Assert.Equal(new DateTime(2031, 5, 31, 6, 0, 0), thirtyFirst.GetNextStartRangeFrom(new DateTime(2031, 4, 1)).Start);

            // With no end time, the 15th of the same month is still picked.
            var open = Row(RecurrenceType.DayOfMonth, new DateTime(2000, 1, 1), 60000, null, interval: 15);
            Assert.Equal(new DateTime(2031, 4, 15, 6, 0, 0), open.GetNextStartRangeFrom(new DateTime(2031, 4, 1)).Start);

            // A window over midnight from the 28th: January's end, the 29th, moves to 28 February.
            var overMidnight = Row(RecurrenceType.DayOfMonth, new DateTime(2000, 1, 1), 220000, 20000, interval: 28);
            Assert.Equal(new DateTime(2031, 2, 28, 22, 0, 0), overMidnight.GetNextStartRangeFrom(new DateTime(2031, 1, 29)).Start);
        }

        [Fact]
        public void RelativeToStartOfMonthPicksTheNumberedAndLastWeekday()
        {
            // The first day of next month, so the whole month lies ahead of the search.
            var month = new DateTime(Today.Year, Today.Month, 1).AddMonths(1);
            // Days forward to the first Monday. A month starting on a Wednesday (3) gives (1 - 3 +
            // 7) % 7 = 5, landing on the 6th.
            var firstMonday = month.AddDays(((int)DayOfWeek.Monday - (int)month.DayOfWeek + 7) % 7);
            // The mask holds only Monday, and the relative interval picks the first Monday in the
            // month, with a 09:00 to 10:00 window.
            var schedule = Row(RecurrenceType.RelativeToStartOfMonth, new DateTime(2000, 1, 1), 90000, 100000, interval: 1 << (int)DayOfWeek.Monday, relative: (int)RelativeIntervals.First);
            Assert.Equal(firstMonday.AddHours(9), schedule.GetNextStartRangeFrom(month).Start);
            Assert.True(schedule.CanBeRunning(firstMonday.AddHours(9.5)));
            // A week later is the second Monday, which the First rule excludes.
            Assert.False(schedule.CanBeRunning(firstMonday.AddDays(7).AddHours(9.5)));

            var last = Row(RecurrenceType.RelativeToStartOfMonth, new DateTime(2000, 1, 1), 90000, 100000, interval: 1 << (int)DayOfWeek.Monday, relative: (int)RelativeIntervals.Last);
            // Starts at the month's last day and steps back until it reaches a Monday.
            var lastMonday = month.AddMonths(1).AddDays(-1);
            while (lastMonday.DayOfWeek != DayOfWeek.Monday)
            {
                lastMonday = lastMonday.AddDays(-1);
            }

            Assert.Equal(lastMonday.AddHours(9), last.GetNextStartRangeFrom(month).Start);

            // An open-ended window still starts on the first Monday at 09:00.
            var open = Row(RecurrenceType.RelativeToStartOfMonth, new DateTime(2000, 1, 1), 90000, null, interval: 1 << (int)DayOfWeek.Monday, relative: (int)RelativeIntervals.First);
            Assert.Equal(firstMonday.AddHours(9), open.GetNextStartRangeFrom(month).Start);
        }
    }
}
