using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Batch
{
    /// <summary>
    /// Shown for RefreshStatementBuilder through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Batch.Inspector.StepBuilders.RefreshStatementBuilder))]
    public partial class RefreshStatementBuilderView : UserControl
    {
        public RefreshStatementBuilderView()
        {
            InitializeComponent();
        }
    }
}
