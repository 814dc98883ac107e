/*
 * Enables a menu refresh on the data source control whenever its data connection is valid. When
 * run, it asks that control to refresh through Event_Menu_Refresh, using the same enablement rule
 * and handled flag as the other menu commands.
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
    public class DataSourceMenuRefreshCommand : CommandModel
    {
       public DataSourceMenuRefreshCommand(string text)
            : base(text)
        {

        }

      public override void OnQueryEnabled( object sender , System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
            AtlasUserContentControlDataSource myCount = sender as AtlasUserContentControlDataSource;

            if( myCount != null )
            {
                // Reads the connection flag on every query, so the command's enabled state follows
                // DataConnectionValid each time WPF asks again.
                e.CanExecute = myCount.DataConnectionValid ;
            }

            e.Handled = true ;
        }

        public override void OnExecute( object sender , System.Windows.Input.ExecutedRoutedEventArgs e )
        {
            AtlasUserContentControlDataSource myCount = sender as AtlasUserContentControlDataSource;
            myCount.Event_Menu_Refresh();
        }
    }
}
