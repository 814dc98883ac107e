/*
 * Gates a run-designer menu command on the data source control's DataConnectionValid flag. When
 * run, it starts Event_Menu_RunDesigner on that control, and both hooks take the control from the
 * routed sender.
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
    public class DataSourceMenuRunDesignerCommand : CommandModel
    {
       public DataSourceMenuRunDesignerCommand(string text)
            : base(text)
        {

        }

      public override void OnQueryEnabled( object sender , System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
            AtlasUserContentControlDataSource myCount = sender as AtlasUserContentControlDataSource;

            if( myCount != null )
            {
                e.CanExecute = myCount.DataConnectionValid ;
            }

            e.Handled = true ;
        }

        public override void OnExecute( object sender , System.Windows.Input.ExecutedRoutedEventArgs e )
        {
            // Takes no command parameter; the whole action is carried out by the control's
            // Event_Menu_RunDesigner.
            AtlasUserContentControlDataSource myCount = sender as AtlasUserContentControlDataSource;
            myCount.Event_Menu_RunDesigner();
        }
    }
}
