/*
 * Mirror of the next-page command: it steps a DrillDownGrid back one page and stays enabled only
 * while the grid's query has a previous page.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public class DrillDownPreviousPageCommand : CommandModel
    {
        public DrillDownPreviousPageCommand(string text)
            : base(text)
        {
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // As in the next-page command, the sender must be the DrillDownGrid itself.
            e.CanExecute = ((DrillDownGrid)sender).DrillDownQuery.HasPreviousPage;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            ((DrillDownGrid)sender).PreviousPage();
        }
    }
}
