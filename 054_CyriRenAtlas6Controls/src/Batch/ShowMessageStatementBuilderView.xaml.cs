using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Batch
{
    /// <summary>
    /// Shown for ShowMessageStatementBuilder through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Batch.Inspector.StepBuilders.ShowMessageStatementBuilder))]
    public partial class ShowMessageStatementBuilderView : UserControl
    {
        public ShowMessageStatementBuilderView()
        {
            InitializeComponent();
        }
    }
}
