/*
 * First wizard step. Its Next command checks the title and profile through the shared editor and
 * shows any errors in its own ErrorInfo. It calls the supplied action only when both checks pass.
 */
using System;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.SubEditors
{
    public class ScheduleEditorWizardStep1: ScheduleEditorCommonViewModel
    {
        public ErrorInfoViewModel ErrorInfo { get; } = new ErrorInfoViewModel();

        public ScheduleEditorWizardStep1(ScheduleEditorViewModel editor, Action nextAction) : base(editor)
        {
            NextAction = nextAction;
        }

        private Action NextAction { get; set; }

        private bool CanGoNext()
        {
            string titleError = Editor.GetTitleError();
            string profileError = Editor.ProfileEditor.GetError();

            ErrorInfo.SetErrors(new[] { titleError, profileError });
            return !ErrorInfo.HasError;
        }

        /// <summary>
        /// Each read returns a new command with no can-execute predicate, so validation runs only
        /// when the command is invoked.
        /// </summary>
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
