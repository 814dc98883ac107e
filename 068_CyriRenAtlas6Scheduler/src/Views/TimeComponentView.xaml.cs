using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// The interval in seconds, minutes or hours between runs.
    /// </summary>
    [ViewModelDataType(typeof(TimeComponent))]
    public partial class TimeComponentView : UserControl
    {
        public TimeComponentView()
        {
            InitializeComponent();
        }
    }
}
