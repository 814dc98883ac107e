/*
 * WPF control for NewSuggestionListView, driven by markup; the attribute names
 * NewSuggestionListViewModel as its view-model data type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.SuggestionsManager
{
    /// <summary>
    /// Interaction logic for NewSuggestionListView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SuggestionsManager.NewSuggestionListViewModel))]
    public partial class NewSuggestionListView : UserControl
    {
        public NewSuggestionListView()
        {
            // Creates the content defined in XAML.
            InitializeComponent();
        }
    }
}
