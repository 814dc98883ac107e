/*
 * Code-behind for the view tagged with AddBatchStepViewModel through ViewModelDataType; its
 * constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM.Batch.Inspector;

namespace CyriRen.Atlas6.Controls.Batch
{

    [ViewModelDataType(typeof (AddBatchStepViewModel))]
    public partial class AddBatchStepView : UserControl
    {
        public AddBatchStepView()
        {
            InitializeComponent();
        }
    }
}
