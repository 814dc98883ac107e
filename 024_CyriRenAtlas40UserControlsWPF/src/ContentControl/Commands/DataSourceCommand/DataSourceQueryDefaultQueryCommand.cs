/*
 * Drives the default-query setting for the focused saved query. The enablement rule is a valid
 * data connection plus a SavedQueryTVI in focus. When run, it hands that item and the IsChecked
 * state of miQuery_QueryDefault to the control's SetDefaultSavedQuery.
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
    public class DataSourceQueryDefaultQueryCommand : CommandModel
    {
       public DataSourceQueryDefaultQueryCommand(string text)
            : base(text)
        {

        }

      public override void OnQueryEnabled( object sender , System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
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
            // The hard cast assumes the focused item is still a SavedQueryTVI, as OnQueryEnabled
            // required; if focus has moved to another node type, this throws.
            myCount.SetDefaultSavedQuery( ( SavedQueryTVI )myCount.FocusedTreeViewItem , myCount.miQuery_QueryDefault.IsChecked );
        }
    }
}
