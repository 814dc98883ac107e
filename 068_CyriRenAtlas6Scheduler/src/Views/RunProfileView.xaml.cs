using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// A run profile's title and the steps a run takes on each workbook.
    /// </summary>
    [ViewModelDataType(typeof(RunProfileViewModel))]
    public partial class RunProfileView : UserControl
    {
        public RunProfileView()
        {
            InitializeComponent();
        }
    }
}
