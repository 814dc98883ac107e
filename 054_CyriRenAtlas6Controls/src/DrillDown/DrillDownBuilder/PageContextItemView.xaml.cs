using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.DrillDown.DrillDownBuilder
{
    /// <summary>
    /// Interaction logic for PageContextItemView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.DrillDown.ContextPane.PageContextItemViewModel))]
    public partial class PageContextItemView : UserControl
    {
        /// <summary>
        /// Only loads its XAML.
        /// </summary>
        public PageContextItemView()
        {
            InitializeComponent();
        }
    }
}
