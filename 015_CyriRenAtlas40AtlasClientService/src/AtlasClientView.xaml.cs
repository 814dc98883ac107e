/*
 * Creates one AtlasClientViewModel with itself as the view, and shares it as the DataContext and
 * with the connection, activation and preference child controls. Button and password handlers
 * forward straight to that view model. NotifyMessage writes the status line from any thread and
 * shows a message box for errors and alerts.
 */
using System;
using System.Windows;
using CyriRen.Atlas40.AtlasClientServiceApp.ViewModel;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.AtlasClientServiceApp
{
    /// <summary>
    /// Main window: log on/off, connection configurations, activation and preferences, each
    /// bound to the client view model; messages go to the status line, errors to a message box.
    /// </summary>
    public partial class AtlasClientView : Window, IAtlasClientView
    {
        private readonly AtlasClientViewModel _atlasClientViewModel;

        public AtlasClientView()
        {
            InitializeComponent();
            _atlasClientViewModel = new AtlasClientViewModel(this);
            DataContext = _atlasClientViewModel;
            connectionConfiguration.AtlasClientViewModel = _atlasClientViewModel;
            activationControl.AtlasClientViewModel = _atlasClientViewModel;
            userPreference.AtlasClientViewModel = _atlasClientViewModel;
        }

        private void Event_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property and cannot be bound, so each
            // change is copied into the login view model.
            _atlasClientViewModel.LoginViewModel.Password = txtPassword.Password;
        }

        private void Event_Login(object sender, RoutedEventArgs e)
        {
            _atlasClientViewModel.LoginViewModel.ValidatedLoginAsync(null);
        }

        private void Event_Logout(object sender, RoutedEventArgs e)
        {
            _atlasClientViewModel.LoginViewModel.Logout();
        }

        private void Event_ClearCache(object sender, RoutedEventArgs e)
        {
            _atlasClientViewModel.ClearActiveCache();
        }

        public void NotifyMessage(string message)
        {
            // Defaults to Information and Comment, which meet neither condition in the full
            // overload, so only the status line changes.
            NotifyMessage(message, NotificationType.Information, NotificationMessageType.Comment, null);
        }

        public void NotifyMessage(string message, NotificationType notificationType, NotificationMessageType messageType)
        {
            NotifyMessage(message, notificationType, messageType, null);
        }

        public void NotifyMessage(string message, NotificationType notificationType, NotificationMessageType messageType, Exception exception)
        {
            // Invoke runs the update on the UI thread, so callers on other threads may use this
            // method. It blocks the caller until the update is done, including until any message
            // box is closed.
            Dispatcher.Invoke(new Action(() =>
            {
                txtStatus.Text = message;
                if (notificationType == NotificationType.Error || messageType == NotificationMessageType.Alert)
                {
                    MessageBox.Show(this, message, Title);
                }
            }));
        }

        public void PromptRestart()
        {
            MessageBox.Show(this, "Restart the Atlas client for the changes to take effect.", Title);
        }
    }
}
