/*
 * Drives the default drill-down setting for the saved query focused in the data source control's
 * tree. It is enabled with a valid connection and a focused SavedQueryTVI. When run, it passes
 * that item and the IsChecked state of the control's miQuery_DrillDownDefault menu item to
 * SetDrillDownQuery.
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
    public class DataSourceQueryDefaultDrillDownCommand : CommandModel
    {
       public DataSourceQueryDefaultDrillDownCommand(string text)
            : base(text)
        {

        }

      public override void OnQueryEnabled( object sender , System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
           // A hard cast: a sender of another type throws InvalidCastException instead of leaving
           // the command disabled.
           AtlasUserContentControlDataSource myCount = ( AtlasUserContentControlDataSource )sender;

            if( myCount != null )
            {
                e.CanExecute = ( myCount.DataConnectionValid ) && ( myCount.FocusedTreeViewItem is SavedQueryTVI ) ;
            }

            e.Handled = true ;
        }

        public override void OnExecute( object sender , System.Windows.Input.ExecutedRoutedEventArgs e )
        {
            AtlasUserContentControlDataSource myCount = ( AtlasUserContentControlDataSource )sender;
            // IsChecked is read when the command runs, so SetDrillDownQuery receives the menu
            // item's check state at that moment, as a nullable bool.
            myCount.SetDrillDownQuery( myCount.FocusedTreeViewItem as SavedQueryTVI , myCount.miQuery_DrillDownDefault.IsChecked );
        }
    }
}
