using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor.SubEditors;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// Edit-schedule Options tab: the title and the profile.
    /// </summary>
    [ViewModelDataType(typeof(ScheduleEditorProfileOptions))]
    public partial class ScheduleEditorProfileOptionsView : UserControl
    {
        public ScheduleEditorProfileOptionsView()
        {
            InitializeComponent();
        }
    }
}
