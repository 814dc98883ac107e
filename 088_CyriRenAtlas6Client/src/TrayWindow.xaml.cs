using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Client.MVM;
using CyriRen.Atlas6.Client.MVM.ViewModel;
using CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf;
using CyriRen.Atlas6.CommonClient.Common.Controls.Window;

namespace CyriRen.Atlas6.Client
{
    /// <summary>
    /// The client's one window, behind its tray icon: the menu runs MainViewModel's commands and
    /// those of its active child view model; the view models' messages go to the status line and
    /// the tray balloon, and ClientShutdown ends the program.
    /// </summary>
    public partial class TrayWindow : SystemTrayApp
    {
        public TrayWindow() : base("Client")
        {
            InitializeComponent();
            NotifyIcon = new TaskbarIcon();
            StatusTxtBlock = StatusText;

            Messenger.Default.Register<Message>(this, Constants.MessageToken.ShowMessages,
                message => NotifyMessage(TITLE, message.Msg, NotificationType.StatusBar | NotificationType.Balloon, message.MessageType));
            Messenger.Default.Register<string>(this, Constants.MessageToken.ClientShutdown, message => Dispatcher.Invoke(() =>
            {
                NotifyIcon.Dispose();
                ShutDown();
            }));
        }

        /// <summary>
        /// A PasswordBox can't be bound; the typed password goes to the log-on credentials.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var login = (StartUpLoginModel)((FrameworkElement)sender).DataContext;
            login.AdLogonStatus.Password = ((PasswordBox)sender).Password;
        }
    }
}
