/*
 * Provides two routed commands for report column selection controls, each judging enablement from
 * the control's currently selected tree item. The move command is enabled for leaf, managed and
 * report-group nodes. It sends leaf and managed nodes to MoveField and other nodes to MoveGroup,
 * along with a boolean command parameter. The add-column-basis command is enabled only for a leaf
 * node that holds an AX field which is not a numeric Real. It then calls AddColumnBasis on a
 * cross-tab selection control.
 */
using System;
using System.Windows.Input;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasClientServiceApp;
using CyriRen.Atlas40.UserControlsWPF.Common;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput
{
    public class ReportOutputMoveNodeCommand : CommandModel
    {
        public ReportOutputMoveNodeCommand()
        {
        }

        public ReportOutputMoveNodeCommand(string text) : base(text)
        {
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection userControl = sender as AtlasUserContentControlReportColumnSelection;
            bool enabled = false;

            if (userControl != null && userControl.SelectedNode != null)
            {
                ReportTreeViewItem item = userControl.SelectedNode;
                if (item.ReportNodeType == NodeType.LeafNode || item.ReportNodeType == NodeType.ReportGroup || item.ReportNodeType == NodeType.Managed)
                {
                    enabled = true;
                }
            }

            e.CanExecute = enabled;
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection userControl = sender as AtlasUserContentControlReportColumnSelection;

            if (userControl != null && userControl.SelectedNode != null)
            {
                ReportTreeViewItem item = userControl.SelectedNode;
                // The command parameter is cast straight to bool, so callers must pass a boxed
                // boolean. Null or any other type throws here.
                bool isDateLevel = (bool)e.Parameter;
                if (item.ReportNodeType == NodeType.LeafNode || item.ReportNodeType == NodeType.Managed)
                {
                    userControl.MoveField(isDateLevel, item);
                }
                else 
                {
                    // With the enablement check, this branch receives ReportGroup nodes. OnExecute
                    // does not recheck the type itself, so any node type other than leaf or
                    // managed also lands here.
                    userControl.MoveGroup(isDateLevel, item);
                }
            }
        }
    }

    public class ReportOutputAddColumnBasisCommand : CommandModel
    {
        public ReportOutputAddColumnBasisCommand(string text) : base(text)
        {
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlCrossTabColumnSelection userControl = sender as AtlasUserContentControlCrossTabColumnSelection;
            bool enabled = false;

            if (userControl != null && userControl.SelectedNode != null)
            {
                ReportTreeViewItem item = userControl.SelectedNode;

                if (item.ReportNodeType == NodeType.LeafNode && item.ReportColumn != null && item.ReportColumn.ColumnType == ColumnType.AXField)
                {
                    // Only the first entry of Fields is inspected, so it assumes the column has at
                    // least one field.
                    FieldOutputField field = item.ReportColumn.Fields[0];

                    // This is false only when the field is numeric and its Type is "Real". For
                    // example, a text field gives true, a numeric "Integer" field gives true, and
                    // a numeric "Real" field gives false.
                    bool boolTextOrTextArea = (!field.isNumeric() || !field.Type.Equals("Real"));

                    if(boolTextOrTextArea)
                        enabled = true;
                }
            }

            e.CanExecute = enabled;
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlCrossTabColumnSelection userControl = sender as AtlasUserContentControlCrossTabColumnSelection;

            // Execution rechecks only the control type and selection, not the node or field
            // conditions that enabled it.
            if (userControl != null && userControl.SelectedNode != null)
                userControl.AddColumnBasis();
        }
    }
}
