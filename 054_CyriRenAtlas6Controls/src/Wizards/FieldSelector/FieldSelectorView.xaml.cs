using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.FieldSelector
{
    /// <summary>
    /// Shown for FieldSelectorViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.FieldSelector.FieldSelectorViewModel))]
    public partial class FieldSelectorView : UserControl
    {
        public FieldSelectorView()
        {
            InitializeComponent();
        }
    }
}
