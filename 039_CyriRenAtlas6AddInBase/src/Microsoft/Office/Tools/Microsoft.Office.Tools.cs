/*
 * Declares local, GUID-identified equivalents of the Office task pane interfaces: a collection
 * that adds and removes panes, and a pane exposing its hosted control, docking, width and
 * visibility, with change events.
 */
namespace Microsoft.Office.Tools
{
    using Microsoft.Office.Core;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [TypeIdentifier, Guid("881b42fd-484d-4494-8500-779de4e4aac1"), ComImport]
    public interface CustomTaskPane : IDisposable
    {
        event EventHandler VisibleChanged;
        event EventHandler DockPositionChanged;
        UserControl Control { get; }
        /// <summary>
        /// Uses the Core MsoCTPDockPosition enumeration, so its values follow that enumeration's
        /// declared order.
        /// </summary>
        MsoCTPDockPosition DockPosition { get; set; }
        int Width { get; set; }
        bool Visible { get; set; }
    }

    [TypeIdentifier, Guid("c3a84bf1-e95b-4d23-952d-59e35673958e"), ComImport, DefaultMember("Item")]
    public interface CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IEnumerable, IDisposable
    {
        CustomTaskPane Add(UserControl control, string title, object window);
        bool Remove(CustomTaskPane customTaskPane);
    }
}
