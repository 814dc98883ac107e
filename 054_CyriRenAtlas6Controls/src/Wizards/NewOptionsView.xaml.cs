using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards
{
    /// <summary>
    /// Shown for NewOptionsViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.NewOptionsViewModel))]
    public partial class NewOptionsView : UserControl
    {
        public NewOptionsView()
        {
            InitializeComponent();
        }
    }
}
