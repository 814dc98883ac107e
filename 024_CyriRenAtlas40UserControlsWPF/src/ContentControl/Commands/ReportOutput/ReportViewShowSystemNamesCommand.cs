using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using System.Windows;
using System.Windows.Input;
using Mouse = System.Windows.Input.Mouse;
using System.Windows.Forms;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput
{
    /// <summary>
    /// A routed command that is always enabled. When run from a report column selection page, it
    /// reads the page's showSystemName check state and passes it to ToggleShowSystemName. Commands
    /// raised from any other sender do nothing.
    /// </summary>
    public class ReportViewShowSystemNamesCommand : CyriRen.Atlas40.AtlasCommon.UserInterface.CommandModel
    {       
        public const string QUERY_TYPE_PARAM = "QueryTypeParam";
        
        public ReportViewShowSystemNamesCommand(string text)
            : base(text)
        {
            
        }
        
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {            
            e.CanExecute = true;
            // Marking the query handled stops it from routing further, so no other handler can
            // disable the command.
            e.Handled = true;        
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection page = sender as AtlasUserContentControlReportColumnSelection;
            // The page reads its own check state and applies it, so the value is taken when the
            // command runs.
            if (page != null)
            {
                bool showSystemName = page.showSystemName.IsChecked;
                page.ToggleShowSystemName(showSystemName);
            }           
        }
    }


}
