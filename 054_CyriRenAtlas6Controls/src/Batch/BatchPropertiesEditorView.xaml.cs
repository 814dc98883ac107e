using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Batch
{
    /// <summary>
    /// Shown for BatchPropertiesEditorViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Batch.Inspector.BatchPropertiesEditorViewModel))]
    public partial class BatchPropertiesEditorView : UserControl
    {
        public BatchPropertiesEditorView()
        {
            InitializeComponent();
        }
    }
}
