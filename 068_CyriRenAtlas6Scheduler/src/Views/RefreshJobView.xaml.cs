using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// A scheduled job: its status, profile, commands and workbooks.
    /// </summary>
    [ViewModelDataType(typeof(RefreshJobViewModel))]
    public partial class RefreshJobView : UserControl
    {
        public RefreshJobView()
        {
            InitializeComponent();
        }
    }
}
