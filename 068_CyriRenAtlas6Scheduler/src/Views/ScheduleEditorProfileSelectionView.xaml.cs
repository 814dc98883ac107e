using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// A job's profile and its optional custom output location.
    /// </summary>
    [ViewModelDataType(typeof(ScheduleEditorProfileSelectionViewModel))]
    public partial class ScheduleEditorProfileSelectionView : UserControl
    {
        public ScheduleEditorProfileSelectionView()
        {
            InitializeComponent();
        }
    }
}
