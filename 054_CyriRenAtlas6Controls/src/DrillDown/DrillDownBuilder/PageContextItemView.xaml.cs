using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.DrillDown.DrillDownBuilder
{
    /// <summary>
    /// Interaction logic for PageContextItemView.xaml
    /// </summary>
    public partial class PageContextItemView : UserControl
    {
        /// <summary>
        /// Only loads its XAML; this class has no ViewModelDataType attribute.
        /// </summary>
        public PageContextItemView()
        {
            InitializeComponent();
        }
    }
}
