/*
 * Code-behind for TableSelectorView that just loads its XAML; its attribute names
 * TableSelectorViewModel from the nested TableSelector namespace as its view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SuggestionsManager
{
    /// <summary>
    /// Interaction logic for TableSelectorView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SuggestionsManager.TableSelector.TableSelectorViewModel))]
    public partial class TableSelectorView : UserControl
    {
        public TableSelectorView()
        {
            InitializeComponent();
        }
    }
}
