/*
 * Names the views the client can switch to through ChangeActiveView messages.
 */
namespace CyriRen.Atlas6.Client.MVM
{
    public enum ActiveViewModel
    {
        Login,
        Settings,
        Activate
    }
}
