/*
 * Sets taskbar progress and state; each setter returns ITaskBarStatus so calls can be chained.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
    public interface ITaskBarStatus
    {
        ITaskBarStatus SetProgress(double value);
        ITaskBarStatus SetState(TaskBarState state);
    }
}
