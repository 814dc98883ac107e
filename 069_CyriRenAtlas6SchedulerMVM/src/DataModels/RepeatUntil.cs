/*
 * How a repeating trigger ends: after a count, at a date, or never.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    public enum RepeatUntil 
    {
        Count,
        EndDate,
        Forever
    }
}
