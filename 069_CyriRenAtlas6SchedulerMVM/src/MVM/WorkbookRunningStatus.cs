/*
 * Run state of a workbook: ready, running, completed, or error.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.MVM
{
    public enum WorkbookRunningStatus
    {
        Completed,
        Running,
        Error,
        Ready
    }
}
