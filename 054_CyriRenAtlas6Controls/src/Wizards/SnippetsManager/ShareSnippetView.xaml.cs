/*
 * WPF user control whose code-behind does nothing but load its XAML; its attribute names
 * ShareSnippetViewModel as the view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsManager
{
    /// <summary>
    /// Interaction logic for ShareSnippetView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsManager.ShareSnippetViewModel))]
    public partial class ShareSnippetView : UserControl
    {
        public ShareSnippetView()
        {
            InitializeComponent();
        }
    }
}
