using System.Windows.Controls;

namespace CyriRen.Atlas40.AtlasCommon.UserInterface
{
    /// <summary>
    /// The tray icon of a SystemTrayApp: its context menu and double click open and close the
    /// application.
    /// </summary>
    public class NotifyIcon : Control
    {
    }
}
