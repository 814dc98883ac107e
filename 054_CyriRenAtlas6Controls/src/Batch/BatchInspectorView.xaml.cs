using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Batch
{
    /// <summary>
    /// Shown for BatchInspectorViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Batch.Inspector.BatchInspectorViewModel))]
    public partial class BatchInspectorView : UserControl
    {
        public BatchInspectorView()
        {
            InitializeComponent();
        }
    }
}
