using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.SubEditors;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// Edit-schedule Summary tab: title, profile and the next run times.
    /// </summary>
    [ViewModelDataType(typeof(ScheduleEditorSummary))]
    public partial class ScheduleEditorSummaryView : UserControl
    {
        public ScheduleEditorSummaryView()
        {
            InitializeComponent();
        }
    }
}
