/*
 * Hosts the two-step batch workflow inside the shared Atlas pane host: one pane for selecting a
 * batch task and one for running it. Both content controls receive this object as their
 * IBatchControlPane, so they can call back into NextPane and LoadBatchTask. NextPane moves the
 * navigation pane forward one step. LoadBatchTask and the navigation pane's selection handler
 * broadcast to every pane whose content is a BatchContentPaneBase. Any exception in these
 * callbacks is logged and shown in an error box rather than passed back to the caller.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DevComponents.WpfRibbon;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks;
using BatchTaskDesigner;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

#endregion

namespace CyriRen.Atlas40.UserControlsWPF
{
    public class AtlasUserControlBaseBatchRuntime : AtlasUserControlBase, IBatchControlPane
    {
        #region @private data members

        /// <summary>
        /// These ids are resolved once, in the static constructor. The values that follow are
        /// replaced there.
        /// </summary>
        private static string STR_TASK_SELECTION_ID = "@LBL93"; // Batch Task Selection
        private static string STR_BATCH_RUN_ID = "@LBL180"; // Batch Run
        private static string STR_TASK_SELECTION = "Batch Task Selection";
        private static string STR_BATCH_RUN = "Batch Run";

        private readonly AtlasUserContentControlBatchTasksSelection _taskSelection;
        private readonly AtlasUserContentControlBatchRuntime _batchRuntime;
        #endregion

        static AtlasUserControlBaseBatchRuntime()
        {
            // Both labels are fetched in a single call. If the returned dictionary lacks either
            // id, the indexer throws and the type fails to initialise.
            Dictionary<string, string> labels = AtlasLabelResource.GetLabels(new List<string> { STR_TASK_SELECTION_ID, STR_BATCH_RUN_ID });
            STR_TASK_SELECTION = labels[STR_TASK_SELECTION_ID];
            STR_BATCH_RUN = labels[STR_BATCH_RUN_ID];
        }

        public AtlasUserControlBaseBatchRuntime(CyriRen.Atlas40.AtlasCommonClient.AIState aiState, IBatchAddIn addin)
            : base(aiState)
        {
            // Both controls get the add-in and this host. The selection control is built with view
            // settings created from false.
            _batchRuntime = new AtlasUserContentControlBatchRuntime(addin, this);
            this._taskSelection = new AtlasUserContentControlBatchTasksSelection(addin, new BatchTaskSelectionViewSettings(false), this);

            NavigationPane.SelectionChanged += new SelectionChangedEventHandler(SelectionChanged);

            // Registers the two controls with the base host, which creates the navigation panes
            // that NavigationPaneGet reads below.
            this.ContentControlAdd(new Dictionary<AtlasContentControlType, IAtlasUserContentControl> {
                {AtlasContentControlType.BatchTaskSelection, this._taskSelection},
                {AtlasContentControlType.BatchRuntime,this._batchRuntime }
            });

            // Pane 0 is given the selection header and the view icon. Pane 1 is given the run
            // header and the confirmation icon.
            PaneItem tbp = NavigationPaneGet(0);
            PaneItem crp = NavigationPaneGet(1);
            System.Windows.Controls.Image tbpIcon = new System.Windows.Controls.Image();
            // A pack URI loads the icon from the referenced resources assembly. Both icons are
            // drawn at 24 by 24.
            tbpIcon.Source = new BitmapImage(new Uri("pack://application:,,,/CyriRen.Atlas40.Resources;component/images/view.ico"));
            tbpIcon.Width = 24;
            tbpIcon.Height = 24;

            System.Windows.Controls.Image crpIcon = new System.Windows.Controls.Image();
            crpIcon.Source = new BitmapImage(new Uri("pack://application:,,,/CyriRen.Atlas40.Resources;component/images/confirmation.ico"));
            crpIcon.Width = 24;
            crpIcon.Height = 24;

            NavigationPaneHelper.SetIcon(tbp, tbpIcon);
            NavigationPaneHelper.SetIcon(crp, crpIcon);
            NavigationPaneHelper.SetHeaderText(tbp, STR_TASK_SELECTION);
            NavigationPaneHelper.SetHeaderText(crp, STR_BATCH_RUN);
        }

        #region Public Methods

        /// <summary>
        /// Calls back Task Panes to let them know selection has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected item is read on each pass. If nothing is selected, no pane is notified,
            // and every batch pane, the selected one included, receives the selected pane's
            // content.
            try
            {
                foreach (PaneItem paneItem in this.NavigationPane.Items)
                {
                    BatchContentPaneBase taskPane = paneItem.Content as BatchContentPaneBase;
                    if (taskPane != null)
                    {
                        PaneItem selectedPaneItem = (PaneItem)this.NavigationPane.SelectedItem;
                        if (selectedPaneItem != null)
                        {
                            taskPane.OnPaneSelectionChanged(selectedPaneItem.Content);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to notify panes that selection changed", ex);
                // If one pane throws, the panes after it in the loop are not notified.
                MessageBox.Show(ex.Message, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region IBatchControlPane Members

        public void NextPane()
        {
            try
            {
                // Advances only while a later item exists. With two panes, index 0 becomes 1, and
                // index 1 stays where it is.
                if (this.NavigationPane.SelectedIndex < this.NavigationPane.Items.Count - 1)
                {
                    this.NavigationPane.SelectedIndex++;
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to navigate to next pane", ex);
                MessageBox.Show(ex.Message, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void LoadBatchTask(BatchTask task)
        {
            // A null task is ignored without any message.
            if (task == null)
            {
                return;
            }
            try
            {
                foreach (PaneItem paneItem in this.NavigationPane.Items)
                {
                    // Only panes whose content is a BatchContentPaneBase receive the task. Other
                    // panes are skipped.
                    BatchContentPaneBase taskPane = paneItem.Content as BatchContentPaneBase;

                    if (taskPane != null)
                    {
                        taskPane.BatchTaskUpdated(task);
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to load batch task", ex);
                MessageBox.Show(ex.Message, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion
    }
}
