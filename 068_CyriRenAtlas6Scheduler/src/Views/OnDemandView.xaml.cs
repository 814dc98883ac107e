using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.OnDemand;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// The on-demand screen: workbooks queued from the add-in or the command line, running and completed.
    /// </summary>
    [ViewModelDataType(typeof(OnDemandProcessor))]
    public partial class OnDemandView : UserControl
    {
        public OnDemandView()
        {
            InitializeComponent();
        }
    }
}
