using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Batch.Runtime
{
    /// <summary>
    /// Shown for BatchRuntimeViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Batch.Runtime.BatchRuntimeViewModel))]
    public partial class BatchRuntimeView : UserControl
    {
        public BatchRuntimeView()
        {
            InitializeComponent();
        }
    }
}
