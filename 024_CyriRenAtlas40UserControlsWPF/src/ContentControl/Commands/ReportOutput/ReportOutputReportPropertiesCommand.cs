/*
 * Runs from a report column selection control: when that control has a selected node it opens the
 * control's report properties; any other sender, or no selection, does nothing.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput
{
    public class ReportOutputReportPropertiesCommand : CommandModel
    {
        public ReportOutputReportPropertiesCommand(string text) : base(text) { }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection ac = sender as AtlasUserContentControlReportColumnSelection;
            if (ac != null && ac.SelectedNode != null)
            {
                ac.ReportProperties();
            }
        }
    }
}
