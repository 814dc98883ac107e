/*
 * Base command for group nodes in the report column tree. It is enabled only when the sender is a
 * report column selection control whose selected node is a ReportGroup. Its execute does nothing,
 * so subclasses supply the action.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.AtlasCommon;
using System.Windows.Controls;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput
{
    public class ReportOutputGroupBaseCommand : CommandModel
    {
        public ReportOutputGroupBaseCommand(string text)
            : base(text)
        {
        }
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection ucScrColumnSelection = sender as AtlasUserContentControlReportColumnSelection;
            bool enable = false;

            if (ucScrColumnSelection != null && ucScrColumnSelection.SelectedNode != null)
            {
                ReportTreeViewItem selectedNode = ucScrColumnSelection.SelectedNode;
                
                if (selectedNode.ReportNodeType == NodeType.ReportGroup)
                {
                    enable = true;
                }
            }
            e.CanExecute = enable;
            // Marking the query handled stops it from routing further once this command has
            // decided.
            e.Handled = true;

        }

        /// <summary>
        /// This is empty here, so running this class itself has no effect.
        /// </summary>
        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
        }

    }
}
