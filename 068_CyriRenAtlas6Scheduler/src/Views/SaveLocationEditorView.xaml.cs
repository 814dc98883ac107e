using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.SaveLocationEditor;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// Where a run writes its output: replace the workbook, or a copy in a folder and file named by mode.
    /// </summary>
    [ViewModelDataType(typeof(SaveLocationEditorViewModel))]
    public partial class SaveLocationEditorView : UserControl
    {
        public SaveLocationEditorView()
        {
            InitializeComponent();
        }
    }
}
