/*
 * Base for the editor views, holding the shared ScheduleEditorViewModel that subclasses read and
 * change.
 */
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.Editors
{
    public class ScheduleEditorBaseViewModel: ViewModelBase
    {
        protected ScheduleEditorBaseViewModel(ScheduleEditorViewModel editor)
        {
            Editor = editor;
        }

        public ScheduleEditorViewModel Editor { get; }

    }
}
