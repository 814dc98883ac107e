/*
 * Code-behind for NewSnippetFolderView, a WPF control defined in XAML; its attribute names
 * NewSnippetFolderViewModel as the view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsManager
{
    /// <summary>
    /// Interaction logic for NewSnippetFolderView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsManager.NewSnippetFolderViewModel))]
    public partial class NewSnippetFolderView : UserControl
    {
        public NewSnippetFolderView()
        {
            InitializeComponent();
        }
    }
}
