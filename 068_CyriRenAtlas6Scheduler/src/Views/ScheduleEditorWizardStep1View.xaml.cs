using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.SubEditors;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// New-schedule wizard, step 1: the title and the profile.
    /// </summary>
    [ViewModelDataType(typeof(ScheduleEditorWizardStep1))]
    public partial class ScheduleEditorWizardStep1View : UserControl
    {
        public ScheduleEditorWizardStep1View()
        {
            InitializeComponent();
        }
    }
}
