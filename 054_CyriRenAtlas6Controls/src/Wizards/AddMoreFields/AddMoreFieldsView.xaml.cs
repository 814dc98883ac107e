using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.AddMoreFields
{
    /// <summary>
    /// Shown for AddMoreFieldsViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.AddMoreFields.AddMoreFieldsViewModel))]
    public partial class AddMoreFieldsView : UserControl
    {
        public AddMoreFieldsView()
        {
            InitializeComponent();
        }
    }
}
