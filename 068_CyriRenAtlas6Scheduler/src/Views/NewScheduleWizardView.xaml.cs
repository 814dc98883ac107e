using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.Editors;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// The new-schedule dialog: its two wizard steps (054's wizard view shows them) and cancel.
    /// </summary>
    [ViewModelDataType(typeof(NewScheduleWizardViewModel))]
    public partial class NewScheduleWizardView : UserControl
    {
        public NewScheduleWizardView()
        {
            InitializeComponent();
        }
    }
}
