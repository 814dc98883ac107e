/*
 * Enables the shared save of the balance output option control under the same file-name rule as
 * the local save, and calls Event_SaveShared when executed.
 */
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.BalanceOutputOption
{
    public class BalanceOutputSaveSharedCommand : CommandModel
    {
        public BalanceOutputSaveSharedCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionBalance userctrl = sender as AtlasUserContentControlOutputOptionBalance;
            if (userctrl != null)
            {
                // A null or empty txtFileName disables the command. Text made only of whitespace
                // still goes on to the data connection check.
                if (!string.IsNullOrEmpty(userctrl.txtFileName.Text))
                {
                    e.CanExecute = userctrl.DataConnectionValid;
                    // The tooltip written here belongs to miSave, the same menu item the local
                    // save command updates, so whichever query runs last sets its text.
                    userctrl.miSave.ToolTip = "";
                }
                else
                {
                    e.CanExecute = false;
                    userctrl.miSave.ToolTip = "File name cannot be empty";
                }
            }
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionBalance userctrl = sender as AtlasUserContentControlOutputOptionBalance;
            if (userctrl != null)
            {
                userctrl.Event_SaveShared();
            }
        }
    }
}
