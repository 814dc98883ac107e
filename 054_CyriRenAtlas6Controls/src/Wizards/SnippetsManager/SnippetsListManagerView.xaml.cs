/*
 * Code-behind for SnippetsListManagerView that only loads its XAML; the attribute names
 * SnippetsListManagerViewModel as the control's view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsManager
{
    /// <summary>
    /// Interaction logic for SnippetsListManagerView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsManager.SnippetsListManagerViewModel))]
    public partial class SnippetsListManagerView : UserControl
    {
        public SnippetsListManagerView()
        {
            InitializeComponent();
        }
    }
}
