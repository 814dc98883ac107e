/*
 * Enables and runs the delete action of the balance output option control. The query handler
 * decides whether the command is available, and the execute handler passes the work to the
 * control's Event_Delete.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.BalanceOutputOption
{
    public class BalanceOutputDeleteCommand : CommandModel
    {
        public BalanceOutputDeleteCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionBalance userctrl = sender as AtlasUserContentControlOutputOptionBalance;
            if (userctrl != null)
            {
                // Delete is offered only while no file is current and a saved file is selected in
                // lstSavedFiles. CurrentFileName must equal string.Empty, so null does not pass.
                // When both hold, the result follows the data connection; otherwise the command is
                // disabled.
                if (userctrl.CurrentFileName == string.Empty && userctrl.lstSavedFiles.SelectedItem != null)
                {
                    e.CanExecute = userctrl.DataConnectionValid;
                }
                else
                {
                    e.CanExecute = false;
                }
            }
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionBalance userctrl = sender as AtlasUserContentControlOutputOptionBalance;
            if (userctrl != null)
            {
                userctrl.Event_Delete();
            }
        }
    }
}
