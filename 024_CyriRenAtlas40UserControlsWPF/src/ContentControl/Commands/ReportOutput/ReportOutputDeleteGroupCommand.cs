/*
 * Command that, when run from a report column selection control with a node selected, deletes the
 * group header for that node.
 */
using System.Windows;
using System.Windows.Input;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput
{
    public class ReportOutputDeleteGroupCommand : ReportOutputGroupBaseCommand
    {
        public ReportOutputDeleteGroupCommand(string text) : base(text) { }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection columnSelection =
                sender as AtlasUserContentControlReportColumnSelection;

            // The as-cast yields null for any other sender, so in that case, or when nothing is
            // selected, the command does nothing.
            if (columnSelection != null && columnSelection.SelectedNode != null)
            {
                columnSelection.DeleteGroupHeader(columnSelection.SelectedNode);
            }
        }
    }
}
