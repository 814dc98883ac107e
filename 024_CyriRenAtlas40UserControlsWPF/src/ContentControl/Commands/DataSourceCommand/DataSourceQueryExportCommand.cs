/*
 * Exports the saved query focused in the data source control's tree. The command is enabled with a
 * valid connection and a focused SavedQueryTVI. When run, it passes that item to
 * Event_Query_Export.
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
    public class DataSourceQueryExportCommand : CommandModel
    {
       public DataSourceQueryExportCommand(string text)
            : base(text)
        {

        }

      public override void OnQueryEnabled( object sender , System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
            AtlasUserContentControlDataSource myCount = sender as AtlasUserContentControlDataSource;

            if( myCount != null )
            {
                e.CanExecute = ( myCount.DataConnectionValid ) && ( myCount.FocusedTreeViewItem is SavedQueryTVI );
            }

            e.Handled = true ;
        }

        public override void OnExecute( object sender , System.Windows.Input.ExecutedRoutedEventArgs e )
        {
            AtlasUserContentControlDataSource myCount = sender as AtlasUserContentControlDataSource;
            // The as-cast yields null rather than throwing if the focused item is no longer a
            // SavedQueryTVI, so Event_Query_Export may receive null.
            myCount.Event_Query_Export(myCount.FocusedTreeViewItem as SavedQueryTVI);
        }
    }
}
