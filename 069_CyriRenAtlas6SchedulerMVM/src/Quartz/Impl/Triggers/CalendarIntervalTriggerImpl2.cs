using System;
using Quartz.Util;

namespace Quartz.Impl.Triggers
{
    /// <summary>
    /// A calendar interval trigger whose week, month and year intervals land on the weekdays or
    /// day numbers held in <see cref="Extended"/>; smaller units fire as the base trigger does.
    /// </summary>
    [Serializable]
    public class CalendarIntervalTriggerImpl2 : CalendarIntervalTriggerImpl
    {
        public TriggerCustomProperties Extended { get; set; }

        private TriggerCustomCalculation Calculation => new TriggerCustomCalculation(this);

        public override DateTimeOffset? ComputeFirstFireTimeUtc(ICalendar calendar)
        {
            if (!Calculation.CanStartDateAndFirstFireBeDifferent())
            {
                return base.ComputeFirstFireTimeUtc(calendar);
            }

            var first = Calculation.ComputeFirstFireTimeUtc(calendar);
            SetNextFireTimeUtc(first);
            return first;
        }

        public override DateTimeOffset? GetFireTimeAfter(DateTimeOffset? afterTime)
        {
            var value = Calculation.IsCustomGetNextFireTimeAfter()
                ? Calculation.GetNextFireTimeAfter(afterTime, false)
                : base.GetFireTimeAfter(afterTime);
            return Extended.AdjustFireTimeCallback != null ? Extended.AdjustFireTimeCallback(this, value) : value;
        }

        /// <summary>
        /// Puts a time moved by a daylight-saving change back on the hour of day the schedule keeps.
        /// </summary>
        public void MakeHourAdjustmentIfNeededExt(ref DateTimeOffset sTime, int initialHourOfDay)
        {
            if (PreserveHourOfDayAcrossDaylightSavings && sTime.Hour != initialHourOfDay)
            {
                sTime = new DateTimeOffset(sTime.Year, sTime.Month, sTime.Day, initialHourOfDay, sTime.Minute, sTime.Second, sTime.Millisecond, sTime.Offset);
            }
        }

        /// <summary>
        /// True when the hour of day does not exist on that day and the day is to be skipped;
        /// otherwise the time is moved to the hour kept (or the next valid minute) and false is returned.
        /// </summary>
        public bool DaylightSavingHourShiftOccurredAndAdvanceNeededExt(ref DateTimeOffset newTime, int initialHourOfDay)
        {
            var toCheck = TimeZoneUtil.ConvertTime(newTime, TimeZone);
            if (PreserveHourOfDayAcrossDaylightSavings && toCheck.Hour != initialHourOfDay)
            {
                newTime = new DateTimeOffset(newTime.Year, newTime.Month, newTime.Day, initialHourOfDay, newTime.Minute, newTime.Second, newTime.Millisecond, TimeSpan.Zero);
                newTime = new DateTimeOffset(newTime.DateTime, TimeZoneUtil.GetUtcOffset(newTime.DateTime, TimeZone));
                if (TimeZone.IsInvalidTime(newTime.DateTime) && SkipDayIfHourDoesNotExist)
                {
                    return true;
                }

                while (TimeZone.IsInvalidTime(newTime.DateTime))
                {
                    newTime = newTime.AddMinutes(1);
                }
                newTime = new DateTimeOffset(newTime.DateTime, TimeZoneUtil.GetUtcOffset(newTime.DateTime, TimeZone));
            }

            return false;
        }
    }
}
