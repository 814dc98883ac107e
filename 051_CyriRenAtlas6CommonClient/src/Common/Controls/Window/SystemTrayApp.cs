/*
 * Base for tray-resident windows. Closing the window only minimizes it, "open" and double-click
 * bring it back, and exit shuts down the whole application. NotifyMessage routes a message to any
 * mix of status text, tray balloon and message box according to the NotificationType flags. Every
 * handler catches exceptions and reports them through NotifyExceptionMessage, which logs them and
 * then shows both a balloon and a message box. Subclasses must set NotifyIcon and StatusTxtBlock
 * before a balloon or status-bar notification is sent.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf;

namespace CyriRen.Atlas6.CommonClient.Common.Controls.Window
{
    public class SystemTrayApp : AtlasWindow
    {
        #region Init
        /// <summary>
        /// Versioned title used in exception notifications; the parameterless constructor leaves it
        /// null.
        /// </summary>
        protected readonly string TITLE;

        public SystemTrayApp()
        { }

        public SystemTrayApp(string appName)
        {
            TITLE = AtlasVersion.VersionTitle(appName);
    }

        #endregion

        #region Properties

        protected TaskbarIcon NotifyIcon { get; set; }
        protected TextBlock StatusTxtBlock { get; set; }

        #endregion

        #region Handlers

        /// <summary>
        /// Show makes the window visible again and Activate brings it to the foreground.
        /// </summary>
        protected void ShowApp()
        {
            Show();
            Activate();
        }

        protected void OnNotifyIconDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowApp();
            }
            catch (Exception ex)
            {
                NotifyExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Logs first, so the exception is recorded even if showing the notification fails.
        /// </summary>
        protected void NotifyExceptionMessage(Exception ex)
        {
            AtlasEventLog.Write(ex);
            NotifyMessage(string.Format("{0}: Exception", TITLE),
                string.Format(
                    "Unrecoverable exception occurred.{0}The application needs to be restarted.{0}Please contact Atlas support.{0}{0}{1}",
                    Environment.NewLine, ex.Message),
                NotificationType.Balloon | NotificationType.MessageBox,
                NotificationMessageType.Error);
        }

        /// <summary>
        /// Each flag is tested on its own, so one call can notify in several ways at once. A
        /// messageType that no case matches keeps both icons at None. Success shows no balloon icon
        /// but an asterisk in the message box.
        /// </summary>
        protected void NotifyMessage(string title, string message, NotificationType notificationType,
            NotificationMessageType messageType)
        {
            var iconType = BalloonIcon.None;
            var mboxIconType = MessageBoxImage.None;

            switch (messageType)
            {
                case NotificationMessageType.Success:
                    iconType = BalloonIcon.None;
                    mboxIconType = MessageBoxImage.Asterisk;
                    break;
                case NotificationMessageType.Error:
                    iconType = BalloonIcon.Error;
                    mboxIconType = MessageBoxImage.Error;
                    break;
                case NotificationMessageType.Information:
                    iconType = BalloonIcon.Info;
                    mboxIconType = MessageBoxImage.Asterisk;
                    break;
            }

            // The status text and balloon updates go through the window's Dispatcher so they run
            // on its UI thread. The message box is shown straight from the calling thread.
            if ((notificationType & NotificationType.StatusBar) == NotificationType.StatusBar)
                Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        StatusTxtBlock.Text = message;
                    }));

            if ((notificationType & NotificationType.Balloon) == NotificationType.Balloon)
                Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() => { DisplayBalloonToolTip(title, message, iconType); }));

            if ((notificationType & NotificationType.MessageBox) == NotificationType.MessageBox)
                MessageBox.Show(message, title, MessageBoxButton.OK, mboxIconType);
        }

        private void DisplayBalloonToolTip(string title, string message, BalloonIcon icon)
        {
            NotifyIcon.ShowBalloonTip(title, message, icon);
        }

        protected void OnOpenClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowApp();
            }
            catch (Exception ex)
            {
                NotifyExceptionMessage(ex);
            }
        }

        protected virtual void OnExitClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ShutDown();
            }
            catch (Exception ex)
            {
                NotifyExceptionMessage(ex);
            }
        }

        protected void ShutDown()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Cancels the close and minimizes the window instead, so the app stays alive in the tray.
        /// The minimize is queued at Background priority so it runs after the closing event has
        /// finished; only ShutDown ends the application.
        /// </summary>
        protected void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                e.Cancel = true;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new DispatcherOperationCallback(o =>
                    {
                        WindowState = WindowState.Minimized;
                        return null;
                    }),
                    null);
            }
            catch (Exception ex)
            {
                NotifyExceptionMessage(ex);
            }
        }

        #endregion

       
    }
}
