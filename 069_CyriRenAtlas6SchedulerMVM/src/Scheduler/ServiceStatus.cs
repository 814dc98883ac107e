/*
 * State of the scheduling service: initializing, error, or ready.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
    public enum ServiceStatus
    {
        Initializing,
        Error,
        Ready
    }
}
