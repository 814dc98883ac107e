/*
 * Shows the Schedule tab's ScheduleEditorRepeat; the ViewModelDataType attribute lets the
 * scheduler's registered template selector pick this view by that view model's type.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.SubEditors;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// Edit-schedule Schedule tab: the trigger.
    /// </summary>
    [ViewModelDataType(typeof(ScheduleEditorRepeat))]
    public partial class ScheduleEditorRepeatView : UserControl
    {
        public ScheduleEditorRepeatView()
        {
            InitializeComponent();
        }
    }
}
