/*
 * Computes fire times for calendar-interval triggers whose week, month or year repeats are tied to
 * weekdays, a week of the month, or a day of the month, reading those settings from the trigger's
 * Extended properties. GetNextFireTimeAfter is the entry point. It moves the query one second
 * forward, applies the start and end times, and converts the start to the trigger's time zone. It
 * then passes the work to a helper chosen by interval unit and lets the trigger adjust the hour.
 * The helpers build candidate dates from day-clipping and weekday-enumeration utilities, and their
 * loops stop at a fixed far-future year.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quartz.Util;
namespace Quartz.Impl.Triggers
{
	public class TriggerCustomCalculation
	{
		/// <summary>
		/// Upper year bound for every scheduling loop, fixed once at type initialization as the
		/// current local year plus 100.
		/// </summary>
		private static readonly int YearToGiveupSchedulingAt;

		static TriggerCustomCalculation()
        {
			YearToGiveupSchedulingAt = DateTime.Now.AddYears(100).Year;
        }

		public TriggerCustomCalculation(CalendarIntervalTriggerImpl2 trigger)
		{
			this.Trigger = trigger;
		}

		public CalendarIntervalTriggerImpl2 Trigger { get; }

		/// <summary>
		/// Month is not listed, so it reaches the default branch and returns true, like Week and
		/// Year.
		/// </summary>
		public bool CanStartDateAndFirstFireBeDifferent()
		{
			switch (this.Trigger.RepeatIntervalUnit)
			{
				case IntervalUnit.Millisecond:
				case IntervalUnit.Second:
				case IntervalUnit.Minute:
				case IntervalUnit.Hour:
				case IntervalUnit.Day:
					return false;
				case IntervalUnit.Week:
				case IntervalUnit.Year:
				default:
					return true;
			}
		}

		public DateTimeOffset? ComputeFirstFireTimeUtc(ICalendar calendar)
		{
			var startTimeUtc = this.Trigger.StartTimeUtc;
			// Querying from one second before the start lets the start instant itself count as
			// later than the query.
			DateTimeOffset afterTime = startTimeUtc.AddSeconds(-1.0);
			return this.Trigger.GetFireTimeAfter(afterTime);
		}

		public bool IsCustomGetNextFireTimeAfter()
		{
			// The custom calculation applies exactly when the first fire may differ from the start
			// date.
			return CanStartDateAndFirstFireBeDifferent();
		}

		public DateTimeOffset? GetNextFireTimeAfter(DateTimeOffset? afterTime, bool ignoreEndTime)
		{
			TimeZoneInfo tZone = this.Trigger.TimeZone;
			if (!afterTime.HasValue)
			{
				// The one-second step makes the search strictly later: for 10:00:00, candidates
				// are compared with 10:00:01, so a fire at 10:00:00 is not returned again. Without
				// a value, the search begins one second after the current UTC time.
				afterTime = SystemTime.UtcNow().AddSeconds(1.0);
			}
			else
			{
				afterTime = afterTime.Value.AddSeconds(1.0);
			}
			DateTimeOffset sTime = this.Trigger.StartTimeUtc;
			DateTimeOffset afterTimeVal = afterTime.Value;
			// A missing end time becomes MaxValue, so the end checks below have no effect on
			// open-ended schedules.
			var endTime = this.Trigger.EndTimeUtc ?? DateTimeOffset.MaxValue;
			if (!ignoreEndTime && endTime <= afterTimeVal)
            {
				return null;
			}
			// Before the start, the start time itself is returned, without any weekday or
			// day-of-month matching.
			if (afterTimeVal < sTime)
            {
				return sTime;
            }
			sTime = this.Trigger.StartTimeUtc;
			var originalStartTime = sTime;
			if (tZone != null)
			{
				// After conversion, the Hour, Day and Month read below are values in the trigger's
				// zone, not UTC.
				sTime = TimeZoneUtil.ConvertTime(sTime, tZone);
			}
			// The zone-local start hour is kept so that the hour adjustments here and in the
			// helpers compare against it.
			var hour = sTime.Hour;
			var isDayOfWeek = this.Trigger.Extended.IsDayOfWeek;
			switch (this.Trigger.RepeatIntervalUnit)
			{
				case IntervalUnit.Week:
					sTime = this.ComputeWeekInterval(afterTime, sTime);
					break;
				case IntervalUnit.Month:
					if (isDayOfWeek)
					{
						sTime = this.ComputeMonthInterval_DayOfWeek(afterTime, sTime);
					}
					else
					{
						sTime = this.ComputeMonthInterval_DayInMonth(afterTime, sTime);
					}
					break;
				case IntervalUnit.Year:
					if (isDayOfWeek)
					{
						sTime = this.ComputeYearInterval_DayOfWeek(afterTime, sTime);
					}
					else
					{
						sTime = this.ComputeYearInterval_DayOfYear(afterTime, sTime);
					}
					break;
			}
			this.Trigger.MakeHourAdjustmentIfNeededExt(ref sTime, hour); 
			// The end time is checked again because the computed date can lie beyond it even when
			// the query did not.
			if (!ignoreEndTime && sTime > endTime)
			{
				return null;
			}
			return sTime;
		}

		private DateTimeOffset ComputeYearInterval_DayOfYear(DateTimeOffset? afterTime, DateTimeOffset sTime)
		{
			var hour = sTime.Hour;
			var dayOfMonth = this.Trigger.Extended.DayOfMonth;
			var monthOfYear = this.Trigger.Extended.MonthOfYear;
			// The first candidate is the configured day and month in the start's year. If that is
			// before the start, it moves by whole RepeatInterval years until it is not, so every
			// later fire stays on the start's cycle of years.
			var candidate = SetDayMonth(sTime, dayOfMonth, monthOfYear);
			while (sTime.UtcDateTime > candidate.UtcDateTime && candidate.Year < YearToGiveupSchedulingAt)
            {
				candidate = SetDayMonth(candidate.AddYears(this.Trigger.RepeatInterval), dayOfMonth, monthOfYear);
			}
			sTime = candidate;
			// Next it steps whole intervals until reaching the query time, re-clipping the day and
			// reapplying the hour adjustment each time.
			while (sTime.UtcDateTime < afterTime.Value.UtcDateTime && sTime.Year < YearToGiveupSchedulingAt)
            {
				sTime = SetDayMonth(sTime.AddYears(this.Trigger.RepeatInterval), dayOfMonth, monthOfYear);
				this.Trigger.MakeHourAdjustmentIfNeededExt(ref sTime, hour);
            }
			// While the trigger reports a daylight-saving shift that needs an advance, the date
			// moves one more interval.
			while(this.Trigger.DaylightSavingHourShiftOccurredAndAdvanceNeededExt(ref sTime, hour) && sTime.Year < YearToGiveupSchedulingAt)
            {
				sTime = SetDayMonth(sTime.AddYears(this.Trigger.RepeatInterval), dayOfMonth, monthOfYear);
            }
			return sTime;
		}

		private DateTimeOffset ComputeMonthInterval_DayInMonth(DateTimeOffset? afterTime, DateTimeOffset sTime)
		{
			var hour = sTime.Hour;
			var dayOfMonth = this.Trigger.Extended.DayOfMonth;
			// This uses the same scheme as the yearly case, stepping by RepeatInterval months. The
			// day is re-clipped from the configured value each step, so day 31 gives Feb 28 and
			// then Mar 31 again.
			var candidate = SetDay(sTime, dayOfMonth);
			while (sTime.UtcDateTime > candidate.UtcDateTime && candidate.Year < YearToGiveupSchedulingAt)
            {
				candidate = SetDay(candidate.AddMonths(this.Trigger.RepeatInterval), dayOfMonth);
			}
			sTime = candidate;

			while (sTime.UtcDateTime < afterTime.Value.UtcDateTime && sTime.Year < YearToGiveupSchedulingAt)
            {
				sTime = SetDay(sTime.AddMonths(this.Trigger.RepeatInterval), dayOfMonth);
				this.Trigger.MakeHourAdjustmentIfNeededExt(ref sTime, hour);
            }
			while (this.Trigger.DaylightSavingHourShiftOccurredAndAdvanceNeededExt(ref sTime, hour) && sTime.Year < YearToGiveupSchedulingAt)
            {
				sTime = SetDay(sTime.AddMonths(this.Trigger.RepeatInterval), dayOfMonth);
			}
			return sTime;
		}

		private DateTimeOffset ComputeYearInterval_DayOfWeek(DateTimeOffset? afterTime, DateTimeOffset sTime)
		{
			if (!this.Trigger.Extended.WeekOfMonth.HasValue)
			{
				throw new Exception("Repeating days-of-week of every year must specify week of month");
			}
			var weekOfMonth = this.Trigger.Extended.WeekOfMonth.Value;
			var dayOfWeeks = this.Trigger.Extended.DayOfWeeks;			
			var monthOfYear = this.Trigger.Extended.MonthOfYear;
			// The scan starts at the 1st of the configured month in the start's year. Each weekday
			// occurs once in every week-of-month slot, so the first match lies inside that month.
			sTime = EnumerateDayOfWeeks(SetDayMonth(sTime, 1, monthOfYear), dayOfWeeks).First(date => IsWeekOfMonth(date, weekOfMonth));
			// Only the query time bounds this loop, because reaching here already means the query
			// is not before the start.
			while (sTime < afterTime.Value.UtcDateTime && sTime.Year < YearToGiveupSchedulingAt)
            {
				sTime = sTime.AddYears(this.Trigger.RepeatInterval);
				sTime = EnumerateDayOfWeeks(SetDayMonth(sTime, 1, monthOfYear), dayOfWeeks).Where(date => IsWeekOfMonth(date, weekOfMonth)).First();
			}
			return sTime;
		}

		private static DateTimeOffset SetDay(DateTimeOffset date, int day)
		{
			// The day is clipped to the month length, then the date goes back to the 1st and
			// forward again: day 31 in February 2024 gives the 29th. Time of day and offset are
			// kept.
			var daysInMonth = Math.Min(DateTime.DaysInMonth(date.Year, date.Month), day);
			return date.AddDays((-(date.Day - 1))).AddDays(daysInMonth - 1);
		}

		private static DateTimeOffset SetDayMonth(DateTimeOffset date, int day, int month)
		{
			// DateTime.DaysInMonth throws unless month is 1–12, so MonthOfYear must be set before
			// this runs.
			var daysInMonth = Math.Min(DateTime.DaysInMonth(date.Year, month), day);
			// The date goes back to the 1st, back to January, forward to the target month, then to
			// the clipped day: 2023-08-15 with day 31 and month 2 gives 2023-02-28.
			var clippedDate = date.AddDays((-(date.Day - 1)));
			clippedDate = clippedDate.AddMonths((-(date.Month - 1)));
			clippedDate = clippedDate.AddMonths(month - 1);
			return clippedDate.AddDays(daysInMonth - 1);
		}

		private static bool IsWeekOfMonth(DateTimeOffset date, WeekOfMonthEnum weekOfMonth)
		{
			if (weekOfMonth == WeekOfMonthEnum.Last)
			{
				// Last means no later date in this month has the same weekday, so days 22–28 can
				// match both Fourth and Last.
				return date.AddDays(7).Month != date.Month;
			}

			// This is the zero-based seven-day block of the month: day 10 gives (10 - 1) / 7 = 1,
			// the second week.
			var weekOfMonthValue = (date.Day - 1) / 7;

			switch (weekOfMonthValue)
			{
				case 0:
					return weekOfMonth==WeekOfMonthEnum.First;
				case 1:
					return weekOfMonth == WeekOfMonthEnum.Second;
				case 2:
					return weekOfMonth == WeekOfMonthEnum.Third;
				case 3:
					return weekOfMonth == WeekOfMonthEnum.Fourth;
				case 4:
					return weekOfMonth == WeekOfMonthEnum.Last;
			}
			throw new Exception("Should not be here");
		}

		private DateTimeOffset ComputeMonthInterval_DayOfWeek(DateTimeOffset? afterTime, DateTimeOffset sTime)
		{
			if (!this.Trigger.Extended.WeekOfMonth.HasValue) throw new Exception("Repeating days-of-week of every month must specify week of month");
			var wom = this.Trigger.Extended.WeekOfMonth.Value;
			// The query below reads sTime inside its lambdas. Since sTime is reassigned only after
			// First returns, month indexes are measured from the start's month.
			var dayOfWeeks = this.Trigger.Extended.DayOfWeeks;

			// Every matching date is indexed by its month count from the start month, and only
			// matches in every RepeatInterval-th month are kept. With an interval of 2, matches in
			// the 1st, 3rd, 5th… months remain. First throws if nothing qualifies.
			sTime =
				EnumerateDayOfWeeks(SetDay(sTime, 1), dayOfWeeks)
				.Where(date => IsWeekOfMonth(date, wom))
				.Select(date => new { date, index = (date.Year - sTime.Year) * 12 + date.Month - sTime.Month })
				.Where(pair => pair.index % this.Trigger.RepeatInterval == 0)
				.Select(pair => pair.date)
				.Where(date => date.UtcDateTime >= afterTime.Value.UtcDateTime).First();

			return sTime;
		}

		private DateTimeOffset ComputeWeekInterval(DateTimeOffset? afterTime, DateTimeOffset sTime)
		{
			sTime=EnumerateDayOfWeeks(sTime, this.Trigger.Extended.DayOfWeeks)
				.Where(date =>
				{
					// Week numbers count seven-day blocks from January 1st of the start year, not calendar weeks.
					var diff = (date.Date - new DateTime(sTime.Year, 1, 1)).Days / 7;
					var diff2 = (sTime.Date - new DateTime(sTime.Year, 1, 1)).Days / 7;
					// With a start on January 10 (block 1) and an interval of 2, January 24 (block
					// 3) is kept and January 17 (block 2) is skipped. Blocks keep counting past
					// December.
					return (diff - diff2) % this.Trigger.RepeatInterval == 0;
				}).Where(date => date >= afterTime).FirstOrDefault(value => true);
			return sTime;
		}

		private static IEnumerable<DateTimeOffset> EnumerateDayOfWeeks(DateTimeOffset? start, List<DayOfWeek> dayOfWeeks)
		{
			// This is an endless lazy sequence that moves one day at a time and keeps the time of
			// day. It ends only for a null start, so callers must stop it with First.
			var next = start;
			while (next.HasValue)
			{
				if (dayOfWeeks.Contains(next.Value.DayOfWeek))
                {
					yield return next.Value;
                }
				next=next.Value.AddDays(1);
            }
        }
	}
}
