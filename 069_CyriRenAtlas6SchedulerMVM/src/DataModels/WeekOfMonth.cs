/*
 * Week of month for weekday repeats; mapped by name onto Quartz's WeekOfMonthEnum.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    public enum WeekOfMonth
    {
        First,
        Second,
        Third,
        Fourth,
        Last
    }
}
