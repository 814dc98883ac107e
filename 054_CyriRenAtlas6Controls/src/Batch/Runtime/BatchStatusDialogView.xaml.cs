using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Batch.Runtime
{
    /// <summary>
    /// Shown for BatchStatusDialogViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Batch.Runtime.BatchStatusDialogViewModel))]
    public partial class BatchStatusDialogView : UserControl
    {
        public BatchStatusDialogView()
        {
            InitializeComponent();
        }
    }
}
