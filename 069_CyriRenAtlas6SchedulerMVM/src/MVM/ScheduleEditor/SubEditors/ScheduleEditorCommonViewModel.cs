/*
 * Abstract base for sub-editor view models. Each is bound to the shared ScheduleEditorViewModel,
 * which the public setter can replace.
 */
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.SubEditors
{
    public abstract class ScheduleEditorCommonViewModel: ViewModelBase
    {
        protected ScheduleEditorCommonViewModel(ScheduleEditorViewModel editor)
        {
            Editor = editor;
        }

        public ScheduleEditorViewModel Editor { get; set; }
    }
}
