using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards
{
    /// <summary>
    /// Shown for ConnectionSelectorViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.ConnectionSelectorViewModel))]
    public partial class ConnectionSelectorView : UserControl
    {
        public ConnectionSelectorView()
        {
            InitializeComponent();
        }
    }
}
