using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.TableSelector
{
    /// <summary>
    /// Shown for SearchResultViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.TableSelector.SearchResultViewModel))]
    public partial class SearchResultView : UserControl
    {
        public SearchResultView()
        {
            InitializeComponent();
        }
    }
}
