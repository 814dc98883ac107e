/*
 * WPF user control with no logic of its own beyond loading its XAML in the constructor; the
 * attribute names MapSnippetDataSourcesViewModel as its view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsManager
{
    /// <summary>
    /// Interaction logic for MapSnippetDataSourcesView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsManager.MapSnippetDataSourcesViewModel))]
    public partial class MapSnippetDataSourcesView : UserControl
    {
        public MapSnippetDataSourcesView()
        {
            InitializeComponent();
        }
    }
}
