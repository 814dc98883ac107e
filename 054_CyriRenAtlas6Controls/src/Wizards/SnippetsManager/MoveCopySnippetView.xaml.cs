/*
 * Code-behind for a WPF control defined in markup; the attribute names MoveCopySnippetViewModel as
 * its view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsManager
{
    /// <summary>
    /// Interaction logic for MoveCopySnippetView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsManager.MoveCopySnippetViewModel))]
    public partial class MoveCopySnippetView : UserControl
    {
        public MoveCopySnippetView()
        {
            // Builds the element tree defined in XAML.
            InitializeComponent();
        }
    }
}
