using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Batch
{
    /// <summary>
    /// Shown for SetTextStatementBuilder through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Batch.Inspector.StepBuilders.SetTextStatementBuilder))]
    public partial class SetTextStatementBuilderView : UserControl
    {
        public SetTextStatementBuilderView()
        {
            InitializeComponent();
        }
    }
}
