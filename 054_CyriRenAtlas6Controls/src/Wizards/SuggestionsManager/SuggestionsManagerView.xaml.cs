/*
 * WPF user control with no behavior in code beyond loading its XAML; the attribute names
 * SuggestionsManagerViewModel as its view-model data type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CyriRen.Atlas6.Controls.Wizards.SuggestionsManager
{
    /// <summary>
    /// Interaction logic for SuggestionsManagerView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SuggestionsManager.SuggestionsManagerViewModel))]
    public partial class SuggestionsManagerView : UserControl
    {
        public SuggestionsManagerView()
        {
            InitializeComponent();
        }
    }
}
