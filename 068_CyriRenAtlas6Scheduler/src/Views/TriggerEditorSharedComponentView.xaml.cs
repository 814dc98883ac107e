using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// The settings every repeat mode shares: the start, and when a repeating trigger ends.
    /// </summary>
    [ViewModelDataType(typeof(TriggerEditorSharedComponent))]
    public partial class TriggerEditorSharedComponentView : UserControl
    {
        public TriggerEditorSharedComponentView()
        {
            InitializeComponent();
        }
    }
}
