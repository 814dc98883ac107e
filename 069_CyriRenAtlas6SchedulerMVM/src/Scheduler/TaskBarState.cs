/*
 * Taskbar indicator states passed to ITaskBarStatus.SetState.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
    public enum TaskBarState
    {
        None,
        Normal,
        Error,
        Indeterminate,
        Paused
    }
}
