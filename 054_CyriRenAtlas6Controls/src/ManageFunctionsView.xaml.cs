using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls
{
    /// <summary>
    /// Shown for ManageFunctionsViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.ManageFunctionsViewModel))]
    public partial class ManageFunctionsView : UserControl
    {
        public ManageFunctionsView()
        {
            InitializeComponent();
        }
    }
}
