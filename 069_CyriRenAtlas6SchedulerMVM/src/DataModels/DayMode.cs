/*
 * Chooses whether monthly or yearly repeats use a date or weekday.
 */
using System;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    public enum DayMode
    {
        DayOfMonth,
        DayOfWeek
    }
}
