/*
 * Routed command that moves a DrillDownGrid forward one page, enabled only while the grid's query
 * reports a next page.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public class DrillDownNextPageCommand : CommandModel
    {
        public DrillDownNextPageCommand(string text)
            : base(text)
        {
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // The cast assumes the command is bound on a DrillDownGrid; any other sender type
            // throws here.
            e.CanExecute = ((DrillDownGrid)sender).DrillDownQuery.HasNextPage;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            ((DrillDownGrid)sender).NextPage();
        }
    }
}
