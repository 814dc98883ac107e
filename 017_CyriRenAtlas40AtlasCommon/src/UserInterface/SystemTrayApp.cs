using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace CyriRen.Atlas40.AtlasCommon.UserInterface
{
    /// <summary>
    /// Window that lives behind a tray icon: closing it minimizes instead of exiting, and the app
    /// ends only through ShutDown.
    /// </summary>
    public class SystemTrayApp : Window
    {
        protected readonly string TITLE;

        public SystemTrayApp()
        { }

        public SystemTrayApp(string appName)
        {
            TITLE = AtlasVersion.VersionTitle(appName);
        }

        /// <summary>
        /// The tray icon of the window; the derived window assigns it after InitializeComponent.
        /// </summary>
        protected NotifyIcon NotifyIcon { get; set; }

        protected void ShowApp()
        {
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }

        protected void OnNotifyIconDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShowApp();
        }

        protected void OnOpenClick(object sender, RoutedEventArgs e)
        {
            ShowApp();
        }

        protected void OnExitClick(object sender, RoutedEventArgs e)
        {
            ShutDown();
        }

        protected virtual void ShutDown()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Cancels the close and minimizes afterwards, so the window stays behind its tray icon.
        /// </summary>
        protected void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => WindowState = WindowState.Minimized));
        }
    }
}
