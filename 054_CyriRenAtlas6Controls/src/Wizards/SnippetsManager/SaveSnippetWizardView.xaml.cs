/*
 * WPF control driven by markup, whose only code loads its XAML; the attribute names
 * SaveSnippetWizard as its view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsManager
{
    /// <summary>
    /// Interaction logic for SaveSnippetWizardView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsManager.SaveSnippetWizard))]
    public partial class SaveSnippetWizardView : UserControl
    {
        public SaveSnippetWizardView()
        {
            InitializeComponent();
        }
    }
}
