using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// One workbook in a job's or the on-demand list.
    /// </summary>
    [ViewModelDataType(typeof(WorkbookViewModel))]
    public partial class WorkbookView : UserControl
    {
        public WorkbookView()
        {
            InitializeComponent();
        }
    }
}
