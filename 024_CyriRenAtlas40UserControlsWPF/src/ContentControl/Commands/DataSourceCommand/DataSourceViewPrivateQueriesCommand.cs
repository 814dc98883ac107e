/*
 * Switches the data source control to its private-queries view through Event_View_PrivateQueries.
 * It is enabled whenever the control's data connection is valid.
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
    public class DataSourceViewPrivateQueriesCommand : CommandModel
    {
       public DataSourceViewPrivateQueriesCommand(string text)
            : base(text)
        {

        }

      public override void OnQueryEnabled( object sender , System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
            AtlasUserContentControlDataSource myCount = sender as AtlasUserContentControlDataSource;

            if( myCount != null )
            {
                // No focused-item requirement: the view can be switched whatever node the tree has
                // focused.
                e.CanExecute = myCount.DataConnectionValid ;
            }

            e.Handled = true ;
        }

        public override void OnExecute( object sender , System.Windows.Input.ExecutedRoutedEventArgs e )
        {
            AtlasUserContentControlDataSource myCount = sender as AtlasUserContentControlDataSource;
            // Guarded with a null check, so executing from a sender that is not the data source
            // control silently does nothing instead of throwing.
            if( myCount != null )
            {
                myCount.Event_View_PrivateQueries();
            }
        }
    }
}
