/*
 * Publish window that gives its list selection to the publish view model through a callback
 * message and closes when that view model asks.
 */
namespace CyriRen.Atlas.DBDesigner.View {
    using MVM;
    using MVM.ViewModel;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PublishView.xaml
    /// </summary>
    public partial class PublishView : Window {
        public PublishView() {
            this.InitializeComponent();

            // The view model sends a NotificationMessageAction and gets the list's current
            // SelectedItems back through the callback.
            GalaSoft.MvvmLight.Messaging.Messenger.Default
                .Register<GalaSoft.MvvmLight.Messaging.NotificationMessageAction<IList<object>>>(
                this, MVM.Constants.MessageToken.GetSelectedDBServices,
                msg => { msg.Execute(this.lstServices.SelectedItems); });

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<PublishViewModel>(
                this, MVM.Constants.MessageToken.ClosePublishView, msg => { this.Close(); });
        }
        private void WindowClosing(object sender, CancelEventArgs e) {
            // Clears the locator's publish view model whenever this window closes, so a later
            // publish starts from a fresh view model.
            ViewModelLocator.ClearPublishViewModel();
        }

        private void lstServices_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The publish button is enabled only while at least one service is selected.
            this.cmdPublish.IsEnabled = !this.lstServices.SelectedItems.Count.Equals(0);
        }
    }
}
