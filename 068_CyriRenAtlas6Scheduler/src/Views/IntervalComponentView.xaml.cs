using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// How many days, weeks, months or years between runs.
    /// </summary>
    [ViewModelDataType(typeof(IntervalComponent))]
    public partial class IntervalComponentView : UserControl
    {
        public IntervalComponentView()
        {
            InitializeComponent();
        }
    }
}
