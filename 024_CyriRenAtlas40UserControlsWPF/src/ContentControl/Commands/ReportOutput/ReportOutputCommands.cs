/*
 * Four menu commands for the report column-selection tree. Each enable check casts the sender to
 * the column-selection control, inspects the selected node's type, sets CanExecute and marks the
 * event handled. Each execute handler repeats the sender and selection checks and then calls a
 * method on that control. The commands keep no state of their own, so everything they read or
 * change lives on the control and its selected node.
 */
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput
{
    #region descending
    /// <summary>
    /// Sorts the selected column descending, and ticks its menu item when that column is already
    /// descending.
    /// </summary>
    public class ReportOutputDescendingCommand : CommandModel
    {
        public ReportOutputDescendingCommand(string text)
            : base(text)
        {
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection columns = sender as AtlasUserContentControlReportColumnSelection;
            bool canExecute = false;
            // Defaults to Ascending so the menu item shows unchecked whenever no leaf column is
            // selected.
            AtlasCommon.SortOrder sortOrder = AtlasCommon.SortOrder.Ascending;

            if (columns != null && columns.SelectedNode != null)
            {
                // Only leaf nodes carry a report column whose sort order is read here.
                if (columns.SelectedNode.ReportNodeType == NodeType.LeafNode)
                {
                    sortOrder = columns.SelectedNode.ReportColumn.SortOrder;
                    canExecute = true;
                }
            }

            // The command parameter may be the menu item itself; if so its check mark mirrors the
            // current sort, e.g. a leaf with SortOrder Descending shows checked and anything else
            // shows unchecked.
            MenuItem mi = e.Parameter as MenuItem;
            if (mi != null)
            {
                mi.IsChecked = (sortOrder == AtlasCommon.SortOrder.Descending);
            }

            e.CanExecute = canExecute;
            // Marking the event handled stops the routed query from travelling on to other
            // handlers once the decision is made.
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection columns = sender as AtlasUserContentControlReportColumnSelection;
            if (columns != null && columns.SelectedNode != null)
            {
                // No node-type check here; the leaf-only rule is applied by OnQueryEnabled.
                columns.ChangeSortOrder(columns.SelectedNode, AtlasCommon.SortOrder.Descending);
            }
        }
    }
    #endregion

    #region addremovefield
    public class ReportOutputAddRemoveFieldCommand : CommandModel
    {
        public ReportOutputAddRemoveFieldCommand(string text)
            : base(text)
        {
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection columns = sender as AtlasUserContentControlReportColumnSelection;

            bool canExecute = false;
            if (columns != null && columns.SelectedNode != null)
            {
                Common.ReportTreeViewItem node = columns.SelectedNode as Common.ReportTreeViewItem;

                // Fields can be added or removed on leaf columns, the detail section and groups;
                // any other node type leaves the command disabled.
                if ((node.ReportNodeType == NodeType.LeafNode) ||
                    (node.ReportNodeType == NodeType.ReportDetail) ||
                    (node.ReportNodeType == NodeType.ReportGroup))
                {
                    canExecute = true;
                }
            }

            e.CanExecute = canExecute;
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection columns = sender as AtlasUserContentControlReportColumnSelection;
            if (columns != null && columns.SelectedNode != null)
            {
                columns.AddRemoveField();
            }
        }
    }
    #endregion

    #region properties
    public class ReportOutputPropertiesCommand : CommandModel
    {
        public ReportOutputPropertiesCommand(string text)
            : base(text)
        {
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection columns = sender as AtlasUserContentControlReportColumnSelection;
            bool canExecute = false;
            if (columns != null && columns.SelectedNode != null)
            {
                Common.ReportTreeViewItem node = columns.SelectedNode as Common.ReportTreeViewItem;
                // Enabled for the seven node types that OnExecute sends to a properties action;
                // any other type, such as ReportDetail or ColumnBasis, stays disabled.
                if ((node.ReportNodeType == NodeType.LeafNode) ||
                    // Properties on report title totals
                    (node.ReportNodeType == NodeType.ReportTitle) ||
                    (node.ReportNodeType == NodeType.ColumnBasisChild) ||
                    (node.ReportNodeType == NodeType.ReportTotal) ||
                    (node.ReportNodeType == NodeType.ReportGroupTotal) ||
                    (node.ReportNodeType == NodeType.ReportGroup) ||
                    (node.ReportNodeType == NodeType.Managed))
                {
                    canExecute = true;
                }
            }

            e.CanExecute = canExecute;
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection columns = sender as AtlasUserContentControlReportColumnSelection;
            if (columns != null && columns.SelectedNode != null)
            {
                // Dispatches on node type: LeafNode, ColumnBasisChild and Managed open column
                // properties, ReportTitle opens report properties, both total types go to the
                // report-total handler with the original sender and arguments, and ReportGroup
                // opens group properties; the listed excluded types and any unlisted type do
                // nothing.
                switch (columns.SelectedNode.ReportNodeType)
                {
                    // Not for these node types.
                    case NodeType.ReportDetail:
                    case NodeType.CrossTabReportTotal:
                    case NodeType.CrossTabReportGroupTotal:
                    case NodeType.NewGroup:
                    case NodeType.ColumnBasis:
                        break;
                    // Properties on column titles
                    case NodeType.LeafNode:
                    case NodeType.ColumnBasisChild:
                        columns.ColumnProperties(columns.SelectedNode);
                        break;
                    // Properties on report title
                    case NodeType.ReportTitle:
                        columns.ReportProperties();
                        break;
                    case NodeType.ReportTotal:
                        columns.ModifyReportTotal_Clicked(sender, e);
                        break;
                    case NodeType.ReportGroupTotal:
                        columns.ModifyReportTotal_Clicked(sender, e);
                        break;
                    case NodeType.Managed:
                        columns.ColumnProperties(columns.SelectedNode);
                        break;
                    // Properties on group node
                    case NodeType.ReportGroup:
                        columns.GroupProperties(columns.SelectedNode);
                        break;
                }
            }
        }
    }
    #endregion

    #region restorebutton
     /// <summary>
     /// Restores the selected leaf or managed column, and shows the restore button only while that
     /// column has something to restore.
     /// </summary>
     public class RestoreButtonCommand : CommandModel
    {
        public RestoreButtonCommand(string text)
            : base(text)
        {
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection columns = sender as AtlasUserContentControlReportColumnSelection;
            bool canExecute = false;
            if (columns != null && columns.SelectedNode != null)
            {
                Common.ReportTreeViewItem node = columns.SelectedNode as Common.ReportTreeViewItem;
                if (node.ReportNodeType == NodeType.LeafNode || node.ReportNodeType == NodeType.Managed)
                {
                    // A non-null UndoText marks the node as restorable, so this check also drives
                    // the restore button's visibility each time the command is re-queried; for
                    // other node types or no selection the button's visibility is left as it was.
                    if (node.UndoText != null)
                    {
                        canExecute = true;
                        columns.restoreButton.Visibility = global::System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        columns.restoreButton.Visibility = global::System.Windows.Visibility.Collapsed;
                    }
                }
            }

            e.CanExecute = canExecute;
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection columns = sender as AtlasUserContentControlReportColumnSelection;
            if (columns != null && columns.SelectedNode != null)
            {
                columns.RestoreNode();
            }
        }
    }
    #endregion restorebutton
}
