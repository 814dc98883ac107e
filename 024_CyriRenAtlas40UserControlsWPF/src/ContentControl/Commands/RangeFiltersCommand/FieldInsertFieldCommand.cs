/*
 * Sends the command to InsertFieldNameEvent on the range field control it was raised on, and
 * enables it only while that control reports a valid data connection.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.RangeFiltersCommand
{
    public class FieldInsertFieldCommand : CommandModel
    {
        public FieldInsertFieldCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // A failed cast leaves CanExecute at its false default, yet the query is still marked
            // handled below.
            var excelView = sender as AtlasUserContentControlRangeField;
            if (excelView != null)
            {
                e.CanExecute = excelView.DataConnectionValid;
            }
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var excelView = sender as AtlasUserContentControlRangeField;
            if (excelView != null)
            {
                excelView.InsertFieldNameEvent();
            }
        }
    }
}
