using System.Windows;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.Exceptions;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput
{
    /// <summary>
    /// Command that moves the fields picked in a report column selection into the report's detail
    /// section. Enabling is left to the base class.
    /// </summary>
    public class ReportOutputMoveFieldsToReportDetailCommand : ReportOutputGroupBaseCommand
    {
        /// <summary> 
        /// Initializes a new instance of a <see cref="ReportOutputMoveFieldsToReportDetailCommand"/> class. 
        /// </summary>
        public ReportOutputMoveFieldsToReportDetailCommand(string text) : base(text)
        {
        }

        /// <summary> 
        /// Handles the execution of a command 
        /// </summary> 
        /// <param name="sender">The CommandManager for command.</param> 
        /// <param name="e">Event arguments for executed command routed event.</param>
        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Runs only when the sender is a column selection control with a selected node; any
            // other sender, or no selection, makes the command do nothing rather than throw.
            if ((sender as AtlasUserContentControlReportColumnSelection) != null &&
                (sender as AtlasUserContentControlReportColumnSelection).SelectedNode != null)
            {
                (sender as AtlasUserContentControlReportColumnSelection).MoveFieldsToReportDetail();
            }
        }
    }
}
