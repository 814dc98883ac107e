using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.AddInOptions
{
    /// <summary>
    /// Shown for AddInOptionsViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.AddInOptions.AddInOptionsViewModel))]
    public partial class AddInOptionsView : UserControl
    {
        public AddInOptionsView()
        {
            InitializeComponent();
        }
    }
}
