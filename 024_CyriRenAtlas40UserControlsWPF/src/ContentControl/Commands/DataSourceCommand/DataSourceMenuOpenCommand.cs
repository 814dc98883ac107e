/*
 * Routes a menu open command to the data source control. It is enabled while DataConnectionValid
 * is true, and when invoked it runs Event_Menu_Open on that control.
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
    public class DataSourceMenuOpenCommand : CommandModel
    {
       public DataSourceMenuOpenCommand(string text)
            : base(text)
        {

        }

      public override void OnQueryEnabled( object sender , System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
            AtlasUserContentControlDataSource myCount = sender as AtlasUserContentControlDataSource ;

            if( myCount != null )
            {
                // Only a data source sender can enable the command; for any other sender
                // CanExecute is left false, and setting Handled below still ends the routing.
                e.CanExecute = myCount.DataConnectionValid ;
            }

            e.Handled = true ;
        }

        public override void OnExecute( object sender , System.Windows.Input.ExecutedRoutedEventArgs e )
        {
            AtlasUserContentControlDataSource myCount = sender as AtlasUserContentControlDataSource;
            myCount.Event_Menu_Open();
        }
    }
}
