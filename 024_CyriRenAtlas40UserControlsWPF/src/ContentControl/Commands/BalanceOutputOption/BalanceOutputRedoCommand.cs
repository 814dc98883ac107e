/*
 * Command that calls the balance output pane's Event_Redo. It is enabled only while the sender is
 * that pane and its txtShowTheSumOf box has an edit it can redo.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.BalanceOutputOption
{
    public class BalanceOutputRedoCommand : CommandModel
    {
        public BalanceOutputRedoCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionBalance userctrl = sender as AtlasUserContentControlOutputOptionBalance;
            // Follows the calculation text box's own redo stack.
            e.CanExecute = userctrl != null && userctrl.txtShowTheSumOf.CanRedo;
            // Marks the query as answered so that it goes no further along the route.
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Any other sender is ignored.
            AtlasUserContentControlOutputOptionBalance userctrl = sender as AtlasUserContentControlOutputOptionBalance;
            if (userctrl != null)
            {
                userctrl.Event_Redo();
            }
        }
    }
}
