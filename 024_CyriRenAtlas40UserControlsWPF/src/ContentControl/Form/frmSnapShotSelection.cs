/*
 * Lets the user choose which saved snapshots of the host's selected data connection to use. They
 * are shown in a tree grouped by location (private or shared), then by query type, each with a
 * check box. The constructor seeds _selected with the current snapshots, builds the tree and
 * checks their nodes. From then on every check or uncheck passes through SnapShot_CheckedChanged,
 * which keeps _selected within the limit set by mode. OK hands a copy of _selected, in selection
 * order, to the apply callback; Cancel closes without calling it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// Applies the snapshots chosen in the snapshot selection dialog, in the order shown.
    /// </summary>
    public delegate void frmSnapShotSelectionApply(List<SnapShotItem> selectedSnapShots);

    /// <summary>
    /// Interaction logic for frmSnapShotSelection.xaml: the saved snapshots of the data connection,
    /// by location and query type, each with a check box. Up to mode of them can be chosen (1 for
    /// the default drill-down, where checking one unchecks the other).
    /// </summary>
    public partial class frmSnapShotSelection : frmBase
    {
        /// <summary>
        /// Display texts as public static fields. STR_SELECT_UP_TO takes the limit as {0}.
        /// </summary>
        public static string STR_TITLE = "Snapshots";
        public static string STR_PRIVATE = "Private";
        public static string STR_SHARED = "Shared";
        public static string STR_SELECT_UP_TO = "Select up to {0} snapshots.";
        public static string STR_SELECT_ONE = "Select one snapshot.";

        /// <summary>
        /// The most snapshots that can be chosen. A value of 1 makes checking one snapshot uncheck
        /// all the others.
        /// </summary>
        private readonly int _mode;
        /// <summary>
        /// Called on OK with the chosen snapshots. When it is null, OK only closes.
        /// </summary>
        private readonly frmSnapShotSelectionApply _apply;
        // The chosen snapshots: the current ones first, in their order, then those checked here.
        private readonly List<SnapShotItem> _selected = new List<SnapShotItem>();
        /// <summary>
        /// Every snapshot node across all groups, used to find and uncheck nodes anywhere in the
        /// tree.
        /// </summary>
        private readonly List<SnapShotItemTVI> _nodes = new List<SnapShotItemTVI>();

        /// <summary>
        /// Here _mode stays 0 and no tree is built.
        /// </summary>
        public frmSnapShotSelection()
        {
            InitializeComponent();
        }

        public frmSnapShotSelection(AtlasUserControlBase host, List<SnapShotItem> currentSnapShots, int mode, frmSnapShotSelectionApply apply)
            : base(host)
        {
            InitializeComponent();
            Location();
            _mode = mode;
            _apply = apply;
            // Current snapshots count toward the limit from the start.
            _selected.AddRange(currentSnapShots);
            // For example, mode 3 shows "Select up to 3 snapshots.".
            lblSelection.Text = mode == 1 ? STR_SELECT_ONE : string.Format(STR_SELECT_UP_TO, mode);
            PopulateTree(host, currentSnapShots);
        }

        /// <summary>
        /// A current snapshot keeps its own item (with its additional ranges); one that is no
        /// longer saved is listed as well, so it can be unchecked.
        /// </summary>
        private void PopulateTree(AtlasUserControlBase host, List<SnapShotItem> currentSnapShots)
        {
            // Location, then query type, then snapshots; filled by Add.
            var snapShots = new Dictionary<Dataview.SnapshotLocation, Dictionary<QueryType, List<SnapShotItem>>>();
            // Current snapshots that matched a saved query, so they are not listed twice.
            var listed = new List<SnapShotItem>();
            var library = new Dictionary<Dataview.SnapshotLocation, Dictionary<QueryType, List<Query>>>();
            try
            {
                // When loading fails, the library stays empty.
                library = AtlasUserControlIO.LoadSnapshotQueries(host, host.DataConnectionSelected);
            }
            catch (Exception ex)
            {
                // Only the current snapshots are listed then.
                AtlasEventLog.Write(ex);
            }
            foreach (var location in library)
            {
                foreach (var group in location.Value)
                {
                    foreach (Query query in group.Value)
                    {
                        var item = new SnapShotItem(query, location.Key);
                        // A saved query equal to a current snapshot is shown through the current
                        // item, which keeps its additional ranges and its object identity.
                        SnapShotItem current = currentSnapShots.Find(s => s.IsEqual(item));
                        Add(snapShots, current ?? item);
                        if (current != null)
                        {
                            listed.Add(current);
                        }
                    }
                }
            }
            // Current snapshots that matched no saved query go into their own location and type
            // group.
            foreach (SnapShotItem current in currentSnapShots)
            {
                if (!listed.Contains(current))
                {
                    Add(snapShots, current);
                }
            }

            trvSnapShots.Items.Clear();
            foreach (var location in snapShots)
            {
                // The heading is Shared for shared snapshots and Private for any other location.
                var locationNode = new TreeViewItem { Header = location.Key == Dataview.SnapshotLocation.Shared ? STR_SHARED : STR_PRIVATE, IsExpanded = true };
                foreach (var group in location.Value)
                {
                    // The query type heading carries an image keyed by the type's name.
                    var typeNode = new TreeViewItem { Header = AtlasUserControlHelper.ImageText(group.Key.ToString(), ClientHelper.GetQueryTypeLabel(group.Key)), IsExpanded = true };
                    foreach (SnapShotItem snapShot in group.Value)
                    {
                        // The handler is passed in so the node's check box reports its changes.
                        SnapShotItemTVI node = SnapShotItemTVI.CreateNode_Snapshot(snapShot, SnapShot_CheckedChanged);
                        _nodes.Add(node);
                        typeNode.Items.Add(node);
                    }
                    locationNode.Items.Add(typeNode);
                }
                trvSnapShots.Items.Add(locationNode);
            }

            // Checking a current snapshot finds it already chosen, so its order is kept.
            foreach (SnapShotItemTVI node in _nodes)
            {
                // Matched by IsEqual, not by reference.
                if (_selected.Exists(s => s.IsEqual(node.SnapShot)))
                {
                    // In mode 1 with several current snapshots, this does not uncheck the others,
                    // because the handler returns before the mode 1 branch.
                    AtlasUserControlHelper.ExtractHeaderCheckBox(node).IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Groups a snapshot by its location and then by its query's type, creating the inner
        /// dictionary and list on first use.
        /// </summary>
        private static void Add(Dictionary<Dataview.SnapshotLocation, Dictionary<QueryType, List<SnapShotItem>>> snapShots, SnapShotItem snapShot)
        {
            QueryType queryType = snapShot.GetSnapshotQuery().QueryType;
            Dictionary<QueryType, List<SnapShotItem>> groups;
            if (!snapShots.TryGetValue(snapShot.Location, out groups))
            {
                groups = new Dictionary<QueryType, List<SnapShotItem>>();
                snapShots.Add(snapShot.Location, groups);
            }
            List<SnapShotItem> list;
            if (!groups.TryGetValue(queryType, out list))
            {
                list = new List<SnapShotItem>();
                groups.Add(queryType, list);
            }
            list.Add(snapShot);
        }

        private void SnapShot_CheckedChanged(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            // The sender is the node's header check box, and the node is found from it.
            var node = (SnapShotItemTVI)AtlasUserControlHelper.ExtractTreeViewItem(checkBox);
            // Position in _selected, or -1 when the snapshot is not chosen.
            int index = _selected.FindIndex(s => s.IsEqual(node.SnapShot));

            if (checkBox.IsChecked == true)
            {
                if (index >= 0)
                {
                    // The snapshot is already chosen (for example, by PopulateTree), so nothing
                    // changes.
                    return;
                }
                if (_mode == 1)
                {
                    // Unchecking the others removes them from the selection.
                    foreach (SnapShotItemTVI other in _nodes)
                    {
                        if (other != node)
                        {
                            // Each check box set to false runs this handler again through its
                            // unchecked branch. Boxes that are already unchecked raise nothing.
                            AtlasUserControlHelper.ExtractHeaderCheckBox(other).IsChecked = false;
                        }
                    }
                }
                else if (_selected.Count >= _mode)
                {
                    // The limit is reached, so the check is undone. The uncheck re-enters this
                    // handler, finds index -1 and does nothing. For example, with mode 3 and three
                    // chosen, a fourth is refused.
                    checkBox.IsChecked = false;
                    MessageBox.Show(string.Format(STR_SELECT_UP_TO, _mode), STR_TITLE, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // Appended last, so it is applied after the snapshots chosen earlier.
                _selected.Add(node.SnapShot);
            }
            else if (index >= 0)
            {
                // The snapshot is removed wherever it stands; the rest keep their order.
                _selected.RemoveAt(index);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (_apply != null)
            {
                // Passes a copy, so the callback gets its own list.
                _apply(new List<SnapShotItem>(_selected));
            }
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is applied.
            Close();
        }
    }
}
