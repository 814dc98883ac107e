using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.FilterSelector
{
    /// <summary>
    /// Shown for FilterSelectorViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.FilterSelector.FilterSelectorViewModel))]
    public partial class FilterSelectorView : UserControl
    {
        public FilterSelectorView()
        {
            InitializeComponent();
        }
    }
}
