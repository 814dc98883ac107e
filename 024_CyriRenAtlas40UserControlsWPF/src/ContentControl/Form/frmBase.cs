using System.Windows;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// Base of the task pane's dialogs: a window opened over the task pane that hosts it.
    /// </summary>
    public class frmBase : Window
    {
        private readonly AtlasUserControlBase _hostControl;

        public frmBase()
        {
        }

        public frmBase(AtlasUserControlBase host)
        {
            _hostControl = host;
        }

        /// <summary>
        /// The task pane the dialog was opened from.
        /// </summary>
        protected AtlasUserControlBase MainWindow
        {
            get { return _hostControl; }
        }

        /// <summary>
        /// Places the dialog at the top left of the hosting task pane, or in the middle of the
        /// screen when it has no visible host.
        /// </summary>
        protected void Location()
        {
            if (_hostControl != null && PresentationSource.FromVisual(_hostControl) != null)
            {
                Point topLeft = _hostControl.PointToScreen(new Point(0, 0));
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = topLeft.X;
                Top = topLeft.Y;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
    }
}
