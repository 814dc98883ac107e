using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards
{
    /// <summary>
    /// Shown for NewOptionsContainerViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.NewOptionsContainerViewModel))]
    public partial class NewOptionsContainerView : UserControl
    {
        public NewOptionsContainerView()
        {
            InitializeComponent();
        }
    }
}
