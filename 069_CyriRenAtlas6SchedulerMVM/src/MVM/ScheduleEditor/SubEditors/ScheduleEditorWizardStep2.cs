/*
 * Second wizard step. Next checks only the trigger settings, shows any error in its own ErrorInfo,
 * and runs the supplied action when valid.
 */
using System;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.SubEditors
{
    public class ScheduleEditorWizardStep2: ScheduleEditorCommonViewModel
    {
        public ErrorInfoViewModel ErrorInfo { get; } = new ErrorInfoViewModel();
        public ScheduleEditorWizardStep2(ScheduleEditorViewModel editor, Action nextAction) : base(editor)
        {
            NextAction = nextAction;
        }

        private Action NextAction { get; set; }

        private bool CanGoNext()
        {
            // A null or whitespace error counts as valid, because SetErrors drops blank messages
            // and leaves Message empty.
            string error = Editor.TriggerEditor.GetError();
            ErrorInfo.SetErrors(new[] { error });
            return !ErrorInfo.HasError;
        }

        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (CanGoNext())
                    {
                        NextAction.Invoke();
                    }
                });
            }
        }

    }
}
