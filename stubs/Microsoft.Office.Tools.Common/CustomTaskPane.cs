// Stand-in for the VSTO runtime's Microsoft.Office.Tools.Common: the custom task panes an add-in
// shows beside a document, each a Windows Forms control with a title, docking position, width and
// visibility (the in-memory host draws nothing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// Keeps task panes in a list, each holding its control, title, window, width, dock position
    /// and visibility. Setting DockPosition or Visible raises the matching event only when the
    /// value changes, and Remove and Dispose dispose the panes' controls.
    /// </summary>
    public interface CustomTaskPane : IDisposable
    {
        UserControl Control { get; }
        MsoCTPDockPosition DockPosition { get; set; }
        int Width { get; set; }
        bool Visible { get; set; }
        event EventHandler VisibleChanged;
        event EventHandler DockPositionChanged;
    }

    public interface CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        CustomTaskPane Add(UserControl control, string title);
        CustomTaskPane Add(UserControl control, string title, object window);
        bool Remove(CustomTaskPane customTaskPane);
        void BeginInit();
        void EndInit();
    }

    public class CustomTaskPaneClass : CustomTaskPane
    {
        private MsoCTPDockPosition _dockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
        private bool _visible;

        internal CustomTaskPaneClass(UserControl control, string title, object window)
        {
            Control = control;
            Title = title;
            Window = window;
        }

        public UserControl Control { get; }
        internal string Title { get; }
        internal object Window { get; }
        public int Width { get; set; } = 250;

        public MsoCTPDockPosition DockPosition
        {
            get { return _dockPosition; }
            set
            {
                if (value == _dockPosition) return;
                _dockPosition = value;
                DockPositionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>A new pane is hidden until shown.</summary>
        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (value == _visible) return;
                _visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler VisibleChanged;
        public event EventHandler DockPositionChanged;

        public void Dispose()
        {
            Control.Dispose();
        }
    }

    public class CustomTaskPaneCollectionClass : CustomTaskPaneCollection
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        public CustomTaskPane Add(UserControl control, string title)
        {
            return Add(control, title, null);
        }

        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var pane = new CustomTaskPaneClass(control, title, window);
            _panes.Add(pane);
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            customTaskPane.Dispose();
            return _panes.Remove(customTaskPane);
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
            foreach (var pane in _panes) pane.Dispose();
            _panes.Clear();
        }

        public IEnumerator<CustomTaskPane> GetEnumerator()
        {
            return _panes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
