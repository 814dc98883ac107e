using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// A schedule's trigger: the repeat mode and the active mode's editor.
    /// </summary>
    [ViewModelDataType(typeof(TriggerEditorViewModel))]
    public partial class TriggerEditorView : UserControl
    {
        public TriggerEditorView()
        {
            InitializeComponent();
        }
    }
}
