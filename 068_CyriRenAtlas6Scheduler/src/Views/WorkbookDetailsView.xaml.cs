using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.WorkbookDetails;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// A workbook's details dialog: its last run, its run logs, and stepping to the host's next or previous workbook.
    /// </summary>
    [ViewModelDataType(typeof(WorkbookDetailsViewModel))]
    public partial class WorkbookDetailsView : UserControl
    {
        public WorkbookDetailsView()
        {
            InitializeComponent();
        }
    }
}
