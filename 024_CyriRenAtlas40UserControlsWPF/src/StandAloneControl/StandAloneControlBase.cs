using System.Windows;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    /// <summary>
    /// Base of the stand-alone viewers opened outside the task pane (the data grid viewer): a
    /// top-level window.
    /// </summary>
    public class StandAloneControlBase : Window
    {
    }
}
