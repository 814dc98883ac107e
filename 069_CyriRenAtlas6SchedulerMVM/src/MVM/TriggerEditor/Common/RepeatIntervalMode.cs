/*
 * Repeat patterns the trigger editor can offer, from one-time runs to yearly patterns.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common
{
    public enum RepeatIntervalMode
    {
        OneTime,
        ByTime,
        ByDay,
        ByDayOfWeek,
        ByDayOfMonth,
        ByWeekOfMonth,
        ByDayOfYear,
        ByWeekOfYear
    }
}
