/*
 * Wraps an Office custom task pane behind IAtlasTaskPane. Visibility, width, docking side and
 * docking events go straight to the pane, while view model access and screen bounds go to the
 * hosted AtlasUserControlHost. The constructor requires a pane whose control casts to that host
 * type and throws InvalidCastException otherwise. The pane's own visibility event is raised again
 * as VisibleChanged, carrying this wrapper and the pane's current visibility.
 */
using System;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using WF = System.Windows.Forms;
using System.Drawing;
using System.Windows;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.AddIn.Base
{
    public class AddInCustomTaskPane : IAtlasTaskPane
    {
        public CustomTaskPane Pane { get; private set; }
        private AtlasUserControlHost _host;

        public AddInCustomTaskPane(CustomTaskPane pane)
        {
            Pane = pane;
            Pane.VisibleChanged += OnVisibilityChanged;
            try
            {
                // A null Control does not throw here, because casting null succeeds, so _host is
                // null in that case.
                _host = ((AtlasUserControlHost)Pane.Control);
            }
            catch (Exception ex)
            {
                throw new InvalidCastException(string.Format("Expected task pane's control to be AtlasUserControlHost. Instead, was {0}.", Pane.Control), ex);
            }
        }

        private void OnVisibilityChanged(object sender, EventArgs e)
        {
            if (VisibleChanged != null)
            {
                var visible = false;
                // If reading Visible throws, subscribers are told false and the exception does not
                // leave the event handler.
                try { visible = Pane.Visible; }
                catch { }
                VisibleChanged(this, visible);
            }
        }

        #region IAtlasTaskPane implementation

        public bool Visible
        {
            get { return Pane.Visible; }
            set
            {
                // The pane is written only when the value differs, so setting the current value
                // does nothing.
                if (Pane.Visible != value)
                {
                    Pane.Visible = value;
                }
            }
        }

        public int Width
        {
            get { return Pane.Width; }
            set { Pane.Width = value; }
        }
        /// <summary>
        /// Handlers are attached to the underlying pane itself and are not stored in this wrapper.
        /// </summary>
        public event EventHandler DockPositionChanged
        {
            add { Pane.DockPositionChanged += value; }
            remove { Pane.DockPositionChanged -= value; }
        }
        public event Action<IAtlasTaskPane, bool> VisibleChanged;
        #endregion

        #region IAtlasTaskPane implementation

        public bool IsDockedLeft()
        {
            return Pane.DockPosition == MsoCTPDockPosition.msoCTPDockPositionLeft;
        }

        public void DockPaneRight()
        {
            Pane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
        }

        public void DockPaneLeft()
        {
            Pane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionLeft;
        }

        public bool IsWrapperFor(object pane)
        {
            try
            {
                // This is a reference comparison, so it is true only for the exact pane instance
                // this wrapper holds.
                return (object)Pane == pane;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void SetViewModel(object viewModel)
        {
            _host.SetViewModel(viewModel);
        }

        public object GetViewModel()
        {
            return _host.GetViewModel();
        }

        public Rect GetDimensions()
        {
            // The host's top-left corner is mapped to screen device pixels, and DpiHelper then
            // converts the whole rectangle to logical units.
            var point = _host.PointToScreen(System.Drawing.Point.Empty);
            return DpiHelper.DeviceToLogical(new Rect(point.X, point.Y, _host.Size.Width, _host.Size.Height));
        }

        public PaneDock Dock
        {
            // Every dock position other than right, including top, bottom and floating, reports
            // Left.
            get { return Pane.DockPosition == MsoCTPDockPosition.msoCTPDockPositionRight ? PaneDock.Right : PaneDock.Left; }
        }
        #endregion
    }
}
