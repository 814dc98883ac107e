/*
 * Enables the show-all action only while the data source model reports a valid connection, and
 * when run calls that model's show-all handler. Senders of any other type are ignored.
 */
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using System.Windows.Input;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.DataSourceCommand
{
    public class DataSourceViewShowAllCommand : CommandModel
    {
        public DataSourceViewShowAllCommand(string text) : base(text)
        {
                   
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlDataSource model = sender as AtlasUserContentControlDataSource;
            if (model != null)
            {
                e.CanExecute = model.DataConnectionValid;
            }
            // Handled is set for every sender, so the query stops routing here even when
            // CanExecute is left untouched.
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlDataSource model = sender as AtlasUserContentControlDataSource;
            if (model != null)
            {
                model.Event_View_ShowAll();
            }
        }
    }
}
