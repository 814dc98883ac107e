/*
 * Code-behind that holds only a constructor loading the XAML; the attribute names
 * SuggestionsListSelectorViewModel as this control's view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SuggestionsManager
{
    /// <summary>
    /// Interaction logic for SuggestionsListSelectorView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SuggestionsManager.SuggestionsListSelectorViewModel))]
    public partial class SuggestionsListSelectorView : UserControl
    {
        public SuggestionsListSelectorView()
        {
            InitializeComponent();
        }
    }
}
