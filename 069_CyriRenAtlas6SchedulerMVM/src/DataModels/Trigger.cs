using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Quartz;
using Quartz.Impl.Calendar;
using Quartz.Spi;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    /// <summary>
    /// Defines the schedule trigger
    /// </summary>
    [DataContract(Namespace = "")]
    public partial class Trigger
    {
        /// <summary>
        /// Used only when RepeatUntil is Count.
        /// </summary>
        [DataMember]
        public int RepeatCount { get; set; } = 1;

        /// <summary>
        /// Determines whether the trigger should repeat or not
        /// </summary>
        [DataMember]
        public bool IsRepeat { get; set; }

        [DataMember]
        public List<DayOfWeek> DaysOfWeek { get; set; } = new List<DayOfWeek>();

        [DataMember]
        public IntervalUnit Unit { get; set; } = IntervalUnit.Day;

        [DataMember]
        public int Interval { get; set; } = 1;

        [DataMember]
        public int DayOfMonth { get; set; } = 1;

        [DataMember]
        public int MonthOfYear { get; set; } = 1;

        /// <summary>
        /// Start date of the trigger (in local time)
        /// </summary>
        [DataMember]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// End date of the trigger (in local time)
        /// </summary>
        [DataMember]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// StartDate is documented as local time, but the constructor and SetStartDate store UTC
        /// values.
        /// </summary>
        public DateTime StartDateUtc => StartDate.ToUniversalTime();

        public DateTime EndDateUtc => EndDate.ToUniversalTime();

        /// <summary>
        /// Determines the day of month (i.e not applicable if next level union is minute, hours)
        /// </summary>
        [DataMember]
        public DayMode DayMode { get; set; }

        /// <summary>
        /// Determines day of week (used only for year and month)
        /// </summary>
        [DataMember]
        public WeekOfMonth WeekOfMonth { get; set; }

        /// <summary>
        /// This schedule will repeat until end date or repeat count depending on
        /// value
        /// </summary>
        [DataMember]
        public RepeatUntil RepeatUntil { get; set; }

        /// <summary>
        /// Both dates start at the current time, and RepeatUntil starts as Forever.
        /// </summary>
        public Trigger(IntervalUnit unit, int interval)
        {
            Interval = interval;
            Unit = unit;
            StartDate = DateTime.Now.ToUniversalTime();
            EndDate = DateTime.Now.ToUniversalTime();
            RepeatUntil = RepeatUntil.Forever;
        }

        public Trigger SetStartDate(DateTimeOffset date)
        {
            StartDate = date.UtcDateTime;
            return this;
        }

        public Trigger SetEndDate(DateTimeOffset date)
        {
            EndDate = date.UtcDateTime;
            return this;
        }

        /// <summary>
        /// Sets IsRepeat and the EndDate mode together, so the end date takes effect.
        /// </summary>
        public Trigger SetRepeatUntil(DateTimeOffset endDate)
        {
            IsRepeat = true;
            RepeatUntil = RepeatUntil.EndDate;
            SetEndDate(endDate);
            return this;
        }

        public Trigger SetRepeatCount(int count)
        {
            IsRepeat = true;
            RepeatUntil = RepeatUntil.Count;
            RepeatCount = count;
            return this;
        }

        public Trigger RepeatForever()
        {
            IsRepeat = true;
            RepeatUntil = RepeatUntil.Forever;
            return this;
        }

        public Trigger DoNotRepeat()
        {
            IsRepeat = false;
            return this;
        }

        public ITrigger BuildTrigger(string id, DateTimeOffset currentTime)
        {
            return AtlasTriggerBuilder.BuildTrigger(this, id, currentTime);
        }

        /// <summary>
        /// Gets next execution time of this schedule.
        /// </summary>
        public IEnumerable<DateTimeOffset> EnumerateNextFireTime()
        {
            var currentTime = DateTimeOffset.Now;
            return GetFireTimes(currentTime);
        }

        /// <summary>
        /// Yields fire times at or after afterTime, compared to within one second, in the custom
        /// zone or otherwise the local one. It stops after the first time past the end. It can be
        /// infinite when there is no end time.
        /// </summary>
        public IEnumerable<DateTimeOffset> GetFireTimes(DateTimeOffset afterTime)
        {
            IOperableTrigger trigger = BuildTrigger("Temp", afterTime) as IOperableTrigger;
            if (trigger != null)
            {
                TimeZoneInfo customTimeZone = CustomTimeZone ?? TimeZoneInfo.Local;
                DateTimeOffset? next = trigger.ComputeFirstFireTimeUtc(new BaseCalendar(customTimeZone));
                DateTimeOffset? endTime = trigger.EndTimeUtc;
                while (next.HasValue)
                {
                    if (CompareDateTimes(next.Value, afterTime) >= 0)
                        yield return next.Value;

                    // The first time past the end may already have been yielded before this check
                    // breaks the loop.
                    if (endTime.HasValue && CompareDateTimes(next.Value, endTime.Value) > 0)
                        break;

                    DateTimeOffset? nextFireTime = trigger.GetFireTimeAfter(next);
                    if (nextFireTime.HasValue)
                    {
                        // A step of less than one second would repeat the same time forever, so it
                        // is treated as an error.
                        double diffInSeconds = (nextFireTime.Value - next.Value).TotalSeconds;
                        if (diffInSeconds < 1) 
                            throw new Exception("Computed next fire time is identical to the current time. Possible infinite loop");
                    }
                    next = nextFireTime;
                }
            }
        }

        /// <summary>
        /// Differences under one second count as equal. For example, a difference of 0.4 seconds
        /// returns 0.
        /// </summary>
        private static double CompareDateTimes(DateTimeOffset t1, DateTimeOffset t2)
        {
            double v = (t1 - t2).TotalSeconds;
            return Math.Abs(v) >= 1 ? v : 0;
        }

        /// <summary>
        /// If provided executes the job based on the timezone specified. This is useful when running code outside the system the config was created
        /// </summary>
        public TimeZoneInfo CustomTimeZone { get; set; }
    }
}
