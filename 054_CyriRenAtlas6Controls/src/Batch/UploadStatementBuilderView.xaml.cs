using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Batch
{
    /// <summary>
    /// Shown for UploadStatementBuilder through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Batch.Inspector.StepBuilders.UploadStatementBuilder))]
    public partial class UploadStatementBuilderView : UserControl
    {
        public UploadStatementBuilderView()
        {
            InitializeComponent();
        }
    }
}
