/*
 * Command for the balance output pane that calls the pane's Event_Clear. It is enabled only when
 * the sender is that pane and its txtShowTheSumOf box holds text.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.BalanceOutputOption
{
    public class BalanceOutputClearCommand : CommandModel
    {
        public BalanceOutputClearCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionBalance userctrl = sender as AtlasUserContentControlOutputOptionBalance;
            e.CanExecute = userctrl != null && !string.IsNullOrEmpty(userctrl.txtShowTheSumOf.Text);
            // Marks the query as answered so that it goes no further along the route.
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionBalance userctrl = sender as AtlasUserContentControlOutputOptionBalance;
            if (userctrl != null)
            {
                userctrl.Event_Clear();
            }
        }
    }
}
