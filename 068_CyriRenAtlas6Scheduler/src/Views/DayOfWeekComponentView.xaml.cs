using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// The days of the week a run falls on; the single-selection component keeps one day checked.
    /// </summary>
    [ViewModelDataType(typeof(DayOfWeekMultiSelectionComponent))]
    [ViewModelDataType(typeof(DayOfWeekSingleSelectionComponent))]
    public partial class DayOfWeekComponentView : UserControl
    {
        public DayOfWeekComponentView()
        {
            InitializeComponent();
        }
    }
}
