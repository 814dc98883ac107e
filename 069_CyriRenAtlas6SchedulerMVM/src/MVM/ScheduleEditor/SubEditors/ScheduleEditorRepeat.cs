/*
 * View model for the Schedule tab, adding nothing beyond the shared editor reference.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.SubEditors
{
    public class ScheduleEditorRepeat: ScheduleEditorCommonViewModel
    {
        public ScheduleEditorRepeat(ScheduleEditorViewModel editor) : base(editor)
        {
        }
    }
}
