/*
 * Holds the pattern settings for custom calendar-interval triggers: the weekdays, week of month,
 * day of month and month of year, plus an optional fire-time callback. Each With method sets one
 * pattern and returns this struct. When called on a copy, such as a property value, only the
 * returned value carries the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quartz.Impl.Triggers
{
    public struct TriggerCustomProperties
    {
        public TransformFireTimeDelegate AdjustFireTimeCallback { get; set; }
        public List<DayOfWeek> DayOfWeeks { get; set;  }
        public WeekOfMonthEnum? WeekOfMonth { get; set; }
        /// <summary>
        /// This defaults to false, so a fresh value counts as day-of-week until a day-of-month
        /// method is called.
        /// </summary>
        bool IsDayOfMonth { get; set; }
        public bool IsDayOfWeek => !this.IsDayOfMonth;
        public int DayOfMonth { get; set; }
        public int MonthOfYear { get; set; }

        public TriggerCustomProperties WithMonthIntervalOnDay(int dayOfMonth)
        {
            // The flag chooses between the day-of-month and day-of-week calculations for month and
            // year intervals.
            this.IsDayOfMonth = true;
            this.DayOfMonth = dayOfMonth;

            return this;
        }

        public TriggerCustomProperties SetAdjustFireTimeCallback(TransformFireTimeDelegate adjust)
        {
            this.AdjustFireTimeCallback = adjust;

            return this;
        }

        public TriggerCustomProperties WithMonthIntervalOnDayOfWeek(WeekOfMonthEnum weekOfMonth, DayOfWeek dayOfWeek)
        {
            this.IsDayOfMonth = false;
            this.WeekOfMonth = weekOfMonth;
            // Any earlier weekday list is replaced by a list holding only this day.
            this.DayOfWeeks = new[] { dayOfWeek }.ToList();

            return this;
        }

        public TriggerCustomProperties WithWeeklyInterval(IEnumerable<DayOfWeek> dayOfWeeks)
        {
            this.IsDayOfMonth = false;
            this.DayOfWeeks = dayOfWeeks.ToList();

            return this;
        }

        public TriggerCustomProperties WithYearlyIntervalOnDay(int dayOfMonth, int monthOfYear)
        {
            // Day and month are stored unchecked: the calculation clips the day to the month
            // length and needs a month of 1–12.
            IsDayOfMonth = true;
            DayOfMonth = dayOfMonth;
            MonthOfYear = monthOfYear;

            return this;
        }

        public TriggerCustomProperties WithYearlyIntervalOnDayOfWeek(WeekOfMonthEnum weekOfMonth, DayOfWeek dayOfWeek, int month)
        {
            this.IsDayOfMonth = false;
            this.WeekOfMonth = weekOfMonth;
            this.MonthOfYear = month;

            this.DayOfWeeks = new[] {dayOfWeek}.ToList();

            return this;
        }
    }
}
