/*
 * Channel names that DragAction matches on. The combined key joins both with a comma.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job
{
    public static class DragConstants
    {
        public const string DRAG_WORKBOOK_KEY = "Workbook";
        public const string DRAG_JOB_KEY = "Job";
        public static readonly string DRAG_WORKBOOK_JOB_KEY = $"{DRAG_WORKBOOK_KEY},{DRAG_JOB_KEY}";
    }
}
