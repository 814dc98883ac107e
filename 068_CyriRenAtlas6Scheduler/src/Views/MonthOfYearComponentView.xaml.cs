using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// The month of the year a run falls in.
    /// </summary>
    [ViewModelDataType(typeof(MonthOfYearComponent))]
    public partial class MonthOfYearComponentView : UserControl
    {
        public MonthOfYearComponentView()
        {
            InitializeComponent();
        }
    }
}
