using System.Windows;

namespace CyriRen.Atlas6.Client
{
    /// <summary>
    /// The Atlas 6 Client (process CyriRen.Atlas6.Client): its resources hold 046's
    /// ViewModelLocator, and it opens the tray window, whose data context is the locator's
    /// MainViewModel. It runs until the window's Exit (ShutdownCommand) shuts it down.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new TrayWindow().Show();
        }
    }
}
