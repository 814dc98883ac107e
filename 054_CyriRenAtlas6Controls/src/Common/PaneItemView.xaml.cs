/*
 * View for PaneItemViewModel, tagged by attribute; the constructor only loads its XAML.
 */
using CyriRen.Atlas6.Controls.MVM.Panes;

namespace CyriRen.Atlas6.Controls.Common
{
    [ViewModelDataType(typeof(PaneItemViewModel))]
    public partial class PaneItemView
    {
        public PaneItemView()
        {
            InitializeComponent();
        }
    }
}
