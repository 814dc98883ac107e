/*
 * Main window of the tray app. Its constructor subscribes to Messenger messages, showing an
 * Exception's message (or its full text when the message is empty) and any string in a message
 * box, then loads the XAML; errors there are logged and shown instead of thrown. ShutDown
 * unsubscribes and clears the view model, logging any failure, and always calls the base ShutDown
 * through finally.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasServerLicensingApp.ViewModel;

namespace CyriRen.Atlas40.AtlasServerLicensingApp
{
    public partial class ServerLicensingWindow : SystemTrayApp
    {
		public ServerLicensingWindow()
            : base("Server Licensing")
        {
			try
			{
                Messenger.Default.Register<Exception>(this, Constants.MessageToken.Exception, (ex) =>
                {
                    MessageBox.Show(!string.IsNullOrEmpty(ex.Message) ? ex.Message : ex.ToString());
                });

                Messenger.Default.Register<string>(this, Constants.MessageToken.Message, (msg) =>
                    {
                        MessageBox.Show(msg);
                    }
                );

                // The handlers are registered before InitializeComponent, so messages sent while
                // the view loads are already shown.
                InitializeComponent();
                Title = TITLE;
                NotifyIcon = notifyIcon;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, "Atlas Server Licensing App");
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        protected override void ShutDown()
        {
            try
            {
                try
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(this);
                    ViewModelLocator.ClearServerLicensingViewModel();
                }
				catch (Exception ex)
				{
					AtlasEventLog.Write(ex, "Atlas Server Licensing App");
				}
            }
            finally
            {
                base.ShutDown();
            }
        }
    }
}
