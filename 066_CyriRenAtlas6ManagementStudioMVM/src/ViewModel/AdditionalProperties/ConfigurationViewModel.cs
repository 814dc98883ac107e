/*
 * Properties page for a configuration tree node that offers backup and restore of server settings.
 * Each command sends a message asking for the archiver window, built with a flag that picks
 * restore or backup. Any exception thrown while sending is caught and reported on the Error token
 * with a caption naming the operation.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class ConfigurationViewModel : PropertiesPageViewModelBase
    {
        private ConfigurationTreeNodeViewModel _treeNodeVm;
        public ConfigurationViewModel(ConfigurationTreeNodeViewModel treeNodeVm)
        {
            this._treeNodeVm = treeNodeVm;
            this.BackupCommand = new RelayCommand(OnBackup);
            this.RestoreCommand = new RelayCommand(OnRestore);
        }

        private void OnBackup()
        {
            try
            {
                // MvvmLight delivers Send synchronously, so exceptions raised by the window's
                // listener surface here and are caught.
                BackupOrRestore(false);
            }
            catch (Exception ex)
            {
                this.MessengerInstance.Send<NotificationMessage<Exception>>(
                    new NotificationMessage<Exception>(ex, "Error backing up server settings"), Constants.MessageToken.Error);
            }
        }

        private void OnRestore()
        {
            try
            {
                BackupOrRestore(true);
            }
            catch (Exception ex)
            {
                this.MessengerInstance.Send<NotificationMessage<Exception>>(
                    new NotificationMessage<Exception>(ex, "Error restoring server settings"), Constants.MessageToken.Error);
            }
        }

        /// <summary>
        /// restore is true for restore and false for backup. The archiver view model receives the
        /// flag, and a listener on ShowServerConfigArchiverWindow opens the window.
        /// </summary>
        private void BackupOrRestore(Boolean restore)
        {
            var msg = new AtlasNotificationMessage<ServerConfigArchiverViewModel>(new ServerConfigArchiverViewModel(restore));
            this.MessengerInstance.Send<AtlasNotificationMessage<ServerConfigArchiverViewModel>>(msg, Constants.MessageToken.ShowServerConfigArchiverWindow);
        }

        public RelayCommand BackupCommand { get; private set; }
        public RelayCommand RestoreCommand { get; private set; }
    }
}
