using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Batch
{
    /// <summary>
    /// Shown for EditBatchStepViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Batch.Inspector.EditBatchStepViewModel))]
    public partial class EditBatchStepView : UserControl
    {
        public EditBatchStepView()
        {
            InitializeComponent();
        }
    }
}
