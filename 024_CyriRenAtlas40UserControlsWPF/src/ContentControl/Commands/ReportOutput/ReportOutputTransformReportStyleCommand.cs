/*
 * Implements a command that switches a report column selection control to another query type.
 * While the command's enabled state is queried, the triggering menu item is checked only when the
 * QueryType in its CommandParameter matches the control's current HostQueryType. On execution,
 * that QueryType is passed to PerformQueryTransformation.
 */
using System.Windows.Input;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput
{
    public class ReportOutputTransformReportStyleCommand : CommandModel
    {
        public const string QUERY_TYPE_PARAM = "QueryTypeParam";

        public ReportOutputTransformReportStyleCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection rs = sender as AtlasUserContentControlReportColumnSelection;
            CommandParameter param = e.Parameter as CommandParameter;

            //Check the menu item of the style the report currently uses
            if (rs != null && param != null)
            {
                //Get the menu item
                MenuItem item = (MenuItem)param.SourceTriggeringCommand;
                // For example, if the control's HostQueryType equals this menu item's QueryType,
                // the item is checked; every other style item evaluates false and is unchecked.
                item.IsChecked = (QueryType)param.Parameter == rs.HostQueryType;
            }

            // The command is enabled even when the sender or parameter does not match the expected
            // types.
            e.CanExecute = true;
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlReportColumnSelection rs = sender as AtlasUserContentControlReportColumnSelection;

            if (rs != null)
            {
                // Assumes the parameter is a CommandParameter holding a QueryType, the same shape
                // used when the enabled state is queried.
                rs.PerformQueryTransformation((QueryType)((CommandParameter)e.Parameter).Parameter);
            }
        }
    }
}
