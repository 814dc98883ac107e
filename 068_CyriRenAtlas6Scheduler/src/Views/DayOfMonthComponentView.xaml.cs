using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// The day of the month a run falls on.
    /// </summary>
    [ViewModelDataType(typeof(DayOfMonthComponent))]
    public partial class DayOfMonthComponentView : UserControl
    {
        public DayOfMonthComponentView()
        {
            InitializeComponent();
        }
    }
}
