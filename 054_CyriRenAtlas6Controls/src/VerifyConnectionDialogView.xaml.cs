using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls
{
    /// <summary>
    /// Shown for VerifyConnectionDialogViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.VerifyConnectionDialogViewModel))]
    public partial class VerifyConnectionDialogView : UserControl
    {
        public VerifyConnectionDialogView()
        {
            InitializeComponent();
        }
    }
}
