using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.LinkVisualisation
{
    /// <summary>
    /// Shown for LinkVisualisationViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.LinkVisualisation.LinkVisualisationViewModel))]
    public partial class LinkVisualisationView : UserControl
    {
        public LinkVisualisationView()
        {
            InitializeComponent();
        }
    }
}
