/*
 * Drives a two-step wizard over the shared editor. Step one checks the title and profile, then
 * advances the wizard. Step two checks the trigger, then applies the editor's changes. The steps
 * are added in order and the first is made active.
 */
using System.Linq;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.SubEditors;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.Editors
{
    /// <summary>
    /// Wizard mode for step by step operation
    /// </summary>
    public class NewScheduleWizardViewModel : ScheduleEditorBaseViewModel
    {
        public NewScheduleWizardViewModel(ScheduleEditorViewModel editor) : base(editor)
        {
            Wizard = new Wizard();
            // Wizard.NextItem is the action run once step one passes validation, so Wizard must
            // exist before Step1 is built.
            Step1 = new ScheduleEditorWizardStep1(Editor, Wizard.NextItem);
            Step2 = new ScheduleEditorWizardStep2(Editor, () => { Editor.ApplyChanges(); });
            // InitializeSteps reads the Next commands of Step1 and Step2, so it must run after
            // both are built.
            InitializeSteps();
        }

        public ScheduleEditorWizardStep1 Step1 { get; }
        public ScheduleEditorWizardStep2 Step2 { get; }

        private void InitializeSteps()
        {
            Wizard.Items.Add(new WizardItem(Wizard)
            {
                Title = "Create a New Schedule",
                Content = Step1,
                NextLabel = "Next",
                NextCommand = Step1.NextCommand,
                NextCommandType = WizardNextCommandType.Next
            });

            // Only this item has a BackCommand, and its Finish type marks it as the step that
            // creates the schedule.
            Wizard.Items.Add(new WizardItem(Wizard)
            {
                Title = "Schedule Frequency",
                Content = Step2,
                BackCommand = Wizard.PreviousItemCommand,
                NextCommand = Step2.NextCommand,
                NextLabel = "Create schedule",
                NextCommandType = WizardNextCommandType.Finish
            });

            var firstItem = Wizard.Items.FirstOrDefault();
            Wizard.SetActive(firstItem, false);
        }

        public Wizard Wizard { get; }
    }
}
