/*
 * Enables and runs a command that sets a report column's aggregation. The query handler enables it
 * only when the sender is a report column selection control whose selected node is a leaf,
 * directly under a ReportDetail node, holding an AX field column. The ALL aggregation also
 * requires that column's first field to be numeric. The handler also ticks the triggering menu
 * item when that item's aggregation equals the field's current one. Execute passes the parameter's
 * aggregation to SetAggregation for the selected node.
 */
using System;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.AtlasCommon;
using System.Windows.Controls;
namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput
{
    public class ReportOutputAggregateFieldCommand : CommandModel 
    {
        public ReportOutputAggregateFieldCommand(string text)
            : base(text)
        {
        }
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection ucScrColumnSelection = sender as AtlasUserContentControlReportColumnSelection;
            bool enable = false;
            CommandParameter parameter = e.Parameter as CommandParameter;
            Aggregation fieldAggregation = Aggregation.None;

            if (ucScrColumnSelection != null && ucScrColumnSelection.SelectedNode != null)
            {
                ReportTreeViewItem selectedNode = ucScrColumnSelection.SelectedNode;
                
                if (selectedNode.ReportNodeType == NodeType.LeafNode)
                {
                    
                    // The direct cast requires the leaf's Parent to be a ReportTreeViewItem, so
                    // any other parent type makes the cast throw.
                    if (((ReportTreeViewItem)selectedNode.Parent).ReportNodeType == NodeType.ReportDetail)
                    {
                        if( selectedNode.ReportColumn != null && selectedNode.ReportColumn.ColumnType ==  ColumnType.AXField )
                        {
                            // For example, a non-ALL aggregation on any AX field enables the
                            // command, while ALL enables it only if Fields[0].isNumeric() is true.
                            if ( parameter != null && ( (Aggregation)parameter.Parameter !=  Aggregation.ALL || ( selectedNode.ReportColumn.Fields[0].isNumeric() && (Aggregation)parameter.Parameter ==  Aggregation.ALL  ) ) )
                            {
                                    enable = true;
                                    if (parameter != null)
                                            fieldAggregation = ((CyriRen.Atlas40.AtlasCommon.Type.Field)selectedNode.ReportColumn.Fields[0]).Aggregation;
                            }
                        }
                    }
                }
            }
            // The check mark is set even when the command is disabled. In that case
            // fieldAggregation stays None, so only the menu item whose parameter is None ends up
            // checked. SourceTriggeringCommand must be a MenuItem or the cast throws.
            if(parameter!=null)
            {
                MenuItem miParameter = (MenuItem)parameter.SourceTriggeringCommand;
                miParameter.IsChecked = (Aggregation)parameter.Parameter == fieldAggregation;
            }
            e.CanExecute = enable;
            e.Handled = true;

        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection ucScrColumnSelection = sender as AtlasUserContentControlReportColumnSelection;

            if (ucScrColumnSelection != null && ucScrColumnSelection.SelectedNode != null)
            {
                CommandParameter parameter = e.Parameter as CommandParameter;

                if (parameter != null)
                {
                    ucScrColumnSelection.SetAggregation(ucScrColumnSelection.SelectedNode, (Aggregation)parameter.Parameter);
                }
            }
        }
    }
}
