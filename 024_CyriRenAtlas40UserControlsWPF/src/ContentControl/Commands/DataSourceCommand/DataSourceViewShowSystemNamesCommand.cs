/*
 * Lets the show-system-names action run only when the data source model has a valid data
 * connection, and on execution calls that model's show-system-name handler. A sender of any other
 * type does nothing.
 */
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using System.Windows.Input;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.DataSourceCommand
{
    public class DataSourceViewShowSystemNamesCommand : CommandModel
    {        
        public DataSourceViewShowSystemNamesCommand(string text) : base(text)
        {
                   
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlDataSource model = sender as AtlasUserContentControlDataSource;
            if (model != null)
            {
                e.CanExecute = model.DataConnectionValid;
            }
            // Marking the event handled ends routing here. For a sender that is not the data
            // source model, CanExecute keeps whatever value it already had.
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlDataSource model = sender as AtlasUserContentControlDataSource;
            if (model != null)
            {
                model.Event_View_ShowSystemName();
            }
        }
    }
}
