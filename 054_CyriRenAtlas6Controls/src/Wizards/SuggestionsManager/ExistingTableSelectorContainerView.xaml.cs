/*
 * Code-behind for a WPF control defined in XAML, with no logic of its own; the attribute names
 * ExistingTableSelectorContainerViewModel as its view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SuggestionsManager
{
    /// <summary>
    /// Interaction logic for ExistingTableSelectorContainerView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SuggestionsManager.ExistingTableSelectorContainerViewModel))]
    public partial class ExistingTableSelectorContainerView : UserControl
    {
        public ExistingTableSelectorContainerView()
        {
            InitializeComponent();
        }
    }
}
