using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.ProfileManager;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// The profile manager dialog: the profiles, the selected profile's working copy and save location, and the scheduler folders.
    /// </summary>
    [ViewModelDataType(typeof(RunProfileManagerViewModel))]
    public partial class RunProfileManagerView : UserControl
    {
        public RunProfileManagerView()
        {
            InitializeComponent();
        }
    }
}
