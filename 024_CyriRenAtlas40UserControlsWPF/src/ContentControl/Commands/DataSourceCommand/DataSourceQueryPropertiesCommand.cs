/*
 * Opens properties for the focused saved query through the data source control's
 * Event_Query_Properties. It is enabled only with a valid connection and a SavedQueryTVI in focus.
 */
using System.Windows;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface ;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Core40 = Microsoft.Office.Core;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.DataSourceCommand
{
    public class DataSourceQueryPropertiesCommand : CommandModel
    {
       public DataSourceQueryPropertiesCommand(string text)
            : base(text)
        {

        }

      public override void OnQueryEnabled( object sender , System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
            AtlasUserContentControlDataSource myCount = sender as AtlasUserContentControlDataSource;

            // Starting from false and always assigning CanExecute makes the disabled state
            // explicit for non-data-source senders, instead of relying on the event's default.
            bool bEnable = false;
            if( myCount != null )
            {
                bEnable = ( myCount.DataConnectionValid ) && ( myCount.FocusedTreeViewItem is SavedQueryTVI );
            }

            e.CanExecute = bEnable;
            e.Handled = true ;
        }

        public override void OnExecute( object sender , System.Windows.Input.ExecutedRoutedEventArgs e )
        {
            AtlasUserContentControlDataSource myCount = sender as AtlasUserContentControlDataSource;
            // No item is passed; Event_Query_Properties is left to find the focused query on the
            // control itself.
            myCount.Event_Query_Properties();
        }
    }
}
