using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Panes
{
    /// <summary>
    /// Shown for PaneViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Panes.PaneViewModel))]
    public partial class PaneView : UserControl
    {
        public PaneView()
        {
            InitializeComponent();
        }
    }
}
