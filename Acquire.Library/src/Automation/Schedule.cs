using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Acquire.Library.Database;
using Acquire.Library.Logging;

namespace Acquire.Library.Automation {
	/// <summary>
	/// Defines a job to be run automatically according to a schedule.
	/// </summary>
	public class Schedule : ISchedule {
		/// <summary>
		/// Used to wrap end times past midnight and to test whether a run's window reaches into the
		/// next day.
		/// </summary>
		private static readonly TimeSpan OneDay = new TimeSpan(1, 0, 0, 0);

		/// <summary>The window of a schedule with no duration: until a minute before the next day's start, as for EveryNDays.</summary>
		private static readonly TimeSpan OpenWindow = OneDay - TimeSpan.FromMinutes(1);

		private string name;
		private int id;
		private bool isEnabled;
		private DateTime startDate;
		private DateTime? endDate;
		private TimeSpan startTime;
		private TimeSpan? duration;
		private IScheduleInterval interval;
		private Action<object> queueAction;
		private Action<object> startAction;

		/// <summary>
		/// Creates a new <see cref="Schedule"/>.
		/// </summary>
		public Schedule() {
			// An id of -1 marks a schedule that has not been loaded from a database row.
			id = -1;
			IsEnabled = true;
			Interval = new ScheduleInterval(RecurrenceType.Once, RecurrenceSubDayType.OncePerDay);
		}

		/// <summary>
		/// Creates a new <see cref="Schedule"/>, populating properties from the specified row from the database.
		/// </summary>
		/// <param name="datarow">The database row that contains the details for this <see cref="Schedule"/>.</param>
		/// <param name="provider">The <see cref="IDatabaseAccess"/> object used to contact the datasource.</param>
		public Schedule(Dictionary<string, object> datarow, IDatabaseAccess provider) {
			Provider = provider;
			Id = DatabaseAccess.GetIntFromObject(datarow["SCHEDULEID"]);
			Name = datarow["NAME"].ToString();
			IsEnabled = (bool) datarow["ISENABLED"];

			// Times are stored as integers in the form hours*10000 + minutes*100 + seconds, so
			// 93015 is 09:30:15.
			var activeStartTime = ToTime(DatabaseAccess.GetIntFromObject(datarow["ACTIVESTARTTIME"]));
			var endTimeObj = datarow["ACTIVEENDTIME"];
			// A null end-time column means the active window has no end within the day, so
			// Duration stays null.
			var activeEndTime = endTimeObj != null ? (TimeSpan?) ToTime(DatabaseAccess.GetIntFromObject(endTimeObj)) : null;
			var endDateObj = datarow["ACTIVEENDDATE"];
			// A null end-date column means the schedule runs indefinitely.
			var activeEndDate = endDateObj != null ? (DateTime?) ToDate(DatabaseAccess.GetIntFromObject(endDateObj)) : null;
			TimeSpan? calcDuration;

			// Only an end time is stored, so the duration is derived from it. An end time earlier
			// than the start time is read as falling on the next day.
			if (activeEndTime == null)
				calcDuration = null;
			else if (activeEndTime < activeStartTime) {
				// End time falls on the next occurrence of this schedule
				var timeUntilMidnight = OneDay - activeStartTime;
				// For example, a start of 22:00 and an end of 02:00 gives 2h until midnight plus
				// 2h, a duration of 4h.
				calcDuration = timeUntilMidnight + activeEndTime;
			} else
				calcDuration = activeEndTime - activeStartTime;

			StartDate = ToDate(DatabaseAccess.GetIntFromObject(datarow["ACTIVESTARTDATE"]));
			EndDate = activeEndDate;
			StartTime = activeStartTime;
			Duration = calcDuration;

			// A null sub-day type is read as once per day.
			var subDayType = datarow["FREQUENCYSUBDAYTYPE"];
			var freqSubDayType = subDayType == null ?
				RecurrenceSubDayType.OncePerDay :
				(RecurrenceSubDayType) subDayType;
			Interval = new ScheduleInterval((RecurrenceType) DatabaseAccess.GetIntFromObject(datarow["FREQUENCYTYPE"]), freqSubDayType);

			switch (Interval.RecurrenceType) {
				case RecurrenceType.EveryNDays:
				case RecurrenceType.DayOfMonth:
					Interval.Interval = DatabaseAccess.GetIntFromObject(datarow["FREQUENCYINTERVAL"]);
					break;
				case RecurrenceType.DaysOfWeek:
					Interval.Interval = DatabaseAccess.GetIntFromObject(datarow["FREQUENCYINTERVAL"]);
					// For these types FREQUENCYINTERVAL holds a weekday bit mask rather than a
					// count.
					Interval.DaysOfWeek = ToDaysOfWeek(DatabaseAccess.GetIntFromObject(Interval.Interval));
					break;
				case RecurrenceType.RelativeToStartOfMonth:
					Interval.Interval = DatabaseAccess.GetIntFromObject(datarow["FREQUENCYINTERVAL"]);
					Interval.DaysOfWeek = ToDaysOfWeek(DatabaseAccess.GetIntFromObject(Interval.Interval));
					Interval.RelativeInterval = (RelativeIntervals) DatabaseAccess.GetIntFromObject(datarow["FREQUENCYRELATIVEINTERVAL"]);
					break;
			}

			// FREQUENCYSUBDAYINTERVAL is read only for sub-day types, because once-per-day rows
			// may leave it at 0.
			if (Interval.RecurrenceSubDayType != RecurrenceSubDayType.OncePerDay)
				Interval.SubDayInterval = DatabaseAccess.GetIntFromObject(datarow["FREQUENCYSUBDAYINTERVAL"]);
		}

		/// <summary>
		/// The ID of the database entry.
		/// </summary>
		public int Id {
			get {
				return id;
			}
			set {
				if (id != value) {
					id = value;
				}
			}
		}

		/// <summary>
		/// The name of the <see cref="Schedule"/>.
		/// </summary>
		public string Name {
			get {
				return name;
			}
			set {
				if (name != value) {
					name = value;
				}
			}
		}

		/// <summary>
		/// The <see cref="IDatabaseAccess"/> object used to contact the datasource.
		/// </summary>
		public IDatabaseAccess Provider {
			get;
			set;
		}

		/// <summary>
		/// Indicates whether this <see cref="Schedule"/> is enabled.  Only <see cref="Schedule"/>s that are enabled will run jobs.
		/// </summary>
		public bool IsEnabled {
			get {
				return isEnabled;
			}
			set {
				if (isEnabled != value) {
					isEnabled = value;
				}
			}
		}

		/// <summary>
		/// The first date that this schedule becomes active.
		/// </summary>
		public DateTime StartDate {
			get {
				return startDate;
			}
			set {
				if (startDate != value) {
					startDate = value;
				}
			}
		}

		/// <summary>
		/// The last date that this schedule is active.  This may be null to indicate that the schedule will run indefinitely.
		/// </summary>
		public DateTime? EndDate {
			get {
				return endDate;
			}
			set {
				if (endDate != value) {
					endDate = value;
				}
			}
		}

		/// <summary>
		/// The time of day that this schedule becomes active.  This is used for recurring schedules.
		/// </summary>
		public TimeSpan StartTime {
			get {
				return startTime;
			}
			set {
				if (startTime != value) {
					startTime = value;
				}
			}
		}

		/// <summary>
		/// The amount of time from the start time for which this schedule is active.  This may be null to indicate an open-ended time period.
		/// </summary>
		public TimeSpan? Duration {
			get {
				return duration;
			}
			set {
				if (duration != value) {
					duration = value;
				}
			}
		}

		/// <summary>
		/// The <see cref="IScheduleInterval"/> object containing the repetition properties for this schedule.
		/// </summary>
		public IScheduleInterval Interval {
			get {
				return interval;
			}
			set {
				if (!ReferenceEquals(interval, value)) {
					interval = value;
				}
			}
		}

		/// <summary>
		/// An <see cref="Action{T}"/> delegate that takes an object as a parameter that is invoked when it is time to queue a job to run.  
		/// The method pointed to by this property should place an object onto a queue to be processed.  
		/// </summary>
		public Action<object> QueueAction {
			get {
				return queueAction;
			}
			set {
				if (!ReferenceEquals(queueAction, value)) {
					queueAction = value;
				}
			}
		}

		/// <summary>
		/// An <see cref="Action{T}"/> delegate that takes an object as a parameter that is invoked when a job has been queued to be run.  
		/// The method pointed to by this property should attempt to start the job, and ignore the request if the job is already running.
		/// </summary>
		public Action<object> StartAction {
			get {
				return startAction;
			}
			set {
				if (!ReferenceEquals(startAction, value)) {
					startAction = value;
				}
			}
		}

		/// <summary>
		/// The <see cref="DateTime"/> that this schedule starts.  This is a combination of StartDate + StartTime.
		/// </summary>
		private DateTime StartDateTime {
			get {
				return StartDate.Date + StartTime;
			}
		}

		/// <summary>
		/// Returns the time at which this schedule should no longer run.
		/// </summary>
		/// <returns>The time at which this schedule should no longer run, or null if this schedule runs indefinitely.</returns>
		public DateTime? GetHardEndTime() {
			if (EndDate == null)
				return null;
			// With no duration, the schedule stays active through the whole of EndDate, up to the
			// following midnight.
			if (Duration == null) {
				return EndDate.Value.Date.AddDays(1);
			}
			// Calculate the time from the end date and start time - which is the start time of the last possible schedule - and add the duration.  
			// This will equal the last time this schedule should start a job.
			var endDateByTime = EndDate?.Date + StartTime;
			var lastRunTime = endDateByTime + Duration.Value;
			// For example, with an end date D, a start of 22:00 and a duration of 4h, the sum is
			// 02:00 on D+1. This is pulled back to 02:00 on D.
			if (lastRunTime?.Date > EndDate?.Date)
				// If the last run time falls on the next day, then subtract a day so the last run time is default til midnight.
				// We are counting on a day here because the original calculation already could span multiple days, so the date was padded past midnight.
				lastRunTime = lastRunTime?.AddDays(-1);
			return lastRunTime;
		}

		/// <summary>
		/// Calculates the next range in time that this <see cref="Schedule"/> will be valid given the specified time.
		/// </summary>
		/// <param name="dateTime">The time to start the calculation from.</param>
		/// <returns>A <see cref="DateTimeRange"/> containing the start and end times of this <see cref="Schedule"/>, or null if a valid range could not be determined.</returns>
		public DateTimeRange GetNextStartRangeFrom(DateTime dateTime) {
			if (!IsEnabled)
				return null;

			if (Interval.RecurrenceType == RecurrenceType.Once) {
				// Before the start, the range begins at the start time. Once the start has passed
				// and the schedule is still before its hard end, it may run immediately, so the
				// range starts at the given time.
				if (StartDateTime > dateTime)
					return new DateTimeRange(StartDateTime);
				if (EndDate == null || dateTime < GetHardEndTime())
					return new DateTimeRange(dateTime);
				return null;
			}

			if (Interval.RecurrenceType == RecurrenceType.EveryNDays)
				return CalculateNextRunForEveryNDays(dateTime);

			if (Interval.RecurrenceType == RecurrenceType.DaysOfWeek)
				return CalculateNextRunForDaysOfWeek(dateTime);

			if (Interval.RecurrenceType == RecurrenceType.DayOfMonth)
				return CalculateNextRunForDayOfMonth(dateTime);

			return CalculateNextRunRelativeToStartOfMonth(dateTime);
		}

		/// <summary>
		/// Determines whether this <see cref="Schedule"/> could be running at the specified time.
		/// </summary>
		/// <param name="dateTime">The <see cref="DateTime"/> to determine whether this <see cref="Schedule"/> could be running.</param>
		/// <returns>True if this <see cref="Schedule"/> could be running at the specified time.</returns>
		public bool CanBeRunning(DateTime dateTime) {
			if (!IsEnabled)
				return false;
			if (dateTime < StartDateTime)
				return false;
			var hardEnd = GetHardEndTime();
			// With no duration, the window is open from the start until the hard end, whatever the
			// recurrence.
			if (Duration == null) {
				if (hardEnd == null)
					return true;
				return dateTime < hardEnd;
			}
			if (hardEnd != null && dateTime >= hardEnd)
				return false;
			switch (Interval.RecurrenceType) {
				case RecurrenceType.Once:
					return true;
				case RecurrenceType.EveryNDays:
					// This counts whole days since the start date. A remainder of 0 means a run
					// starts today, and a remainder of 1 means yesterday's run may still be in
					// progress.
					var days = (int) (dateTime.Date - StartDate.Date).TotalDays;
					if (Interval.Interval == null)
						return false;
					var subOccurence = days % Interval.Interval.Value;
					// With a one-day interval every day is a run day, so the remainder cannot tell
					// today's run from yesterday's. The time of day is checked instead.
					var oneDayInterval = Interval.Interval.Value == 1;
					DateTime begin;
					if (subOccurence == 0 && !oneDayInterval)
						begin = dateTime.Date + StartTime;
					else if (oneDayInterval) {
						// For example, a start of 20:00 and a duration of 6h lasts until 02:00, so
						// times before 02:00 belong to yesterday's run.
						if (StartTime + Duration >= OneDay) {
							// The duration spans multiple days, so we have to check both days.
							if (startTime + Duration - OneDay > dateTime.TimeOfDay)
								return true;
							return dateTime.TimeOfDay >= StartTime;
						}
						if (dateTime.TimeOfDay >= StartTime)
							return dateTime.TimeOfDay < StartTime + Duration;
						return false;
					}
					else if (subOccurence == 1)
						begin = dateTime.Date.AddDays(-1) + StartTime;
					else
						return false;
					return dateTime >= begin && dateTime < begin + Duration;
				case RecurrenceType.DaysOfWeek:
					// If the duration spans into the next day, we stuff yesterday's run into possibleStartTimes in case the "current" time is within last day's duration
					var possibleStartTimes = new List<DateTimeRange>();
					// The search begins one second before yesterday's start time, so it returns
					// yesterday's run itself if that was a chosen weekday.
					if (StartTime + Duration.Value >= OneDay) {
						var yesterday = dateTime.Date.AddDays(-1) + StartTime;
						var oneSecondFromYesterday = yesterday.AddSeconds(-1);
						var yesterdayStart = CalculateNextRunForDaysOfWeek(oneSecondFromYesterday);
						if (yesterdayStart != null)
							possibleStartTimes.Add(yesterdayStart);
					}
					// Searching from midnight returns the first run that starts today or later.
					var nextRunFromMidnight = CalculateNextRunForDaysOfWeek(dateTime.Date);
					if (nextRunFromMidnight != null)
						possibleStartTimes.Add(nextRunFromMidnight);
					return SpansPointInTime(possibleStartTimes, dateTime);
				case RecurrenceType.DayOfMonth:
					var givenDate = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
					// The search starts from the day before the given date so that a run already
					// in progress is still returned.
					var yesterdayRunTime = CalculateNextRunForDayOfMonth(givenDate.AddDays(-1));
					return yesterdayRunTime != null && dateTime >= yesterdayRunTime.Start && dateTime < yesterdayRunTime.End;
				case RecurrenceType.RelativeToStartOfMonth:
					// Every matching run in the previous, current and next month is listed, so a
					// window that crosses a month boundary is still found.
					var todayPossibles = CanBeRunningForRelativeMonth(dateTime).ToList();
					return SpansPointInTime(todayPossibles, dateTime);
				default:
					// Shouldn't get here, but the default makes the compile warning go away
					return false;
			}
		}

		/// <summary>
		/// Returns this <see cref="Schedule"/> as a dictionary of column values, which can be persisted to the database.
		/// </summary>
		/// <returns>A dictionary containing the persisted representation of this <see cref="Schedule"/>.</returns>
		public Dictionary<string, object> ToDataRow() {
			// A schedule without an interval is saved as a one-time schedule.
			var interval = Interval ?? new ScheduleInterval(RecurrenceType.Once, RecurrenceSubDayType.OncePerDay);
			// These checks keep values that the next-run calculations would reject out of the
			// database.
			if (interval.RecurrenceType == RecurrenceType.EveryNDays && (interval.Interval == null || interval.Interval < 1))
				throw new InvalidOperationException("When saving a schedule with a recurrence type of EveryNDays, the Interval must be at least 1 day");
			if (interval.RecurrenceType == RecurrenceType.DayOfMonth && (interval.Interval == null || interval.Interval < 1 || interval.Interval > 31))
				throw new InvalidOperationException("When saving a schedule with a recurrence type of DayOfMonth, the Interval must be a valid day (between 1 and 31 inclusive)");
			var row = new Dictionary<string, object> {
				["SCHEDULEID"] = Id,
				["NAME"] = Name,
				["ISENABLED"] = IsEnabled,
				["FREQUENCYTYPE"] = interval.RecurrenceType
			};
			// For the weekday-based types, the weekday bit mask is stored in FREQUENCYINTERVAL.
			// The constructor reads it back the same way.
			if (interval.RecurrenceType == RecurrenceType.Once || interval.RecurrenceType == RecurrenceType.EveryNDays || interval.RecurrenceType == RecurrenceType.DayOfMonth)
				row["FREQUENCYINTERVAL"] = interval.Interval ?? 0;
			else
				row["FREQUENCYINTERVAL"] = ToInt(interval.DaysOfWeek);
			row["FREQUENCYRELATIVEINTERVAL"] = (int) interval.RelativeInterval;
			row["ACTIVESTARTDATE"] = ToDateInt(StartDate);
			row["ACTIVEENDDATE"] = EndDate == null ? null : (object) ToDateInt(EndDate.Value);
			row["ACTIVESTARTTIME"] = ToTimeInt(StartTime);
			if (Duration != null)
				row["ACTIVEENDTIME"] = ToTimeInt(StartTime + Duration.Value);
			else
				row["ACTIVEENDTIME"] = null;

			row["FREQUENCYSUBDAYTYPE"] = interval.RecurrenceSubDayType;
			row["FREQUENCYSUBDAYINTERVAL"] = interval.SubDayInterval ?? 0;

			return row;
		}

		private static IEnumerable<DayOfWeek> ToDaysOfWeek(int daysOfWeekAsInteger) {
			var daysOfWeek = new List<DayOfWeek>();
			foreach (DayOfWeek dayOfWeek in Enum.GetValues(typeof(DayOfWeek))) {
				// Bit 0 is Sunday, following the DayOfWeek order. For example, 42 (binary 101010)
				// gives Monday, Wednesday and Friday.
				if ((daysOfWeekAsInteger & 1) == 1) daysOfWeek.Add(dayOfWeek);
				daysOfWeekAsInteger >>= 1;
			}
			return daysOfWeek;
		}

		private static int ToInt(IEnumerable<DayOfWeek> daysOfWeek) {
			var convertedToInt = 0;
			// Distinct keeps a repeated day from being added twice, which would carry into another
			// day's bit.
			foreach (var dayOfWeek in daysOfWeek.Distinct()) {
				convertedToInt += 1 << (int) dayOfWeek;
			}
			return convertedToInt;
		}

		private static DateTime ToDate(int dateAsInteger) {
			// Dates are stored as integers in the form year*10000 + month*100 + day. A value that
			// is not a real calendar date throws here.
			var year = dateAsInteger / 10000;
			var month = (dateAsInteger / 100) % 100;
			var day = dateAsInteger % 100;
			return new DateTime(year, month, day);
		}

		private static int ToDateInt(DateTime dateTime) {
			return dateTime.Year * 10000 + dateTime.Month * 100 + dateTime.Day;
		}

		private static TimeSpan ToTime(int timeAsInteger) {
			var hours = timeAsInteger / 10000;
			var minutes = (timeAsInteger / 100) % 100;
			var seconds = timeAsInteger % 100;
			return new TimeSpan(0, hours, minutes, seconds);
		}

		private static int ToTimeInt(TimeSpan time) {
			// Only hours, minutes and seconds are kept, so a time of one day or more wraps around.
			// For example, 26h is stored as 020000.
			return time.Hours * 10000 + time.Minutes * 100 + time.Seconds;
		}

		private bool SpansPointInTime(IEnumerable<DateTimeRange> possibleDateTimesRanges, DateTime dateTime) {
			if (Duration == null)
				throw new InvalidOperationException("SpansPointInTime should only be called when Duration is not null.");
			foreach (var possibility in possibleDateTimesRanges) {
				// A range with no end is treated as open-ended.
				if (dateTime >= possibility.Start && (!possibility.End.HasValue || dateTime < possibility.End.Value))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the step between runs within one active window, or null when the schedule runs
		/// once per window.
		/// </summary>
		private TimeSpan? GetSubDayInterval() {
			if (Interval.RecurrenceSubDayType == RecurrenceSubDayType.OncePerDay)
				return null;
			if (!Interval.SubDayInterval.HasValue)
				throw new InvalidOperationException("Interval.SubDayInterval must be set when using a sub-day recurrence schedule.");
			TimeSpan? subDayInterval = null;
			switch (Interval.RecurrenceSubDayType) {
				case RecurrenceSubDayType.EveryNSeconds:
					subDayInterval = new TimeSpan(0, 0, 0, Interval.SubDayInterval.Value);
					break;
				case RecurrenceSubDayType.EveryNMinutes:
					subDayInterval = new TimeSpan(0, 0, Interval.SubDayInterval.Value, 0);
					break;
				case RecurrenceSubDayType.EveryNHours:
					subDayInterval = new TimeSpan(0, Interval.SubDayInterval.Value, 0, 0);
					break;
			}
			return subDayInterval;
		}

		private DateTimeRange CalculateNextRunForEveryNDays(DateTime now) {
			var firstPossibleRun = StartDateTime;
			if (now < firstPossibleRun) {
				var possibleTimeRange = new DateTimeRange(firstPossibleRun);
				if (Duration != null)
					possibleTimeRange.End = firstPossibleRun + Duration.Value;
				return possibleTimeRange;
			}
			if (Interval.Interval == null)
				throw new InvalidOperationException("Interval.Interval must be specified when using RecurrenceType.EveryNDays.");
			var subDayInterval = GetSubDayInterval();
			// Windows are stepped forward from the start date in steps of Interval days, so run
			// days stay aligned to StartDate.
			var runTime = StartDate.Date + StartTime;
			var nextRunStartTime = runTime;
			var hardEndTime = GetHardEndTime();
			DateTime? hardEndOfNextRunTime = null;
			if (hardEndTime != null && now > hardEndTime.Value)
				return null;
			if (Duration != null)
				hardEndOfNextRunTime = runTime + Duration.Value;
			if (!hardEndOfNextRunTime.HasValue)
				hardEndOfNextRunTime = nextRunStartTime.AddDays(1).AddMinutes(-1);
			// The search is capped at two years from today so that a schedule that never matches
			// cannot loop forever.
			while (nextRunStartTime < DateTime.Today.AddYears(2) && (hardEndTime == null || nextRunStartTime < hardEndTime.Value)) {
				// First, search the current range
				var nextRun = nextRunStartTime;
				// Within a window, candidate starts are stepped by the sub-day interval. The first
				// candidate later than now is returned.
				while (nextRun < hardEndOfNextRunTime) {
					if (now < nextRun)
						return new DateTimeRange(nextRun, hardEndOfNextRunTime);
					if (subDayInterval != null)
						nextRun = nextRun.Add(subDayInterval.Value);
					else
						break;
				}
				nextRunStartTime = nextRunStartTime.AddDays(Interval.Interval.Value);
				if (hardEndOfNextRunTime != null)
					hardEndOfNextRunTime = hardEndOfNextRunTime.Value.AddDays(Interval.Interval.Value);
			}
			Log.General.Error(typeof(Schedule).CreateLogEntry("CalculateNextRunForEveryNDays", "Could not calculate a reasonable date for next schedule run."));
			return null;
		}

		private DateTimeRange CalculateNextRunForDaysOfWeek(DateTime now) {
			if (Interval.DaysOfWeek == null)
				throw new InvalidOperationException("DaysOfWeek must not be null when using RecurrenceType.DaysOfWeek.");
			if (Interval.DaysOfWeek.Any() == false)
				return null;
			var subDayInterval = GetSubDayInterval();
			// The search starts one day back so that a run begun yesterday that is still inside
			// its window can be found. Seconds of StartTime are not used.
			var nextRunStartTime = now.Date.AddHours(StartTime.Hours).AddMinutes(StartTime.Minutes).Subtract(OneDay);
			var hardEndTime = GetHardEndTime();
			DateTime? hardEndOfNextRunTime = null;
			if (Duration != null)
				hardEndOfNextRunTime = nextRunStartTime + Duration.Value;
			if (!hardEndOfNextRunTime.HasValue)
				hardEndOfNextRunTime = nextRunStartTime + OpenWindow;
			// Stop if we have to look more than a week and a day into the future, or if there is a hard end time and we have reached it
			while (nextRunStartTime <= DateTime.Today.AddDays(8) && (hardEndTime == null || nextRunStartTime < hardEndTime.Value)) {
				if (Interval.DaysOfWeek.Contains(nextRunStartTime.DayOfWeek)) {
					// First, search the current range of candidates
					var nextRun = nextRunStartTime;
					while (nextRun < hardEndOfNextRunTime) {
						if (now < nextRun)
							return new DateTimeRange(nextRun, hardEndOfNextRunTime);
						if (subDayInterval != null)
							nextRun = nextRun.Add(subDayInterval.Value);
						else
							break;
					}
				}
				// Next, start looking in subsequent ranges
				nextRunStartTime = nextRunStartTime.AddDays(1);
				hardEndOfNextRunTime = hardEndOfNextRunTime?.AddDays(1);
			}
			return null;
		}

		private DateTimeRange CalculateNextRunForDayOfMonth(DateTime now) {
			if (Interval.Interval == null)
				throw new InvalidOperationException("Interval.Interval must be specified when using RecurrenceType.DayOfMonth.");
			var dayOfMonth = Interval.Interval.Value;
			if (dayOfMonth < 1 || dayOfMonth > 31) throw new InvalidOperationException("The day number must be greater than or equal to 1 and less than or equal to 31.");
			// The search starts in the previous month so that a run from last month that is still
			// in progress can be found.
			var initialRunTime = new DateTime(now.Year, now.Month, 1).Add(StartTime);
			initialRunTime = initialRunTime.AddMonths(-1);
			var nextRunStartTime = initialRunTime;
			var window = Duration ?? OpenWindow;
			var nextRunEndTime = (DateTime?) initialRunTime + window;
			var hardEndTime = GetHardEndTime();
			var subDayInterval = GetSubDayInterval();
			var cal = new GregorianCalendar();
			// The search is capped at one year past now.
			while (nextRunStartTime < now.AddYears(1) && (hardEndTime == null || nextRunStartTime <= hardEndTime.Value)) {
				var daysInMonth = cal.GetDaysInMonth(nextRunStartTime.Year, nextRunStartTime.Month);
				// Months shorter than the chosen day are skipped. For example, day 31 never runs
				// in a 30-day month.
				if (dayOfMonth <= daysInMonth) {
					if (nextRunStartTime.Day != dayOfMonth) {
						var newRunTime = new DateTime(nextRunStartTime.Year, nextRunStartTime.Month, dayOfMonth);
						nextRunStartTime = newRunTime.Add(StartTime);
						nextRunEndTime = nextRunStartTime + window;
					}
					var nextRun = nextRunStartTime;
					while (nextRun < nextRunEndTime) {
						if (now < nextRun)
							return new DateTimeRange(nextRun, nextRunEndTime);
						if (subDayInterval != null)
							nextRun = nextRun.Add(subDayInterval.Value);
						else
							break;
					}
				}
				nextRunStartTime = nextRunStartTime.AddMonths(1);
				// Taken from the new start: AddMonths clamps the two dates to different month ends
				// when the window crosses midnight.
				nextRunEndTime = nextRunStartTime + window;
			}
			return null;
		}

		private DateTimeRange CalculateNextRunRelativeToStartOfMonth(DateTime now) {
			if (Interval.DaysOfWeek == null)
				throw new InvalidOperationException("DaysOfWeek must not be null when using RecurrenceType.RelativeToStartOfMonth.");
			if (Interval.DaysOfWeek.Any() == false)
				return null;
			return GetNextRunTimeForRelativeMonth(now);
		}

		private IEnumerable<DateTimeRange> CanBeRunningForRelativeMonth(DateTime now) {
			var possibleDateTimes = new List<DateTimeRange>();
			for (var monthOffset = -1; monthOffset < 2; monthOffset++) {
				var month = now.AddMonths(monthOffset);
				var cal = new GregorianCalendar();
				var daysInMonth = cal.GetDaysInMonth(month.Year, month.Month);
				for (var day = 1; day <= daysInMonth; day++) {
					var dayToCheck = new DateTime(month.Year, month.Month, day);
					if (Interval.DaysOfWeek.Contains(dayToCheck.DayOfWeek)) {
						// Days 1-7 are week 1, days 8-14 are week 2, and so on. Week n matches the
						// flag 1 << (n - 1).
						var weekNum = (dayToCheck.Day - 1)/7 + 1;
						// The last seven days of the month count as the last week. They can
						// overlap with week 4.
						var lastWeekInMonth = day > (daysInMonth - 7);
						var desiredWeekFlag = (RelativeIntervals) (1 << (weekNum - 1));
						if (Interval.RelativeInterval.HasFlag(desiredWeekFlag) ||
						    Interval.RelativeInterval.HasFlag(RelativeIntervals.Last) && lastWeekInMonth) {
							var possibleDateTime = dayToCheck.AddHours(StartTime.Hours).AddMinutes(StartTime.Minutes);
							var possibleEndTime = Duration == null ? (DateTime?) null : possibleDateTime + Duration.GetValueOrDefault();
							possibleDateTimes.Add(new DateTimeRange(possibleDateTime, possibleEndTime));
						}
					}
				}
			}
			return possibleDateTimes;
		}

		private DateTimeRange GetNextRunTimeForRelativeMonth(DateTime now) {
			var subDayInterval = GetSubDayInterval();
			// Only the previous, current and next month are scanned. A run further ahead than that
			// is not found.
			for (var monthOffset = -1; monthOffset < 2; monthOffset++) {
				var month = now.AddMonths(monthOffset);
				var cal = new GregorianCalendar();
				var daysInMonth = cal.GetDaysInMonth(month.Year, month.Month);
				for (var day = 1; day <= daysInMonth; day++) {
					var dayToCheck = new DateTime(month.Year, month.Month, day);
					if (Interval.DaysOfWeek.Contains(dayToCheck.DayOfWeek)) {
						var weekNum = (dayToCheck.Day - 1)/7 + 1;
						var lastWeekInMonth = day > (daysInMonth - 7);
						var desiredWeekFlag = (RelativeIntervals) (1 << (weekNum - 1));
						if (Interval.RelativeInterval.HasFlag(desiredWeekFlag) ||
						    Interval.RelativeInterval.HasFlag(RelativeIntervals.Last) && lastWeekInMonth) {
							var possibleDateTime = dayToCheck.AddHours(StartTime.Hours).AddMinutes(StartTime.Minutes);
							var possibleEndTime = possibleDateTime + (Duration ?? OpenWindow);
							var nextRunDate = possibleDateTime;
							while (nextRunDate < possibleEndTime) {
								if (now < nextRunDate)
									return new DateTimeRange(nextRunDate, possibleEndTime);
								if (subDayInterval != null)
									nextRunDate = nextRunDate.Add(subDayInterval.Value);
								else
									break;
							}
						}
					}
				}
			}
			return null;
		}

		private void IntervalPropertyChanged(object sender, PropertyChangedEventArgs e) {
		}
	}
}
