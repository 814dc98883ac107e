/*
 * Shows wizard step 2's ScheduleEditorWizardStep2; the ViewModelDataType attribute ties this view
 * to that view model type for the registered template selector.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.SubEditors;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// New-schedule wizard, step 2: the trigger.
    /// </summary>
    [ViewModelDataType(typeof(ScheduleEditorWizardStep2))]
    public partial class ScheduleEditorWizardStep2View : UserControl
    {
        public ScheduleEditorWizardStep2View()
        {
            InitializeComponent();
        }
    }
}
