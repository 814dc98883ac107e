using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Overlay;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// Covers the window while the scheduler initialises, cannot reach the client or is unlicensed.
    /// </summary>
    [ViewModelDataType(typeof(OverlayViewModel))]
    public partial class OverlayView : UserControl
    {
        public OverlayView()
        {
            InitializeComponent();
        }
    }
}
