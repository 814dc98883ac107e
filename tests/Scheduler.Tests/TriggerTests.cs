using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using Quartz;
using Xunit;

namespace Scheduler.Tests
{
    /// <summary>
    /// Fire times of the scheduler's own calendar rules (week days, week of month), which Quartz's
    /// calendar interval trigger doesn't have.
    /// </summary>
    public class TriggerTests
    {
        /// <summary>
        /// 2026-01-05 is a Monday. The local offset for that date makes ToLocalTime().Date match
        /// the calendar days asserted.
        /// </summary>
        private static readonly DateTimeOffset Start = new DateTimeOffset(2026, 1, 5, 6, 30, 0, TimeZoneInfo.Local.GetUtcOffset(new DateTime(2026, 1, 5)));

        [Fact]
        public void AWeeklyTriggerFiresOnItsDays()
        {
            var trigger = new Trigger(IntervalUnit.Week, 2) { DaysOfWeek = new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Wednesday } }
                .SetStartDate(Start).RepeatForever();

            // Starting one second before Start includes Start itself as the first fire.
            var fires = trigger.GetFireTimes(Start.AddSeconds(-1)).Take(4).Select(t => t.ToLocalTime().Date).ToList();

            // Every second week on Monday and Wednesday: 5 and 7 January, then the week of the
            // 12th is skipped, then 19 and 21.
            Assert.Equal(new[] { new DateTime(2026, 1, 5), new DateTime(2026, 1, 7), new DateTime(2026, 1, 19), new DateTime(2026, 1, 21) }, fires);
        }

        [Fact]
        public void AMonthlyTriggerFiresOnTheLastFridayOfTheMonth()
        {
            var trigger = new Trigger(IntervalUnit.Month, 1) { DayMode = DayMode.DayOfWeek, WeekOfMonth = WeekOfMonth.Last, DaysOfWeek = new List<DayOfWeek> { DayOfWeek.Friday } }
                .SetStartDate(Start).RepeatForever();

            var fires = trigger.GetFireTimes(Start.AddSeconds(-1)).Take(3).Select(t => t.ToLocalTime().Date).ToList();

            // Last Friday of each month. January 31 is a Saturday, so January's is the 30th; then
            // 27 February and 27 March.
            Assert.Equal(new[] { new DateTime(2026, 1, 30), new DateTime(2026, 2, 27), new DateTime(2026, 3, 27) }, fires);
        }

        [Fact]
        public void AWeeklyTriggerStopsAtItsEndDate()
        {
            var trigger = new Trigger(IntervalUnit.Week, 1) { DaysOfWeek = new List<DayOfWeek> { DayOfWeek.Monday } }
                .SetStartDate(Start).SetRepeatUntil(Start.AddDays(10));

            // No Take here: the end date must end the sequence by itself.
            var fires = trigger.GetFireTimes(Start.AddSeconds(-1)).Select(t => t.ToLocalTime().Date).ToList();

            // The end is Start + 10 days = 15 January, so Mondays 5 and 12 fire and the 19th does
            // not.
            Assert.Equal(new[] { new DateTime(2026, 1, 5), new DateTime(2026, 1, 12) }, fires);
        }

        [Fact]
        public void AFortnightlyTriggerKeepsItsRhythmIntoTheNewYear()
        {
            // 2026-12-24 is a Thursday. The fortnight must keep counting 14 days across the year
            // end rather than restart in the new year.
            var start = new DateTimeOffset(2026, 12, 24, 6, 30, 0, TimeZoneInfo.Local.GetUtcOffset(new DateTime(2026, 12, 24)));
            var trigger = new Trigger(IntervalUnit.Week, 2) { DaysOfWeek = new List<DayOfWeek> { DayOfWeek.Thursday } }
                .SetStartDate(start).RepeatForever();

            var fires = trigger.GetFireTimes(start.AddSeconds(-1)).Take(3).Select(t => t.ToLocalTime().Date).ToList();

            // 24 December + 14 = 7 January, + 14 = 21 January.
            Assert.Equal(new[] { new DateTime(2026, 12, 24), new DateTime(2027, 1, 7), new DateTime(2027, 1, 21) }, fires);
        }
    }
}
