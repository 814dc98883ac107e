/*
 * Gates and runs the properties action of the balance output option control. The action needs a
 * valid data connection, a selected field, and a host application that is neither AutoBalance nor
 * AutoVault.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.BalanceOutputOption
{
    public class BalanceOutputPropertiesCommand : CommandModel
    {
        public BalanceOutputPropertiesCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // This handler casts directly instead of using as, so it assumes the sender is always
            // that control.
            AtlasUserContentControlOutputOptionBalance userctrl = (AtlasUserContentControlOutputOptionBalance)sender;
            // All four conditions must hold. The && chain stops at the first false one, so Host is
            // not read when the connection is invalid.
            e.CanExecute = userctrl.DataConnectionValid &&
                            userctrl.Host.AddInState.HostAppType != HostAppType.AutoBalance && 
                            userctrl.Host.AddInState.HostAppType != HostAppType.AutoVault && 
                            userctrl.SelectedField != null;
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlOutputOptionBalance userctrl = sender as AtlasUserContentControlOutputOptionBalance;
            if (userctrl != null)
            {
                userctrl.Event_Properties();
            }
        }
    }
}
