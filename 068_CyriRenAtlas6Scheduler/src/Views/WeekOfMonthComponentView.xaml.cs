using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// The week of the month a run falls in.
    /// </summary>
    [ViewModelDataType(typeof(WeekOfMonthComponent))]
    public partial class WeekOfMonthComponentView : UserControl
    {
        public WeekOfMonthComponentView()
        {
            InitializeComponent();
        }
    }
}
