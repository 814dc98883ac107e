/*
 * WPF control with no code beyond its constructor; the attribute names the MoveCopySnippetWizard
 * class itself as its view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsManager
{
    /// <summary>
    /// Interaction logic for MoveCopySnippetWizardView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsManager.MoveCopySnippetWizard))]
    public partial class MoveCopySnippetWizardView : UserControl
    {
        public MoveCopySnippetWizardView()
        {
            InitializeComponent();
        }
    }
}
