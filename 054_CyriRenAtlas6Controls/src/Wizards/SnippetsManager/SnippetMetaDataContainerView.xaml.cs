/*
 * Code-behind for a WPF control defined in XAML; the attribute names
 * SnippetMetaDataContainerViewModel as its view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsManager
{
    /// <summary>
    /// Interaction logic for SnippetMetaDataContainerView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsManager.SnippetMetaDataContainerViewModel))]
    public partial class SnippetMetaDataContainerView : UserControl
    {
        public SnippetMetaDataContainerView()
        {
            // Loads the paired markup into this control.
            InitializeComponent();
        }
    }
}
