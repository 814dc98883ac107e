/*
 * Routes the Undo command to the balance output option control. The command is enabled only while
 * that control's calculation text box can undo, and executing it calls the control's own undo
 * handler.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.BalanceOutputOption
{
    public class BalanceOutputUndoCommand : CommandModel
    {
        public BalanceOutputUndoCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionBalance userctrl = sender as AtlasUserContentControlOutputOptionBalance;
            // Follows the calculation text box's own undo stack.
            e.CanExecute = userctrl != null && userctrl.txtShowTheSumOf.CanUndo;
            // Marks the query answered, so the routed CanExecute event stops here rather than
            // bubbling on.
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionBalance userctrl = sender as AtlasUserContentControlOutputOptionBalance;
            if (userctrl != null)
            {
                userctrl.Event_Undo();
            }
        }
    }
}
