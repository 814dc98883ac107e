/*
 * Defines a routed command for the report column selection control that opens the properties of
 * the selected column node. OnQueryEnabled enables the command only when the sender is that
 * control, a node is selected, and the node is a LeafNode, Managed or ColumnBasisChild. OnExecute
 * then passes the selected node to the control's ColumnProperties.
 */
using System.Windows.Input;
using System.Windows;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput
{
    public class ReportOutputColumnPropertiesCommand : CommandModel
    {

        #region Constructor
        public ReportOutputColumnPropertiesCommand(string text)
            : base(text)
        {
        }

        #endregion

        #region Event Handlers

        public override void OnQueryEnabled(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Any other sender gives null here and leaves the command disabled.
            AtlasUserContentControlReportColumnSelection control = sender as AtlasUserContentControlReportColumnSelection;

            bool enabledState = false;
 
            if (control != null)
            {
                if (control.SelectedNode != null)
                {
                    ReportTreeViewItem selectedReportTreeNode = control.SelectedNode;
                    // Every other node type, such as a parent grouping node, keeps the command
                    // disabled.
                    if ((selectedReportTreeNode.ReportNodeType == NodeType.LeafNode) || (selectedReportTreeNode.ReportNodeType == NodeType.Managed) || (selectedReportTreeNode.ReportNodeType == NodeType.ColumnBasisChild))
                    {
                        enabledState = true;
                    }
                }
            }
        
            //set the command state to the menu item.
            e.CanExecute = enabledState;           
            // Marking the query handled stops it from routing further, so no other handler
            // overrides this state.
            e.Handled = true;

        }
   

        public override void OnExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {

            AtlasUserContentControlReportColumnSelection control = sender as AtlasUserContentControlReportColumnSelection;

            if (control != null)
            {
                if (control.SelectedNode != null)
                {
                    // The node type is not rechecked here; only the query step filters it.
                    control.ColumnProperties(control.SelectedNode);
                }
            }

        }
        #endregion
    }
}
