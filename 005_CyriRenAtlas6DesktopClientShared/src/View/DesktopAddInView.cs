using CyriRen.Atlas6.Controls;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    /// <summary>
    /// The desktop client's IAddInView: the add-in view's message boxes, file dialogs, popups,
    /// progress dialog and project rendering, shown from the desktop client's window.
    /// </summary>
    public class DesktopAddInView : AddInView
    {
    }
}
