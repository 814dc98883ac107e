/*
 * Factory methods for common Trigger setups, and each call returns a new instance.
 */
using System;
using Quartz;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    public partial class Trigger
    {
        public static Trigger CreateDefault()
        {
            // The default is a one-off daily trigger: DoNotRepeat clears IsRepeat, and
            // SetStartDate stores the current moment as UTC.
            return new Trigger(IntervalUnit.Day, 1).DoNotRepeat().SetStartDate(DateTimeOffset.Now);
        }

        public static Trigger EverySecond(int seconds)
        {
            return new Trigger(IntervalUnit.Second, seconds);
        }

        public static Trigger EveryMinute(int minutes)
        {
            return new Trigger(IntervalUnit.Minute, minutes);
        }

        public static Trigger EveryHour(int hours)
        {
            return new Trigger(IntervalUnit.Hour, hours);
        }
    }
}
