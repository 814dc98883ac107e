/*
 * Opens the group properties for the selected group node. Enablement comes from
 * ReportOutputGroupBaseCommand, which limits it to ReportGroup nodes. Execute passes the selected
 * node to GroupProperties on the sending control.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.AtlasCommon;
using System.Windows.Controls;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput
{
    public class ReportOutputGroupPropertiesCommand : ReportOutputGroupBaseCommand 
    {
        public ReportOutputGroupPropertiesCommand(string text)
            : base(text)
        {
        }
        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection ucScrColumnSelection = sender as AtlasUserContentControlReportColumnSelection;

            if (ucScrColumnSelection != null && ucScrColumnSelection.SelectedNode != null)
            {
                ucScrColumnSelection.GroupProperties(ucScrColumnSelection.SelectedNode);
            }
        }
    }
}
