/*
 * Code-behind for the BrowseSnippetView WPF control that only loads its XAML; the attribute names
 * BrowseSnippetViewModel as its view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsManager
{
    /// <summary>
    /// Interaction logic for BrowseSnippetView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsManager.BrowseSnippetViewModel))]
    public partial class BrowseSnippetView : UserControl
    {
        public BrowseSnippetView()
        {
            InitializeComponent();
        }
    }
}
