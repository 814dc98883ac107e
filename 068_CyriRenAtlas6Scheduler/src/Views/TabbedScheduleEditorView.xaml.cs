using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.Editors;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// The edit-schedule dialog: Options, Schedule and Summary tabs, the active tab's help, and OK or cancel.
    /// </summary>
    [ViewModelDataType(typeof(TabbedScheduleEditorViewModel))]
    public partial class TabbedScheduleEditorView : UserControl
    {
        public TabbedScheduleEditorView()
        {
            InitializeComponent();
        }
    }
}
