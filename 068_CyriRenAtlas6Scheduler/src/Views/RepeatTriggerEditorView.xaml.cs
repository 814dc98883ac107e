using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Entities;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// One repeat mode's editor: each of its components in order, each shown by its own view.
    /// </summary>
    [ViewModelDataType(typeof(OneTimeTriggerEditor))]
    [ViewModelDataType(typeof(RepeatByTimeTriggerEditor))]
    [ViewModelDataType(typeof(RepeatByDayTriggerEditor))]
    [ViewModelDataType(typeof(RepeatByDayOfWeekTriggerEditor))]
    [ViewModelDataType(typeof(RepeatByDayOfMonthTriggerEditor))]
    [ViewModelDataType(typeof(RepeatByWeekOfMonthTriggerEditor))]
    [ViewModelDataType(typeof(RepeatByDayOfYearTriggerEditor))]
    [ViewModelDataType(typeof(RepeatByWeekOfYearTriggerEditor))]
    public partial class RepeatTriggerEditorView : UserControl
    {
        public RepeatTriggerEditorView()
        {
            InitializeComponent();
        }
    }
}
