using System.Windows.Controls;

namespace CyriRen.Atlas6.AddIn.Base
{
    /// <summary>
    /// The WPF content of an Atlas task pane: it shows the pane's view model (its DataContext).
    /// </summary>
    public partial class AtlasPaneView : UserControl
    {
        public AtlasPaneView()
        {
            InitializeComponent();
        }
    }
}
