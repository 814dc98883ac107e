/*
 * Builds calendar interval triggers whose week, month and year repeats carry extra day rules. Each
 * fluent call stores one setting in the builder's fields, and Build copies all of them into a new
 * trigger. Every interval method funnels through the private WithInterval, which checks the count
 * and sets the unit. The week, month and year methods first fold their day rules into the extended
 * properties, so those rules and the unit are set together.
 */
using System;
using System.Collections.Generic;
using Quartz.Impl.Triggers;
using Quartz.Spi;

namespace Quartz
{
    /// <summary>
    /// Builds <see cref="CalendarIntervalTriggerImpl2"/> triggers. Each With method changes this
    /// builder and returns it.
    /// </summary>
    public class CalendarIntervalScheduleBuilder2 : ScheduleBuilder<ICalendarIntervalTrigger>
    {
        /// <summary>
        /// Defaults give a trigger that fires once a day when no interval method is called.
        /// </summary>
        private int _interval = 1;
        private IntervalUnit _intervalUnit = IntervalUnit.Day;
        private int _misfireInstruction = MisfireInstruction.SmartPolicy;
        /// <summary>
        /// Stays null until InTimeZone is called; Build then falls back to the machine's local
        /// zone.
        /// </summary>
        private TimeZoneInfo _timeZone;
        private bool _preserveHourOfDayAcrossDaylightSavings;
        /// <summary>
        /// Only the week, month and year methods replace this. The second, minute, hour and day
        /// methods leave it as an earlier call set it.
        /// </summary>
        private TriggerCustomProperties _extended;

        public static CalendarIntervalScheduleBuilder2 Create()
        {
            return new CalendarIntervalScheduleBuilder2();
        }

        /// <summary>
        /// Each call makes a new trigger from the current fields, so one builder can build several
        /// triggers and later calls can change it between builds.
        /// </summary>
        public override IMutableTrigger Build()
        {
            return new CalendarIntervalTriggerImpl2
            {
                RepeatInterval = _interval,
                RepeatIntervalUnit = _intervalUnit,
                MisfireInstruction = _misfireInstruction,
                TimeZone = _timeZone ?? TimeZoneInfo.Local,
                PreserveHourOfDayAcrossDaylightSavings = _preserveHourOfDayAcrossDaylightSavings,
                Extended = _extended
            };
        }

        public CalendarIntervalScheduleBuilder2 InTimeZone(TimeZoneInfo timeZone)
        {
            _timeZone = timeZone;
            return this;
        }

        public CalendarIntervalScheduleBuilder2 PreserveHourOfDayAcrossDaylightSavings(bool preserve)
        {
            _preserveHourOfDayAcrossDaylightSavings = preserve;
            return this;
        }

        public CalendarIntervalScheduleBuilder2 WithMisfireHandlingInstructionDoNothing()
        {
            _misfireInstruction = MisfireInstruction.CalendarIntervalTrigger.DoNothing;
            return this;
        }

        /// <summary>
        /// Shared by every public interval method. Zero or a negative count throws and leaves the
        /// interval and unit unchanged. The week, month and year callers have already replaced the
        /// extended properties by then.
        /// </summary>
        private CalendarIntervalScheduleBuilder2 WithInterval(int interval, IntervalUnit unit)
        {
            if (interval <= 0)
            {
                throw new ArgumentException("Interval must be a positive value.");
            }
            _interval = interval;
            _intervalUnit = unit;
            return this;
        }

        public CalendarIntervalScheduleBuilder2 WithIntervalInSeconds(int interval) => WithInterval(interval, IntervalUnit.Second);

        public CalendarIntervalScheduleBuilder2 WithIntervalInMinutes(int interval) => WithInterval(interval, IntervalUnit.Minute);

        public CalendarIntervalScheduleBuilder2 WithIntervalInHours(int interval) => WithInterval(interval, IntervalUnit.Hour);

        public CalendarIntervalScheduleBuilder2 WithIntervalInDays(int interval) => WithInterval(interval, IntervalUnit.Day);

        /// <summary>
        /// For example, WithIntervalInWeeks(2, {Monday, Thursday}) yields RepeatInterval 2, unit
        /// Week, with the two weekdays held in the extended properties.
        /// </summary>
        public CalendarIntervalScheduleBuilder2 WithIntervalInWeeks(int interval, IEnumerable<DayOfWeek> daysOfWeek)
        {
            _extended = _extended.WithWeeklyInterval(daysOfWeek);
            return WithInterval(interval, IntervalUnit.Week);
        }

        /// <summary>
        /// Both month methods use the Month unit; the extended properties alone tell a day-number
        /// rule from a weekday-of-week rule.
        /// </summary>
        public CalendarIntervalScheduleBuilder2 WithIntervalInMonthsByDayOfMonth(int interval, int dayOfMonth)
        {
            _extended = _extended.WithMonthIntervalOnDay(dayOfMonth);
            return WithInterval(interval, IntervalUnit.Month);
        }

        public CalendarIntervalScheduleBuilder2 WithIntervalInMonthsByDayOfWeek(int interval, WeekOfMonthEnum weekOfMonth, DayOfWeek dayOfWeek)
        {
            _extended = _extended.WithMonthIntervalOnDayOfWeek(weekOfMonth, dayOfWeek);
            return WithInterval(interval, IntervalUnit.Month);
        }

        /// <summary>
        /// For example, WithIntervalInYearAtDate(1, 15, 3) gives a yearly interval with day 15 and
        /// month 3 held in the extended properties.
        /// </summary>
        public CalendarIntervalScheduleBuilder2 WithIntervalInYearAtDate(int interval, int dayOfMonth, int monthOfYear)
        {
            _extended = _extended.WithYearlyIntervalOnDay(dayOfMonth, monthOfYear);
            return WithInterval(interval, IntervalUnit.Year);
        }

        public CalendarIntervalScheduleBuilder2 WithIntervalInYearAtWeekOfMonth(int interval, WeekOfMonthEnum weekOfMonth, DayOfWeek dayOfWeek, int monthOfYear)
        {
            _extended = _extended.WithYearlyIntervalOnDayOfWeek(weekOfMonth, dayOfWeek, monthOfYear);
            return WithInterval(interval, IntervalUnit.Year);
        }
    }
}
