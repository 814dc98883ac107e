/*
 * Allows sorting by system name only while the data source model reports a valid data connection,
 * and on execution calls that model's sort-by-system-name handler. Other senders are ignored.
 */
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using System.Windows.Input;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.DataSourceCommand
{
    public class DataSourceViewSortBySystemNameCommand : CommandModel
    {
        public DataSourceViewSortBySystemNameCommand(string text) : base(text)
        {
                   
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlDataSource model = sender as AtlasUserContentControlDataSource;
            if (model != null)
            {
                e.CanExecute = model.DataConnectionValid;
            }
            // Handled is always set, so the query goes no further along the route. For other
            // senders, CanExecute is not assigned.
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlDataSource model = sender as AtlasUserContentControlDataSource;
            if (model != null)
            {
                model.Event_View_SortBySystemName();
            }
        }
    }
}
