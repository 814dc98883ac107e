/*
 * Turns the application's trigger settings into a Quartz ITrigger. BuildTrigger sets the identity
 * and start time and takes its schedule from GetScheduleBuilder. It then sets the end time by
 * repeat mode: a firing count becomes an end time by simulating firings, an end date is applied
 * directly, and other modes leave the trigger open-ended. GetScheduleBuilder maps the interval
 * unit and day mode onto a calendar-interval builder in the trigger's time zone, falling back to
 * the local zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quartz;
using Quartz.Impl.Calendar;
using Quartz.Spi;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    /// <summary>
    /// Holds no state; both methods are static and read only the Trigger passed in.
    /// </summary>
    public class AtlasTriggerBuilder
    {
        /// <summary>
        /// Builds a Quartz trigger from the given trigger settings.
        /// Returns null when the end date lies before the start date.
        /// </summary>
        public static ITrigger BuildTrigger(Trigger trigger, string id, DateTimeOffset currentTime)
        {
            
            // Uses the machine's local zone when none is set; GetScheduleBuilder applies the same
            // fallback, so firing simulation and schedule agree on the zone.
            var customTimeZone = trigger.CustomTimeZone ?? TimeZoneInfo.Local;
            var scheduleBuilder = GetScheduleBuilder(trigger);

            var triggerBuilder = TriggerBuilder.Create().WithIdentity(id).WithSchedule(scheduleBuilder);
            var start = trigger.StartDateUtc;
            triggerBuilder = triggerBuilder.StartAt(start);

            // Built before the end time is known, because the count case needs an operable trigger
            // to simulate firings from.
            var finalTrigger = triggerBuilder.Build();

            if (trigger.IsRepeat)
            {
                switch (trigger.RepeatUntil)
                {
                    case RepeatUntil.Count:

                        // RepeatCount counts repeats after the first firing, so total firings are
                        // RepeatCount + 1; RepeatCount 3 allows 4 firings and ends at the fourth
                        // fire time. A plain BaseCalendar excludes no times, so every simulated
                        // firing counts.
                        var endTimeWhenRepeatByCount = TriggerUtils.ComputeEndTimeToAllowParticularNumberOfFirings((IOperableTrigger)finalTrigger, new BaseCalendar(customTimeZone), trigger.RepeatCount + 1);
                        // Reuses the same builder, so the rebuilt trigger keeps identity, schedule
                        // and start and only gains the end time.
                        finalTrigger = triggerBuilder.EndAt(endTimeWhenRepeatByCount).Build();
                        break;

                    case RepeatUntil.EndDate:
                        var end = trigger.EndDateUtc;

                        // An end equal to the start passes this check and yields a trigger bounded
                        // to that single instant.
                        if (end < start)
                        {
                            // trigger cannot work;
                            return null;
                        }
                        if (end >= start )
                        {
                            finalTrigger = triggerBuilder.EndAt(end).Build();
                        }
                        else
                        {
                            finalTrigger = triggerBuilder.Build();
                        }
                        
                        break;

                    default:
                        // Reached for RepeatUntil.Forever: no end time is set, so the schedule
                        // repeats without limit.
                        finalTrigger = triggerBuilder.Build();
                        break;
                }
            }
            else
            {
                // Not repeating: only identity and start time are set, with no end time.
                finalTrigger = triggerBuilder.Build();
            }
            return finalTrigger;
        }
        private static IScheduleBuilder GetScheduleBuilder(Trigger trigger)
        {
            var customTimeZone = trigger.CustomTimeZone ?? TimeZoneInfo.Local;

            if (!trigger.IsRepeat)
            {
                return null;
            }
            
            // Maps the data model's WeekOfMonth onto Quartz's WeekOfMonthEnum by name rather than
            // by numeric value. An undefined value makes the indexer throw.
            var weekOfMonthDictionary = new Dictionary<WeekOfMonth, WeekOfMonthEnum>
            {
                [WeekOfMonth.First] = WeekOfMonthEnum.First,
                [WeekOfMonth.Second] = WeekOfMonthEnum.Second,
                [WeekOfMonth.Third] = WeekOfMonthEnum.Third,
                [WeekOfMonth.Fourth] = WeekOfMonthEnum.Fourth,
                [WeekOfMonth.Last] = WeekOfMonthEnum.Last,
            };

            // These settings are shared by every unit: the trigger's zone, keeping the hour of day
            // across daylight saving, and the do-nothing misfire instruction. The unit-specific
            // interval is added below.
            CalendarIntervalScheduleBuilder2 repeatScheduleBuilder = CalendarIntervalScheduleBuilder2.Create()
                .InTimeZone(customTimeZone)
                .PreserveHourOfDayAcrossDaylightSavings(true)
                .WithMisfireHandlingInstructionDoNothing();

            var interval = trigger.Interval;
            var daysOfWeek = trigger.DaysOfWeek;
            var weekOfMonth = trigger.WeekOfMonth;
            var dayOfMonth = trigger.DayOfMonth;

            switch (trigger.Unit)
            {
                case IntervalUnit.Second:
                    repeatScheduleBuilder.WithIntervalInSeconds(interval);
                    break;
                case IntervalUnit.Minute:
                    repeatScheduleBuilder.WithIntervalInMinutes(interval);
                    break;
                case IntervalUnit.Hour:
                    repeatScheduleBuilder.WithIntervalInHours(interval);
                    break;
                case IntervalUnit.Day:
                    repeatScheduleBuilder.WithIntervalInDays(interval);
                    break;
                case IntervalUnit.Week:
                    repeatScheduleBuilder.WithIntervalInWeeks(interval , daysOfWeek );
                    break;
                case IntervalUnit.Month:
                    switch (trigger.DayMode)
                    {
                        case DayMode.DayOfMonth:
                            repeatScheduleBuilder.WithIntervalInMonthsByDayOfMonth(interval, dayOfMonth);
                            break;
                        case DayMode.DayOfWeek:
                            // Only the first entry of DaysOfWeek is used, so it must hold at least
                            // one day when DayMode is DayOfWeek.
                            repeatScheduleBuilder.WithIntervalInMonthsByDayOfWeek(interval, weekOfMonthDictionary[weekOfMonth], daysOfWeek[0]);
                            break;
                        default:
                            // Only DayOfMonth and DayOfWeek are handled; any other value, such as
                            // an undefined enum cast, throws.
                            throw new ArgumentOutOfRangeException($"Unsupported day mode for {trigger.Unit} : ({trigger.DayMode})");
                    }

                    break;

                case IntervalUnit.Year:
                    var monthOfYear = trigger.MonthOfYear;
                    switch (trigger.DayMode)
                    {
                        case DayMode.DayOfMonth:
                            repeatScheduleBuilder.WithIntervalInYearAtDate(interval, dayOfMonth, monthOfYear);
                            break;
                        case DayMode.DayOfWeek:

                            repeatScheduleBuilder.WithIntervalInYearAtWeekOfMonth(interval, weekOfMonthDictionary[weekOfMonth], daysOfWeek[0], monthOfYear);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException($"Unsupported day mode for {trigger.Unit} : ({trigger.DayMode})");
                    }
                    break;

                default:
                    throw new ArgumentOutOfRangeException("Unsupported interval unit: " + trigger.Unit);
            }

            return repeatScheduleBuilder;
        }
    }
}
