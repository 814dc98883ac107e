/*
 * Wraps one host document and owns the task panes created for it, keyed by TaskPaneId. CreatePane
 * puts a WPF pane view inside a host control, adds it to the CustomTaskPaneCollection given to the
 * constructor, sizes and docks it, then records it so FindPane can return it. RemovePanes takes
 * the panes out of that collection, while ClosePanes only hides them. Subclasses choose the window
 * the panes attach to by overriding GetPaneWindow.
 */
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using Microsoft.Office.Tools;
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.AddIn.Base
{
    public abstract class DocumentWrapperBase : IAddInDocument
    {
        /// <summary>
        /// Computed once per process and used as the caption of every pane.
        /// </summary>
        private static readonly String AtlasTaskPaneTitle = AtlasVersion.VersionTitle();

        protected DocumentWrapperBase(CustomTaskPaneCollection customTaskPanes)
        {
            CustomTaskPanes = customTaskPanes;
        }

        /// <summary>
        /// Errors are logged and swallowed; an exception ends the loop, so panes after the failing
        /// one stay in the collection. The TaskPanes map itself is not cleared.
        /// </summary>
        public void RemovePanes()
        {
            try
            {
                foreach (KeyValuePair<TaskPaneId, AddInCustomTaskPane> pair in TaskPanes)
                {
                    CustomTaskPanes.Remove(pair.Value.Pane);
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Exception while removing document panes", e, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Panes stay registered, so FindPane still returns them and they can be shown again.
        /// </summary>
        public void ClosePanes()
        {
            try
            {
                foreach (KeyValuePair<TaskPaneId, AddInCustomTaskPane> pair in TaskPanes)
                {
                    pair.Value.Visible = false;
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Exception while removing document panes", e, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private CustomTaskPaneCollection CustomTaskPanes { get; set; }

        private Dictionary<TaskPaneId, AddInCustomTaskPane> _taskPanes = new Dictionary<TaskPaneId, AddInCustomTaskPane>();
        private Dictionary<TaskPaneId, AddInCustomTaskPane> TaskPanes
        {
            get { return _taskPanes; }
            set { _taskPanes = value; }
        }

        #region IAddInDocument Implementation

        /// <summary>
        /// Returns null when no pane has been created for id.
        /// </summary>
        public IAtlasTaskPane FindPane(TaskPaneId id)
        {
            AddInCustomTaskPane taskPane;
            TaskPanes.TryGetValue(id, out taskPane);
            return taskPane;
        }

        /// <summary>
        /// Only the left (linker) and right (log) panes are created; any other id returns null without registering
        /// anything.
        /// </summary>
        public IAtlasTaskPane CreatePane(TaskPaneId id)
        {
            try
            {
                bool isLinker = id == TaskPaneId.Left;
                bool isLog = id == TaskPaneId.Right;
                if (isLinker || isLog)
                {
                    // The host control is named after the id, for example "Left".
                    var host = new AtlasUserControlHost(id.ToString(), GetPaneWindow());
                    host.ElementHost.Child = new AtlasPaneView();
                    var pane = new AddInCustomTaskPane(CustomTaskPanes.Add(host, AtlasTaskPaneTitle, GetPaneWindow()));
                    // 355 device pixels are converted to logical units so the default width
                    // follows display scaling; only the X part is used, truncated to int.
                    var defaultPaneSize = DpiHelper.LogicalFromDevice(new System.Windows.Point(355, 0));
                    pane.Width = (int)defaultPaneSize.X;
                    if (isLinker)
                    {
                        pane.DockPaneLeft();
                    }
                    else
                    {
                        pane.DockPaneRight();
                    }
                    // Calling CreatePane twice with the same id throws here, and the catch below
                    // logs and rethrows it.
                    TaskPanes.Add(id, pane);
                    return pane;
                }
                return null;
            }
            catch (Exception exception)
            {
                AtlasEventLog.Write(String.Format("Unexpected exception when creating document pane: '{0}'", id), exception, System.Diagnostics.EventLogEntryType.Error);
                throw;
            }
        }

        public object Context { get; set; }

        #endregion

        /// <summary>
        /// The default of null passes no window to the host control or to CustomTaskPanes.Add; a
        /// derived wrapper overrides this to attach its panes to a specific window.
        /// </summary>
        protected virtual object GetPaneWindow()
        {
            return null;
        }
    }
}
