/*
 * Wires a routed clear command to the output-option table control; it is enabled only while the
 * calculation text box holds text, and running it calls the control's Event_Clear.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.TableOutput
{
    public class TableOutputClearCommand : CommandModel
    {
        public TableOutputClearCommand(string text) : base(text)
        { 
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionTable model = sender as AtlasUserContentControlOutputOptionTable;

            // A null or empty calculation text turns the command off.
            e.CanExecute = !string.IsNullOrEmpty(model.txtOutputCalculation.Text);
            // Marking the query handled stops it routing further up the element tree.
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionTable model = sender as AtlasUserContentControlOutputOptionTable;

            model.Event_Clear();
        }
    }
}
