/*
 * WPF user control whose constructor only loads its XAML; its attribute names
 * ImportTablesViewModel as the view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SuggestionsManager
{
    /// <summary>
    /// Interaction logic for ImportTablesView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SuggestionsManager.ImportTablesViewModel))]
    public partial class ImportTablesView : UserControl
    {
        public ImportTablesView()
        {
            InitializeComponent();
        }
    }
}
