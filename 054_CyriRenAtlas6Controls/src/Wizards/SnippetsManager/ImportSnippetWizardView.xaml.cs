/*
 * Thin WPF control whose layout comes entirely from its XAML; its attribute names
 * ImportSnippetWizard, not a class ending in ViewModel, as the view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsManager
{
    /// <summary>
    /// Interaction logic for ImportSnippetWizardView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsManager.ImportSnippetWizard))]
    public partial class ImportSnippetWizardView : UserControl
    {
        public ImportSnippetWizardView()
        {
            InitializeComponent();
        }
    }
}
