/*
 * WPF user control defined in markup; its attribute names SnippetsManagerViewModel as the
 * view-model data type, and the constructor just builds the XAML tree.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsManager
{
    /// <summary>
    /// Interaction logic for SnippetsManagerView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsManager.SnippetsManagerViewModel))]
    public partial class SnippetsManagerView : UserControl
    {
        public SnippetsManagerView()
        {
            InitializeComponent();
        }
    }
}
