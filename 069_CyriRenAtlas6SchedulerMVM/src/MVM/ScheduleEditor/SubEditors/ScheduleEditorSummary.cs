/*
 * View model for the Summary tab, adding nothing beyond the shared editor reference.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.SubEditors
{
    public class ScheduleEditorSummary: ScheduleEditorCommonViewModel
    {
        public ScheduleEditorSummary(ScheduleEditorViewModel editor) : base(editor)
        {
        }
    }
}
