/*
 * Ties a menu export command to the data source control. It is enabled only while the control
 * reports a valid data connection, and running it calls the control's Event_Menu_Export with no
 * arguments.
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
    public class DataSourceMenuExportCommand : CommandModel
    {
       public DataSourceMenuExportCommand(string text)
            : base(text)
        {

        }

      public override void OnQueryEnabled( object sender , System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
            AtlasUserContentControlDataSource myCount = sender as AtlasUserContentControlDataSource ;

            if( myCount != null )
            {
                e.CanExecute = myCount.DataConnectionValid ;
            }

            // Set unconditionally, so when the sender is not the data source control CanExecute
            // stays at WPF's default false and the command shows as disabled.
            e.Handled = true ;
        }

        public override void OnExecute( object sender , System.Windows.Input.ExecutedRoutedEventArgs e )
        {
            AtlasUserContentControlDataSource myCount = sender as AtlasUserContentControlDataSource ;
            myCount.Event_Menu_Export() ;
        }
    }
}
