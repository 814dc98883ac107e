/*
 * Builds the batch designer task pane out of two content panes: a task selection pane and a task
 * designer. Both are given this control as their host and are registered as navigation pane items,
 * and the first item gets an icon and a header. A change of selected item is broadcast to every
 * batch pane. NextPane moves the selection forward by one item, and LoadBatchTask hands a task to
 * every batch pane.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DevComponents.WpfRibbon;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks;
using BatchTaskDesigner;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Task pane of the batch designer: the batch task selection pane (in designer mode) and the
    /// designer of the selected batch task. Like the batch runtime pane, the panes move on with
    /// NextPane and share a loaded batch task through LoadBatchTask.
    /// </summary>
    public class AtlasUserControlBaseBatchDesigner : AtlasUserControlBase, IBatchControlPane
    {
        /// <summary>
        /// The static constructor overwrites this English text with the label looked up for
        /// STR_TASK_SELECTION_ID; the designer header below stays fixed English.
        /// </summary>
        private static string STR_TASK_SELECTION_ID = "@LBL93"; // Batch Task Selection
        private static string STR_TASK_SELECTION = "Batch Task Selection";
        private static string STR_BATCH_DESIGNER = "Batch Task Designer";

        private readonly AtlasUserContentControlBatchTasksSelection _taskSelection;
        private readonly AtlasUserContentControlBatchTaskDesigner _batchDesigner;

        static AtlasUserControlBaseBatchDesigner()
        {
            // Static field initializers run before this body, so the lookup replaces the literal
            // once, before the first instance is built.
            STR_TASK_SELECTION = AtlasLabelResource.GetLabel(STR_TASK_SELECTION_ID);
        }

        public AtlasUserControlBaseBatchDesigner(IBatchAddIn addIn, IActionTaskFactory taskFactory)
        {
            _taskSelection = new AtlasUserContentControlBatchTasksSelection(addIn, new BatchTaskSelectionViewSettings(true), this);
            _batchDesigner = new AtlasUserContentControlBatchTaskDesigner(addIn, this, taskFactory);

            NavigationPane.SelectionChanged += new SelectionChangedEventHandler(SelectionChanged);

            this.ContentControlAdd(new Dictionary<AtlasContentControlType, IAtlasUserContentControl> {
                {AtlasContentControlType.BatchTaskSelection, _taskSelection},
                {AtlasContentControlType.BatchTaskDesigner, _batchDesigner}
            });

            // The first item gets a 24x24 icon loaded from the Resources assembly and the
            // selection header; the second item gets only the designer header.
            PaneItem tbp = NavigationPaneGet(0);
            PaneItem dsp = NavigationPaneGet(1);
            System.Windows.Controls.Image tbpIcon = new System.Windows.Controls.Image();
            tbpIcon.Source = new BitmapImage(new Uri("pack://application:,,,/CyriRen.Atlas40.Resources;component/images/view.ico"));
            tbpIcon.Width = 24;
            tbpIcon.Height = 24;
            NavigationPaneHelper.SetIcon(tbp, tbpIcon);
            NavigationPaneHelper.SetHeaderText(tbp, STR_TASK_SELECTION);
            NavigationPaneHelper.SetHeaderText(dsp, STR_BATCH_DESIGNER);
        }

        /// <summary>
        /// Tells every batch pane which pane is now selected.
        /// </summary>
        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedItem can be null while nothing is selected; in that case no pane is
                // notified.
                PaneItem selectedPaneItem = (PaneItem)this.NavigationPane.SelectedItem;
                // Each batch pane receives the newly selected pane's content, including the pane
                // that was itself selected, so it can tell whether it is now shown.
                foreach (PaneItem paneItem in this.NavigationPane.Items)
                {
                    BatchContentPaneBase taskPane = paneItem.Content as BatchContentPaneBase;
                    if (taskPane != null && selectedPaneItem != null)
                    {
                        taskPane.OnPaneSelectionChanged(selectedPaneItem.Content);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and shown but not rethrown; panes after the failing one
                // in the loop are not notified of this change.
                AtlasEventLog.Write("Failed to notify panes that selection changed", ex);
                MessageBox.Show(ex.Message, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void NextPane()
        {
            // The selection never moves past the last item. With two items, index 0 moves to 1,
            // and at index 1 the call does nothing.
            if (this.NavigationPane.SelectedIndex < this.NavigationPane.Items.Count - 1)
            {
                this.NavigationPane.SelectedIndex++;
            }
        }

        public void LoadBatchTask(BatchTask task)
        {
            // A null task is ignored, so the panes keep the task they already had.
            if (task == null)
            {
                return;
            }
            foreach (PaneItem paneItem in this.NavigationPane.Items)
            {
                // Items whose content is not a BatchContentPaneBase are skipped.
                BatchContentPaneBase taskPane = paneItem.Content as BatchContentPaneBase;
                if (taskPane != null)
                {
                    taskPane.BatchTaskUpdated(task);
                }
            }
        }
    }
}
