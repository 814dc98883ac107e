using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls
{
    /// <summary>
    /// Shown for VerifyConnectionViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.VerifyConnectionViewModel))]
    public partial class VerifyConnectionView : UserControl
    {
        public VerifyConnectionView()
        {
            InitializeComponent();
        }
    }
}
