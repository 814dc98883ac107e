/*
 * Wires the show-system-names command to the balance output option control. It is available
 * whenever the control has a valid data connection, and executing it calls Event_ShowSystemNames.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.BalanceOutputOption
{
    public class BalanceOutputShowSystemNamesCommand : CommandModel
    {
        public BalanceOutputShowSystemNamesCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionBalance userctrl = sender as AtlasUserContentControlOutputOptionBalance;
            // A sender of any other type leaves CanExecute false and makes OnExecute do nothing,
            // but Handled is still set.
            if (userctrl != null)
            {
                e.CanExecute = userctrl.DataConnectionValid;
            }
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionBalance userctrl = sender as AtlasUserContentControlOutputOptionBalance;
            if (userctrl != null)
            {
                userctrl.Event_ShowSystemNames();
            }
        }
    }
}
