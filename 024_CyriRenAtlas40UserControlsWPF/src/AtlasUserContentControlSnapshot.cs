/*
 * Shows a query's default drill-down and its snapshots as two lists of tree nodes, each under its
 * own root node in one tree, and lets the user reorder, edit and reselect them.
 * SnapShotQueryUpdated turns the query's Dataviews into SnapShotItems and rebuilds both
 * BindingLists, which feed the root nodes through ItemsSource. SnapShotUpdateQuery writes the
 * lists back into a query as Dataviews. The edit, move-up and move-down commands and the Modify
 * button all act on the "active" list, the one whose root encloses the current tree selection,
 * defaulting to the snapshots list. The modify form gets UpdateSelectedSnapShots as a callback,
 * which rebuilds the active list from the form's result.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;

#endregion

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Interaction logic for AtlasUserContentControlSnapshot.xaml
    /// </summary>
    public partial class AtlasUserContentControlSnapshot : AtlasUserContentControlBase
    {
        #region Constructor
        public const string IMAGE_SNAPSHOT = "SnapShot";
        public const string IMAGE_NONE = "None";
        public const string IMAGE_RANGE = "filter";
        public const string IMAGE_COLUMN = "FieldGroup";
        /// <summary>
        /// Label IDs looked up once by the static constructor; the matching display strings below
        /// stay null until it has run.
        /// </summary>
        public static string STR_ROOT_LABEL_SNAPSHOT_ID = "@LBL313";
        public static string STR_ROOT_LABEL_DRILLDOWN_ID = "@LBL349";
        public static string strRanges_ID = "@LBL16";
        public static string strColumns_ID = "@LBL5";
        public static string STR_MODIFY_ID = "@LBL197";
        public static string STR_EDIT_ID = "@LBL4";
        public static string STR_ROOT_LABEL_SNAPSHOT;
        public static string STR_ROOT_LABEL_DRILLDOWN;
        public static string strRanges;
        public static string strColumns;
        public static string STR_MODIFY;
        public static string STR_EDIT;
        /// <summary>
        /// Unlike the labels above, the move texts and tooltips are fixed English strings and are
        /// not looked up.
        /// </summary>
        public static string STR_MOVE_UP = "Up";
        public static string STR_MOVE_DOWN = "Down";
        public static string STR_TOOLTIP_MODIFY = "Modify the selected snapshots";
        public static string STR_TOOLTIP_EDIT = "Edit the ranges of the selected snapshot";
        public static string STR_TOOLTIP_MOVE_UP = "Move the selected snapshot up";
        public static string STR_TOOLTIP_MOVE_DOWN = "Move the selected snapshot down";
        public static string STR_TOOLTIP_TOGGLE_TREEVIEW = "Toggle the expand/collapse state of the list of snapshots";
        /// <summary>
        /// Toggle state for the snapshot list's expand/collapse button; starts false, so the first
        /// click expands. It is not read back from the tree, so nodes expanded by hand do not
        /// change it.
        /// </summary>
        bool _currentExpandedState;

        /// <summary>
        /// Fetches all six labels in a single call and copies each into its field by ID. Because it
        /// runs before any instance is built, STR_EDIT is already set when the _editCommand field
        /// initializer uses it.
        /// </summary>
        static AtlasUserContentControlSnapshot()
        {
            var labels = AtlasLabelResource.GetLabels(new List<string>{STR_ROOT_LABEL_SNAPSHOT_ID, STR_ROOT_LABEL_DRILLDOWN_ID, strRanges_ID,
                                                                   strColumns_ID, STR_MODIFY_ID, STR_EDIT_ID});
            STR_ROOT_LABEL_SNAPSHOT = labels[STR_ROOT_LABEL_SNAPSHOT_ID];
            STR_ROOT_LABEL_DRILLDOWN = labels[STR_ROOT_LABEL_DRILLDOWN_ID];
            strRanges = labels[strRanges_ID];
            strColumns = labels[strColumns_ID];
            STR_MODIFY = labels[STR_MODIFY_ID];
            STR_EDIT = labels[STR_EDIT_ID];
        }

        /// <summary>
        /// Assigns SnapShotItem.Client through the type name, so the setting is shared by every
        /// SnapShotItem rather than held per control.
        /// </summary>
        public AtlasUserContentControlSnapshot(AtlasUserControlBase host)
        {
            ContentType = AtlasContentControlType.Snapshot;
            InitializeComponent();
            _host = host;
            SnapShotItem.Client = _host.Client;
            ContentRefresh += SnapShotContentRefresh;
            QueryUpdated += SnapShotQueryUpdated;
            UpdateQuery += SnapShotUpdateQuery;
            // Binding each root node to its BindingList means any add, remove or reorder on these
            // lists shows up in the tree without further code.
            tviSnapShots.ItemsSource = SelectedSnapShotsTVI;
            tviDefaultDrillDown.ItemsSource = SelectedDrillDownTVI;
            AttachCommandBindings();
            // Makes this root a shared-size scope so grid columns inside the snapshot nodes can
            // line up across rows.
            Grid.SetIsSharedSizeScope(tviSnapShots, true);
        }
        #endregion

        #region Private Member Data
        /// <summary>
        /// Backing lists for the snapshots root and the drill-down root; moving a node means
        /// reordering one of these lists in place.
        /// </summary>
        BindingList<SnapShotItemTVI> _selectedSnapShotsTVI = new BindingList<SnapShotItemTVI>();
        BindingList<SnapShotItemTVI> _selectedDrillDownTVI = new BindingList<SnapShotItemTVI>();

        CommandModel _editCommand = new SnapShotEditCommand(STR_EDIT);
        CommandModel _moveUpCommand = new SnapShotMoveUpCommand(STR_MOVE_UP);
        CommandModel _moveDownCommand = new SnapShotMoveDownCommand(STR_MOVE_DOWN);

        #region Private Classes

        // Implements the edit Range command
        internal class SnapShotEditCommand : CommandModel
        {
            public SnapShotEditCommand(string text)
                : base(text)
            {
            }
            /// <summary>
            /// Edit is allowed whenever the selected snapshot node is found in the active list. If
            /// the sender is not this control the command stays disabled.
            /// </summary>
            public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
            {
                bool bEnableEdit = false;
                var snapShotCtrl = sender as AtlasUserContentControlSnapshot;
                if (snapShotCtrl != null)
                {
                    int index = snapShotCtrl.GetSelectedSnapShotIndex(snapShotCtrl.GetActiveSnapShotList());
                    bEnableEdit = (index >= 0);
                }
                e.CanExecute = bEnableEdit;
                e.Handled = true;
            }

            public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
            {
                var snapShotCtrl = sender as AtlasUserContentControlSnapshot;
                if (snapShotCtrl != null)
                {
                    snapShotCtrl.EditSelectedSnapShot();
                }
            }
        }

        // Implements the Move Up command
        internal class SnapShotMoveUpCommand : CommandModel
        {
            public SnapShotMoveUpCommand(string text)
                : base(text)
            {
            }
            /// <summary>
            /// Enabled only for index 1 or higher: the first node (index 0) cannot move up, and -1
            /// (nothing found) is excluded too.
            /// </summary>
            public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
            {
                bool bEnableAction = false;
                var snapShotCtrl = sender as AtlasUserContentControlSnapshot;
                if (snapShotCtrl != null)
                {
                    int index = snapShotCtrl.GetSelectedSnapShotIndex(snapShotCtrl.GetActiveSnapShotList());

                    bEnableAction = (index > 0);
                }
                e.CanExecute = bEnableAction;
                e.Handled = true;
            }

            public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
            {
                var snapShotCtrl = sender as AtlasUserContentControlSnapshot;
                if (snapShotCtrl != null)
                {
                    snapShotCtrl.MoveSelectedItemUp();
                }
            }
        }

        // Implements the Move Down command
        internal class SnapShotMoveDownCommand : CommandModel
        {
            public SnapShotMoveDownCommand(string text)
                : base(text)
            {
            }


            /// <summary>
            /// Enabled only when a node is found and is not the last one; with three nodes, indexes
            /// 0 and 1 enable it and index 2 does not.
            /// </summary>
            public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
            {
                bool bEnableAction = false;
                var snapShotCtrl = sender as AtlasUserContentControlSnapshot;
                if (snapShotCtrl != null)
                {
                    BindingList<SnapShotItemTVI> itemList = snapShotCtrl.GetActiveSnapShotList();
                    int index = snapShotCtrl.GetSelectedSnapShotIndex(itemList);

                    bEnableAction = (index >= 0) && (index < itemList.Count - 1);
                }
                e.CanExecute = bEnableAction;
                e.Handled = true;
            }
            public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
            {
                var snapShotCtrl = sender as AtlasUserContentControlSnapshot;
                if (snapShotCtrl != null)
                {
                    snapShotCtrl.MoveSelectedItemDown();
                }
            }
        }
        #endregion

        #endregion

        #region Public Methods and properties
        public BindingList<SnapShotItemTVI> SelectedSnapShotsTVI
        {
            get { return _selectedSnapShotsTVI; }
        }

        public BindingList<SnapShotItemTVI> SelectedDrillDownTVI
        {
            get { return _selectedDrillDownTVI; }
        }
        /// <summary>
        /// Resolves which of the two lists the current tree selection belongs to; with nothing
        /// selected it falls back to the snapshots list.
        /// </summary>
        public BindingList<SnapShotItemTVI> GetActiveSnapShotList()
        {
            BindingList<SnapShotItemTVI> activeSnapShotList = null;
            var selectedTreeViewItem = trvSnapShotss.SelectedItem as TreeViewItem;
            activeSnapShotList = GetSnapShotListFromTVI(selectedTreeViewItem);
            return activeSnapShotList;

        }

        /// <summary>
        /// Maps a root node to its backing list; returns null when the root is neither of the two
        /// known roots.
        /// </summary>
        BindingList<SnapShotItemTVI> GetSnapShotListFromTVI(TreeViewItem selectedTreeViewItem)
        {
            BindingList<SnapShotItemTVI> activeSnapShotList = null;
            TreeViewItem rootNode = GetSelectedRootNode(selectedTreeViewItem);
            if (rootNode != null)
            {
                if (rootNode == tviDefaultDrillDown)
                {
                    activeSnapShotList = SelectedDrillDownTVI;
                }
                else if (rootNode == tviSnapShots)
                {
                    activeSnapShotList = SelectedSnapShotsTVI;
                }
            }
            return activeSnapShotList;

        }

        /// <summary>
        /// A root node passed in is returned as is. For any other node, the selection is first
        /// replaced by its enclosing snapshot node and then walked upward through item containers
        /// until one of the two roots is met. If that walk never reaches a root, null is returned.
        /// </summary>
        TreeViewItem GetSelectedRootNode(TreeViewItem selectedTreeViewItem)
        {
            TreeViewItem rootTreeViewItem = null;
            if ((selectedTreeViewItem != null) && (selectedTreeViewItem != tviSnapShots) &&
                (selectedTreeViewItem != tviDefaultDrillDown))
            {
                // This reads the tree's current selection rather than the argument, so the
                // argument only decides whether the walk runs.
                selectedTreeViewItem = GetSelectedSnapShot();
                DependencyObject parent = ItemsControl.ItemsControlFromItemContainer(selectedTreeViewItem);
                TreeViewItem subItem = parent as TreeViewItem;
                while (subItem != null)
                {
                    parent = subItem;
                    if ((subItem == tviDefaultDrillDown) || (subItem == tviSnapShots))
                    {
                        selectedTreeViewItem = subItem;
                        break;
                    }
                    // Steps one level up: from a container to the ItemsControl that generated it.
                    parent = ItemsControl.ItemsControlFromItemContainer(parent);
                    subItem = parent as TreeViewItem;
                }

            }
            // Nothing selected, or the selection sits in no snapshot node: the snapshots root is
            // used.
            if (selectedTreeViewItem == null)
            {
                selectedTreeViewItem = tviSnapShots;
            }
            if (selectedTreeViewItem != null)
            {
                if ((selectedTreeViewItem == tviDefaultDrillDown) || (selectedTreeViewItem == tviSnapShots))
                {
                    rootTreeViewItem = selectedTreeViewItem;
                }
            }
            return rootTreeViewItem;
        }

        /// <summary>
        /// The Modify button gets no command here; it is handled by cmdModify_Click.
        /// </summary>
        void AttachCommandBindings()
        {
            // bind commands to the command button controls
            BindCommandToButton(cmdEdit, _editCommand);
            BindCommandToButton(cmdUp, _moveUpCommand);
            BindCommandToButton(cmdDown, _moveDownCommand);
        }

        /// <summary>
        /// Has no body; it is called when the control becomes visible.
        /// </summary>
        public void SnapShotContentRefresh()
        {
        }

        /// <summary>
        /// Stores the query, looks up its data connection by name and converts the default
        /// drill-down and each snapshot Dataview into SnapShotItems, skipping nulls. A snapshot
        /// that throws during conversion has its stack trace shown and is left out while the rest
        /// continue; the drill-down conversion is not wrapped, so its exceptions propagate.
        /// </summary>
        public void SnapShotQueryUpdated(Query query)
        {
            _query = query;
            DataConnection dataConnection = _host.Client.GetDataConnection(query.DataConnection.Name);
            List<SnapShotItem> defaultDrillDown = new List<SnapShotItem>();
            Dataview defaultDrillDownSettings = _query.DefaultDrillDown;
            SnapShotItem snapShotItem;
            if (defaultDrillDownSettings != null)
            {
                snapShotItem = SnapShotItem.FromDataView(defaultDrillDownSettings, dataConnection);
                if (snapShotItem != null)
                {
                    defaultDrillDown.Add(snapShotItem);
                }
            }
            List<SnapShotItem> snapShots = new List<SnapShotItem>();
            foreach (Dataview view in _query.Snapshots)
            {
                if (view != null)
                {
                    try
                    {
                        snapShotItem = SnapShotItem.FromDataView(view, dataConnection);
                        if (snapShotItem != null)
                        {
                            snapShots.Add(snapShotItem);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.StackTrace);
                    }
                }
            }
            // Passing a root node straight in maps it directly to its backing list, so the rebuild
            // does not depend on the user's current selection.
            RebuildTree(defaultDrillDown, GetSnapShotListFromTVI(tviDefaultDrillDown));
            RebuildTree(snapShots, GetSnapShotListFromTVI(tviSnapShots));
        }
        /// <summary>
        /// Writes the lists back into the given query. The snapshot array always has five slots;
        /// with fewer nodes the trailing slots stay null.
        /// </summary>
        public void SnapShotUpdateQuery(Query query)
        {
            //get the snapshot part
            int curCount = 0;
            Dataview[] updatedsnapshots = new Dataview[5];
            SnapShotItem item;
            // Each pass overwrites DefaultDrillDown, so the last node wins. An empty list clears
            // the query's existing drill-down.
            query.DefaultDrillDown = null;
            // Each pass overwrites DefaultDrillDown, so the last node wins. An empty list clears
            // the query's existing drill-down.
            foreach (SnapShotItemTVI node in SelectedDrillDownTVI)
            {
                item = node.SnapShot;
                query.DefaultDrillDown = item.GenerateDataView();

            }
            // Reads the root's Items; since its ItemsSource is SelectedSnapShotsTVI, this follows
            // that list's current order.
            foreach (SnapShotItemTVI node in tviSnapShots.Items)
            {
                item = node.SnapShot;
                updatedsnapshots[curCount++] = item.GenerateDataView();
            }
            query.Snapshots = updatedsnapshots;
        }

        /// <summary>
        /// Rebuilds the tree, excluding any nodes not present in the tree and adding any new nodes
        /// </summary>
        /// <param name="selectedSnapShotItems"></param>
        /// <param name="snapShotTVIList"></param>
        public void RebuildTree(List<SnapShotItem> selectedSnapShotItems, BindingList<SnapShotItemTVI> snapShotTVIList)
        {
            // Create the new list of selected nodes
            var newSelectedSnapShotTVIItems = new List<SnapShotItemTVI>();
            foreach (SnapShotItem snapShotItem in selectedSnapShotItems)
            {
                SnapShotItemTVI snapShotTVI = null;
                foreach (SnapShotItemTVI tmpTVI in snapShotTVIList)
                {
                    if (tmpTVI.SnapShot.IsEqual(snapShotItem))
                    {
                        snapShotTVI = tmpTVI;
                        break;
                    }
                }
                // not found so create a new treeview item
                if (snapShotTVI == null)
                {
                    snapShotTVI = SnapShotItemTVI.CreateNode_Snapshot(snapShotItem);
                }
                newSelectedSnapShotTVIItems.Add(snapShotTVI);
            }
            // update the current selected nodes
            snapShotTVIList.Clear();
            foreach (SnapShotItemTVI snapShotTVI in newSelectedSnapShotTVIItems)
            {
                snapShotTVIList.Add(snapShotTVI);
            }
        }

        /// <summary>
        /// Method for applying the selected items to the UI
        /// </summary>
        /// <param name="selectedSnapShotItems"></param>
        public void UpdateSelectedSnapShots(List<SnapShotItem> selectedSnapShotItems)
        {
            RebuildTree(selectedSnapShotItems, GetActiveSnapShotList());
        }

        #endregion

        #region Event Handlers
        // called when panel is shown to the user and this event handler is loaded
        void AtlasUserContentControlBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                SnapShotContentRefresh();
            }
        }
        #endregion

        /// <summary>
        /// Called when the grid control is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks></remarks>
        void grdSnapshot_Loaded(object sender, RoutedEventArgs e)
        {
            cmdModify.Content = STR_MODIFY;
        }

        /// <summary>
        /// Brings up the snapshot selection form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void cmdModify_Click(object sender, RoutedEventArgs e)
        {
            ModifySnapShotSelection();
        }

        /// <summary>
        /// Passes the active list's snapshots to the selection form, with mode 5 when the snapshots
        /// root is active and 1 otherwise. The modal dialog applies its result through
        /// UpdateSelectedSnapShots.
        /// </summary>
        void ModifySnapShotSelection()
        {

            List<SnapShotItem> currentSnapshots = BuildSnapShotListFromTree();
            var selectedRoot = GetSelectedRootNode(trvSnapShotss.SelectedItem as TreeViewItem);
            int mode;
            if (selectedRoot == tviSnapShots)
            {
                mode = 5;
            }
            else
            {
                mode = 1;
                string table = _query.PrimaryDataSource.Name;
            }
            var frm = new frmSnapShotSelection(_host, currentSnapshots, mode, UpdateSelectedSnapShots);
            frm.ShowDialog();
        }

        /// <summary>
        /// Finds the node data of the selected snapshot. 
        /// </summary>
        /// <returns>Null if nothing has been selected</returns>
        public SnapShotItemTVI GetSelectedSnapShot()
        {
            var selectedItem = trvSnapShotss.SelectedItem as TreeViewItem;
            var snapShotNode = selectedItem as SnapShotItemTVI;
            while (snapShotNode == null)
            {
                ItemsControl parent = null;
                if (selectedItem != null)
                {
                    parent = selectedItem.Parent as ItemsControl;
                }
                if ((parent == null) || (parent is TreeView))
                {
                    break;
                }
                if (parent is SnapShotItemTVI)
                {
                    snapShotNode = parent as SnapShotItemTVI;
                    break;
                }
                selectedItem = parent as TreeViewItem;
            }
            return snapShotNode;
        }

        /// <summary>
        /// Opens the range dialog with every snapshot of the active list and the selected one.
        /// After the modal dialog closes, every node in that list redraws itself so changes made by
        /// the dialog are shown.
        /// </summary>
        void EditSelectedSnapShot()
        {
            BindingList<SnapShotItemTVI> currentSnapshots = GetActiveSnapShotList();
            int index = GetSelectedSnapShotIndex(currentSnapshots);
            if (index >= 0)
            {
                SnapShotItemTVI item = currentSnapshots[index];
                if (item != null)
                {
                    List<SnapShotItem> curSnapshots = BuildSnapShotListFromTree();
                    var frm = new frmSnapShotRangeSelection(_host, curSnapshots, item.SnapShot);
                    frm.ShowDialog();

                    //update the tree
                    foreach (SnapShotItemTVI nodeItem in currentSnapshots)
                    {
                        nodeItem.UpdateTreeViewItem();
                    }
                }
            }
        }

        /// <summary>
        /// Copies the SnapShotItems out of the active list, keeping their order.
        /// </summary>
        List<SnapShotItem> BuildSnapShotListFromTree()
        {
            var currentSnapshots = new List<SnapShotItem>();
            foreach (SnapShotItemTVI node in GetActiveSnapShotList())
            {
                currentSnapshots.Add(node.SnapShot);
            }
            return currentSnapshots;
        }
        /// <summary>
        /// Returns -1 when nothing is selected or when the selected node is not in the given list,
        /// for example when it sits under the other root.
        /// </summary>
        public int GetSelectedSnapShotIndex(BindingList<SnapShotItemTVI> snapShotItemList)
        {
            int index = -1;
            SnapShotItemTVI selectedNode = GetSelectedSnapShot();
            if (selectedNode != null)
            {
                index = snapShotItemList.IndexOf(selectedNode);
            }
            return index;
        }

        /// <summary>
        /// Remove-then-insert one slot earlier: [A, B, C] with B selected (index 1) becomes [B, A,
        /// C]. The moved node is reselected so the selection and the command states follow it.
        /// </summary>
        void MoveSelectedItemUp()
        {
            BindingList<SnapShotItemTVI> currentSnapshots = GetActiveSnapShotList();
            int index = GetSelectedSnapShotIndex(currentSnapshots);
            if (index > 0)
            {
                SnapShotItemTVI item = currentSnapshots[index];
                currentSnapshots.RemoveAt(index);
                currentSnapshots.Insert(index - 1, item);
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Remove-then-insert one slot later: [A, B, C] with B selected (index 1) becomes [A, C,
        /// B]. The last node is never moved.
        /// </summary>
        void MoveSelectedItemDown()
        {
            BindingList<SnapShotItemTVI> currentSnapshots = GetActiveSnapShotList();
            int index = GetSelectedSnapShotIndex(currentSnapshots);
            if (index >= 0 && index < (currentSnapshots.Count - 1))
            {
                SnapShotItemTVI item = currentSnapshots[index];
                currentSnapshots.RemoveAt(index);
                currentSnapshots.Insert(index + 1, item);
                item.IsSelected = true;
            }
        }

        void cmdToggleExpandCollapse_Clicked(object sender, RoutedEventArgs e)
        {
            ToggleSnapshotTreeViewExpansion();
        }

        /// <summary>
        /// Expands or collapses only the nodes under the snapshots root; the drill-down root is
        /// left as it is.
        /// </summary>
        void ToggleSnapshotTreeViewExpansion()
        {
            if (!_currentExpandedState)
            {
                AtlasUserControlHelper.SetTreeViewExpandedState(this.tviSnapShots.Items, true);
                _currentExpandedState = true;
            }
            else
            {
                AtlasUserControlHelper.SetTreeViewExpandedState(this.tviSnapShots.Items, false);
                _currentExpandedState = false;
            }
        }

    }

}
