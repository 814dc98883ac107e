/*
 * WPF user control whose content lives in its XAML; the attribute names SnippetMetaDataViewModel
 * as its view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsManager
{
    /// <summary>
    /// Interaction logic for SnippetMetaDataView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsManager.SnippetMetaDataViewModel))]
    public partial class SnippetMetaDataView : UserControl
    {
        public SnippetMetaDataView()
        {
            InitializeComponent();
        }
    }
}
