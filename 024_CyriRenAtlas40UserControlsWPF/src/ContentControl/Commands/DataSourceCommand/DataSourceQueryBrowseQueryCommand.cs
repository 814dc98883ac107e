/*
 * Lets the user browse a saved query. The command is enabled only with a valid data connection and
 * a SavedQueryTVI focused in the control's tree, and running it passes that item's Query to
 * BrowseSavedQuery.
 */
using System.Windows;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface ;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.DataSourceCommand
{
    public class DataSourceQueryBrowseQueryCommand : CommandModel
    {
       public DataSourceQueryBrowseQueryCommand(string text)
            : base(text)
        {

        }

      public override void OnQueryEnabled( object sender , System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
           // A direct cast, unlike the as-casts in the sibling commands: a sender of another type
           // throws here, while a null sender skips the check below.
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
            myCount.BrowseSavedQuery( ( ( SavedQueryTVI )myCount.FocusedTreeViewItem ).Query );
        }
    }
}
