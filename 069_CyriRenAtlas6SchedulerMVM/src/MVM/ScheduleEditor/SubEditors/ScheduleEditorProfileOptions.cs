/*
 * View model for the Options tab, adding nothing beyond the shared editor reference.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.SubEditors
{
    public class ScheduleEditorProfileOptions: ScheduleEditorCommonViewModel
    {
        public ScheduleEditorProfileOptions(ScheduleEditorViewModel editor) : base(editor)
        {
        }
    }
}
