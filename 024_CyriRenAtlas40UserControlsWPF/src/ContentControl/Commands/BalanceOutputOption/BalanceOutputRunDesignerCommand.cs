/*
 * Command that calls the balance output pane's Event_RunDesigner. Its query always reports it as
 * disabled, and it runs only when the sender is that pane.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.BalanceOutputOption
{
    public class BalanceOutputRunDesignerCommand : CommandModel
    {
        public BalanceOutputRunDesignerCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // The balance pane's handler for this command is empty, so the command stays disabled.
            e.CanExecute = false;
            // Marks the query as answered so that it goes no further along the route.
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Any other sender is ignored.
            AtlasUserContentControlOutputOptionBalance userctrl = sender as AtlasUserContentControlOutputOptionBalance;
            if (userctrl != null)
            {
                userctrl.Event_RunDesigner();
            }
        }
    }
}
