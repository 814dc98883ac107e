/*
 * Always-enabled routed command that, when run, expects the sender to be the output-option table
 * control and forwards to its Event_Open.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.TableOutput
{
    public class TableOutputOpenCommand : CommandModel
    {
        public TableOutputOpenCommand(string text) : base(text)
        { 
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // The sender must be the table control, since the as-cast gives null for any other
            // type.
            AtlasUserContentControlOutputOptionTable model = sender as AtlasUserContentControlOutputOptionTable;

            model.Event_Open();
        }
    }
}
