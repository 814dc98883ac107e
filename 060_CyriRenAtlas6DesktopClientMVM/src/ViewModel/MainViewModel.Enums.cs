/*
 * Declares an Exit-only application event and a Cancel-or-Ok dialog result.
 */
namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel
{
    public enum ApplicationEvent
    {
        Exit
    }

    public enum ProjectDialogResult
    {
        Cancel,
        Ok
    }
}
