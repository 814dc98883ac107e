using System.Windows.Forms.Integration;

namespace CyriRen.Atlas40.AIBase
{
    /// <summary>
    /// The Windows Forms control a custom task pane holds: one ElementHost filling it, whose Child is
    /// the WPF task-pane control shown. Id names the pane (designer or navigator) and OfficeWindow the
    /// window the pane belongs to.
    /// </summary>
    public class AtlasUserControlHost : System.Windows.Forms.UserControl
    {
        private readonly ElementHost _elementHost = new ElementHost();

        public AtlasUserControlHost(string id, object window)
        {
            _elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            Controls.Add(_elementHost);
            Id = id;
            OfficeWindow = window;
        }

        public string Id { get; private set; }

        public object OfficeWindow { get; private set; }

        public ElementHost ElementHost
        {
            get { return _elementHost; }
        }
    }
}
