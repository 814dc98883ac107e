/*
 * Routed-command handlers for a report column selection control. Each query handler decides
 * whether a sort or group command is available for the selected tree node, while each execute
 * handler asks the control to apply the change. Query handlers read the sender as the control and
 * inspect SelectedNode and its ReportColumn. They then set CanExecute and mark the event handled
 * so it routes no further. Execute handlers repeat the null checks and pass the work to the
 * control's ChangeSortOrder or GroupBy.
 */
using System;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput
{
    public class ReportOutputRemoveSortingCommand : CommandModel
    {
        public ReportOutputRemoveSortingCommand(string text) : base(text) { }

        /// <summary>
        /// Enabled only for a leaf node whose column already has a sort order, so removal is
        /// offered only when there is a sort to remove. For example, a leaf column sorted Ascending
        /// enables it, while a column with SortOrder.None or a non-leaf node disables it.
        /// </summary>
        public override void OnQueryEnabled(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection control  = sender as AtlasUserContentControlReportColumnSelection;
            if (control != null && control.SelectedNode != null &&
                control.SelectedNode.ReportNodeType == NodeType.LeafNode &&
               control.SelectedNode.ReportColumn.SortOrder != AtlasCommon.SortOrder.None)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        public override void OnExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection control = sender as AtlasUserContentControlReportColumnSelection;
            if (control != null && control.SelectedNode != null)
            {
                // Removing a sort means setting the order to None, through the same call the
                // ascending command makes with Ascending.
                control.ChangeSortOrder(control.SelectedNode, AtlasCommon.SortOrder.None);
            }
        }     

    }
    public class ReportOutputGroupByCommand : CommandModel
    {
        public ReportOutputGroupByCommand(string text) : base(text) { }

        /// <summary>
        /// Grouping is allowed only for a leaf node with a client-property-bound column whose first
        /// field has no aggregation and is not typed Real.
        /// </summary>
        public override void OnQueryEnabled(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection control = sender as AtlasUserContentControlReportColumnSelection;
            bool enabled = false;
            if (control != null && control.SelectedNode != null)
            {
                CyriRen.Atlas40.UserControlsWPF.Common.ReportTreeViewItem node = control.SelectedNode;
                AtlasCommon.Type.FieldOutputField field = node.ReportColumn != null && node.ReportColumn.Fields.Count > 0 ? node.ReportColumn.Fields[0] : null;
                // A field whose Type is null or empty counts as not Real, so it qualifies when its
                // Aggregation is None. A field typed "Real" leaves notReal false and the command
                // disabled, as does a column with no fields, where field is null.
                bool notReal = field != null && (((AtlasCommon.Type.Field)field).Aggregation == AtlasCommon.Aggregation.None &&
                    (!string.IsNullOrEmpty(field.Type) ? (!field.Type.Equals("Real")) : true));

                if (node.ReportNodeType == NodeType.LeafNode && node.ReportColumn != null &&
                    node.ReportColumn.ColumnType == AtlasCommon.ColumnType.ClientPropertyBound)
                {

                    if (notReal)
                    {
                        enabled = true;
                    }
                }
            }
            e.CanExecute = enabled;
            e.Handled = true;
        }

        public override void OnExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection control = sender as AtlasUserContentControlReportColumnSelection;
            if (control != null && control.SelectedNode != null)
            {
                // Passing true is what separates this command from the copy command below, which
                // calls GroupBy(false) on the same control.
                control.GroupBy(true);
            }
        }
    }
    /// <summary>
    /// Uses the group-by enablement rules unchanged and overrides only execution.
    /// </summary>
    public class ReportOutputCopyToGroupCommand : ReportOutputGroupByCommand
    {
        public ReportOutputCopyToGroupCommand(string text) : base(text) { }

        public override void OnExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection control = sender as AtlasUserContentControlReportColumnSelection;
            if (control != null && control.SelectedNode != null)
            {
                control.GroupBy(false);
            }
        }
    }
    public class ReportOutputAscendingCommand : CommandModel
    {
        public ReportOutputAscendingCommand(string text) : base(text) { }

        /// <summary>
        /// Any selected leaf node enables ascending sort, whatever its current order.
        /// </summary>
        public override void OnQueryEnabled(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection control = sender as AtlasUserContentControlReportColumnSelection;
            bool enabled = false;
            AtlasCommon.SortOrder sortOrder = AtlasCommon.SortOrder.None;
            if (control != null && control.SelectedNode != null && control.SelectedNode.ReportNodeType == NodeType.LeafNode)
            {
                sortOrder = control.SelectedNode.ReportColumn.SortOrder;                
                enabled = true;
            }

            // When a menu item is passed as the command parameter, its check mark shows whether
            // the column is already ascending. With no leaf selected, sortOrder stays None, so the
            // item is unchecked.
            if (e.Parameter is System.Windows.Controls.MenuItem)
            {
                ((System.Windows.Controls.MenuItem)e.Parameter).IsChecked =
                    sortOrder == AtlasCommon.SortOrder.Ascending;
            }
            e.CanExecute = enabled;
            e.Handled = true;
        }

        public override void OnExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection control = sender as AtlasUserContentControlReportColumnSelection;
            if (control != null && control.SelectedNode != null)
            {
                control.ChangeSortOrder(control.SelectedNode, AtlasCommon.SortOrder.Ascending);
            }
        }

    }
}
