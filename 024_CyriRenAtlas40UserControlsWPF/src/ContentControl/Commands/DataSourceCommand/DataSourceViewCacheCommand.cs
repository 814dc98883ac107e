/*
 * Enables the view-cache action only while the data source model reports a valid data connection,
 * and when run calls that model's cache-view handler. Senders that are not the data source model
 * are ignored.
 */
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using System.Windows.Input;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.DataSourceCommand
{
    public class DataSourceViewCacheCommand : CommandModel
    {
        public DataSourceViewCacheCommand(string text) : base(text)
        {
                   
        }

        public override void OnQueryEnabled(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlDataSource model = sender as AtlasUserContentControlDataSource;
            if (model != null)
            {
                e.CanExecute = model.DataConnectionValid;
            }
            // Handled is set even when the sender is some other type, which stops the query from
            // routing further while CanExecute keeps its prior value.
            e.Handled = true;
        }

        public override void OnExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlDataSource model = sender as AtlasUserContentControlDataSource;
            if (model != null)
            {
                model.Event_View_Cache();
            }
        }
    }
}
