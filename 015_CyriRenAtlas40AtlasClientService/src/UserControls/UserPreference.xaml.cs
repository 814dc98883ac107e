/*
 * A WPF user control that edits the preferences held by an AtlasClientViewModel. Assigning that
 * view model also makes it the DataContext and raises PropertyChanged, and any visibility change
 * asks it to notify its view state. The browse handler opens a Windows Forms folder dialog and
 * writes the chosen folder to the shared config path, while the apply handler pushes the text box
 * binding into the view model and then saves and reloads settings.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;




using CyriRen.Atlas40.AtlasClientServiceLibrary;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasContracts;

using System.IO;

using Microsoft.Win32;
using Forms = System.Windows.Forms;
using System.Diagnostics;

using CyriRen.Atlas40.AtlasClientServiceApp.ViewModel;

namespace CyriRen.Atlas40.AtlasClientServiceApp.UserControls
{
    /// <summary>
    /// Interaction logic for UserPreference.xaml
    /// </summary>
    public partial class UserPreference : UserControl, INotifyPropertyChanged
    {
        const string STR_SELECT_SHARED_CONFIG_PATH = "Select shared config folder";
        AtlasClientViewModel _atlasClientViewModel;
        public UserPreference()
        {
            InitializeComponent();
            // Bindings have nothing to resolve against until the AtlasClientViewModel setter
            // assigns a view model.
            this.DataContext = null;

            this.IsVisibleChanged += (sender, e) =>
            {
                // Visibility can change before any view model is assigned, so the null check skips
                // the notification then.
                if(AtlasClientViewModel != null)
                    AtlasClientViewModel.NotifyViewStateChanged();
                
            };
        }
        public AtlasClientViewModel AtlasClientViewModel
        {
            get { return _atlasClientViewModel; }
            set 
            { 
                // One object becomes both the backing field and the DataContext, so XAML bindings
                // and code read the same view model.
                this.DataContext =_atlasClientViewModel = value;
                NotifyPropertyChanged("AtlasClientViewModel");
                
            }
        }
        private void Event_BrowseSharedConfig(object sender, RoutedEventArgs e)
        {
            try
            {
                Forms.FolderBrowserDialog folderBrowserDialog = new Forms.FolderBrowserDialog();
                folderBrowserDialog.Description = STR_SELECT_SHARED_CONFIG_PATH;
                folderBrowserDialog.RootFolder = System.Environment.SpecialFolder.Desktop;

                string selectedFolderPath = AtlasClientViewModel.PreferencesViewModel.SharedConfigFilePath;
                // The dialog starts at the current path only if that folder still exists; an empty
                // or missing path leaves the dialog's default.
                if (!string.IsNullOrEmpty(selectedFolderPath) && Directory.Exists(selectedFolderPath))
                    folderBrowserDialog.SelectedPath = selectedFolderPath;

                // Cancelling the dialog leaves the stored path unchanged.
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    AtlasClientViewModel.PreferencesViewModel.SharedConfigFilePath = folderBrowserDialog.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                // Failures here are shown in a message box and also written to the event log.
                MessageBox.Show(ex.Message);
                AtlasEventLog.Write(ex);
            }
        }

        private void Event_Apply (object sender, RoutedEventArgs e)
        {
            try
            {
                BindingExpression expr = this.txtSharedConfig.GetBindingExpression(TextBox.TextProperty);
                // Writes the text typed in txtSharedConfig into the view model before saving, in
                // case the binding has not pushed it yet; with no binding there is nothing to
                // push.
                if(expr != null)
                {
                    //Update binding
                    this.txtSharedConfig.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                }
                // Saving runs before loading, so the reload happens only after the current values
                // are stored.
                AtlasClientViewModel.SaveSettings();
                AtlasClientViewModel.LoadSettings();
                
            }
            catch (Exception ex)
            {
                // Unlike the browse handler, errors here are reported through the view's
                // notification.
                AtlasClientViewModel.AtlasClientView.NotifyMessage(ex.Message, NotificationType.Error, NotificationMessageType.Debug, ex);
            }
           
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string property)
        {
            // The event is null when nothing has subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
