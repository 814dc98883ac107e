/*
 * Drives the dialog that backs up or restores the four server configuration files through the
 * management service proxy. A file set is chosen in a separate selection window. OK then either
 * archives every file or restores only the ticked ones. In restore mode, choosing a set resets
 * which of the four boxes are ticked and enabled according to the files the set contains. Errors
 * from the proxy calls are written to the event log and sent as an error message, which leaves the
 * dialog open. A successful restore offers to restart the management service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Interfaces;
using CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class ServerConfigArchiverViewModel : ViewModelBase
    {
        /// <summary>
        /// Tick state for each config file; in restore mode these decide which files are sent to
        /// RestoreFileSet.
        /// </summary>
        private bool _serversTicked;
        private bool _userGroupsTicked;
        private bool _licensePoolTicked;
        private bool _userLicenseAllocationsTicked;
        /// <summary>
        /// The enable flags start true, but the public getters also require a selected file set, so
        /// nothing reads as enabled before one is chosen.
        /// </summary>
        private bool _serversEnabled = true;
        private bool _userGroupsEnabled = true;
        private bool _licensePoolEnabled = true;
        private bool _userLicenseAllocationsEnabled = true;
        private ArchiveFileSet _selectedFileSet;

        public ServerConfigArchiverViewModel(bool isRestore)
        {
            IsRestore = isRestore;
            // A backup starts with all four ticked; a restore starts with none until a chosen set
            // ticks them.
            _serversTicked = _userGroupsTicked = _licensePoolTicked = _userLicenseAllocationsTicked = !isRestore;
            OkCommand = new RelayCommand(OnOk, CanOk);
            SelectBackupFileCommand = new RelayCommand(OnSelectBackupFile);
        }

        /// <summary>
        /// Any failure while fetching the archive list or showing the window is logged and
        /// reported, and the current selection is left as it was.
        /// </summary>
        private void OnSelectBackupFile()
        {
            try
            {
                // The list of existing archives is fetched from the service each time, and the
                // selection view model is told the mode so it knows whether to ask before
                // overwriting.
                AtlasNotificationMessage<SelectBackupFileViewModel> message = new AtlasNotificationMessage<SelectBackupFileViewModel>(
                    new SelectBackupFileViewModel(ViewModelLocator.MainStatic.Proxy.GetArchiveFiles(), IsRestore));
                MessengerInstance.Send(message, Constants.MessageToken.ShowSelectBackupFileWindow);

                // Retval is read right after Send returns, so it holds whatever the window's
                // handler left in it; a null value keeps the earlier selection.
                if (message.Retval != null)
                {
                    // Assigned through the property rather than the field, so restore mode
                    // recomputes the boxes for the chosen set.
                    SelectedFileSet = (ArchiveFileSet)message.Retval;
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Unexpected exception", e, EventLogEntryType.Error);
                MessengerInstance.Send(new NotificationMessage<Exception>(e, "Unexpected exception"), Constants.MessageToken.Error);
            }
        }

        public bool IsRestore { get; set; }

        private bool CanOk()
        {
            // Example: a chosen set with only UserGroups ticked enables OK; a set with every box
            // unticked does not.
            return _selectedFileSet != null && (ServersTicked || UserGroupsTicked || LicensePoolTicked || UserLicenseAllocationsTicked);
        }

        /// <summary>
        /// Backup and restore share this command; the mode fixed at construction picks the path.
        /// </summary>
        private void OnOk()
        {
            if (IsRestore)
            {
                Restore();
                return;
            }

            try
            {
                // The boxes only gate CanOk here; they are not passed to the backup.
                _selectedFileSet.ConfigFileNames = null; // archive all
                ViewModelLocator.MainStatic.Proxy.BackupFileSet(_selectedFileSet);
            }
            catch(Exception e)
            {
                AtlasEventLog.Write("Unexpected exception", e, EventLogEntryType.Error);
                MessengerInstance.Send(new NotificationMessage<Exception>(e, "Unexpected exception"), Constants.MessageToken.Error);
                return;
            }

            // The window closes and the success box is shown only after the backup call
            // succeeded.
            MessengerInstance.Send(true, Constants.MessageToken.CloseModalWindow);
            // The answer is not used, since OK is the only button.
            WpfMessageBoxHelper.ShowResult("The config files were successfully archived", "Info", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Information, null, false);
        }

        private void Restore()
        {
            try
            {
                // Files are added in a fixed order whatever order they were ticked in; Servers and
                // LicensePool ticked gives [ServersList, LicensePool].
                List<ConfigFileEnum> filesToArchive = new List<ConfigFileEnum>(4);
                if (ServersTicked) filesToArchive.Add(ConfigFileEnum.ServersList);
                if (UserGroupsTicked) filesToArchive.Add(ConfigFileEnum.UserGroups);
                if (LicensePoolTicked) filesToArchive.Add(ConfigFileEnum.LicensePool);
                if (UserLicenseAllocationsTicked) filesToArchive.Add(ConfigFileEnum.UserKeysAllocation);

                // The chosen set object is changed in place before it is sent, so its
                // ConfigFileNames now reflect this restore.
                _selectedFileSet.ConfigFileNames = filesToArchive.ToArray();
                ViewModelLocator.MainStatic.Proxy.RestoreFileSet(_selectedFileSet);
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Unexpected exception", e, EventLogEntryType.Error);
                MessengerInstance.Send(new NotificationMessage<Exception>(e, "Unexpected exception"), Constants.MessageToken.Error);
                return;
            }

	        // As in backup, this runs only after the restore call succeeded.
	        MessengerInstance.Send(true, Constants.MessageToken.CloseModalWindow);
	        // The window is already closed at this point; answering No ends without a restart, and
	        // the restored files stay unapplied until the service restarts.
	        if (WpfMessageBoxHelper.ShowResult("The config files were successfully restored but to take effect the Management service must be restarted...do you want to do it now?",
		        "Info", MessageBoxButtonEnum.YesNo,
		        MessageBoxImageEnum.Question, null, false) == MessageBoxResultEnum.No)
	        {
		        return;
	        }

			// The restart request is queued on the dispatcher rather than sent inline, so Init and
			// the ShowDialog call below are reached before it runs.
			MainViewModel.ApplicationDispatcher.InvokeAsync(() =>
			{
				MessengerInstance.Send(0, Constants.MessageToken.RestartManagementService);
			});

	        var progressVm = ViewModelLocator.ProgressDialogViewModelStatic;
	        progressVm.Init("Restarting", null, "Restarting the Management service...", false, null);
			progressVm.ShowDialog(true);
		}

        #region Properties

        public bool ServersTicked
        {
            get
            {
                return _serversTicked;
            }
            set
            {
                if (_serversTicked != value)
                {
                    _serversTicked = value;
                    RaisePropertyChanged(() => ServersTicked);
                }
            }
        }

        public bool UserGroupsTicked
        {
            get
            {
                return _userGroupsTicked;
            }
            set
            {
                if (_userGroupsTicked != value)
                {
                    _userGroupsTicked = value;
                    RaisePropertyChanged(() => UserGroupsTicked);
                }
            }
        }

        public bool LicensePoolTicked
        {
            get
            {
                return _licensePoolTicked;
            }
            set
            {
                if (_licensePoolTicked != value)
                {
                    _licensePoolTicked = value;
                    RaisePropertyChanged(() => LicensePoolTicked);
                }
            }
        }

        public bool UserLicenseAllocationsTicked
        {
            get
            {
                return _userLicenseAllocationsTicked;
            }
            set
            {
                if (_userLicenseAllocationsTicked != value)
                {
                    _userLicenseAllocationsTicked = value;
                    RaisePropertyChanged(() => UserLicenseAllocationsTicked);
                }
            }
        }

        public bool ServersEnabled
        {
            get
            {
                // The enabled state combines the stored flag with having a selected set: a true
                // flag with no set gives false.
                return _serversEnabled && _selectedFileSet != null;
            }
            set
            {
                if (_serversEnabled != value)
                {
                    _serversEnabled = value;
                    RaisePropertyChanged(() => ServersEnabled);
                }
            }
        }

        public bool UserGroupsEnabled
        {
            get
            {
                return _userGroupsEnabled && _selectedFileSet != null;
            }
            set
            {
                if (_userGroupsEnabled != value)
                {
                    _userGroupsEnabled = value;
                    RaisePropertyChanged(() => UserGroupsEnabled);
                }
            }
        }

        public bool LicensePoolEnabled
        {
            get
            {
                return _licensePoolEnabled && _selectedFileSet != null;
            }
            set
            {
                if (_licensePoolEnabled != value)
                {
                    _licensePoolEnabled = value;
                    RaisePropertyChanged(() => LicensePoolEnabled);
                }
            }
        }

        public bool UserLicenseAllocationsEnabled
        {
            get
            {
                return _userLicenseAllocationsEnabled && _selectedFileSet != null;
            }
            set
            {
                if (_userLicenseAllocationsEnabled != value)
                {
                    _userLicenseAllocationsEnabled = value;
                    RaisePropertyChanged(() => UserLicenseAllocationsEnabled);
                }
            }
        }

        public ArchiveFileSet SelectedFileSet
        {
            get
            {
                return _selectedFileSet;
            }
            set
            {
                if (_selectedFileSet != value)
                {
                    _selectedFileSet = value;

                    // Only restore mode adjusts the ticks and enable flags; in backup mode the
                    // boxes the user set are kept.
                    if(IsRestore)
                    {
                        //when restoring, only sets that contain all files, or sets with a subset previously set, can be restored
                        if (_selectedFileSet == null)
                        {
                            // Clearing the set unticks everything; the enable flags go back to
                            // true, but the getters still report false while no set is selected.
                            ServersTicked = UserGroupsTicked = LicensePoolTicked = UserLicenseAllocationsTicked = false;
                            ServersEnabled = UserGroupsEnabled = LicensePoolEnabled = UserLicenseAllocationsEnabled = true;
                        }
                        else if (_selectedFileSet.ConfigFileNames == null || _selectedFileSet.ConfigFileNames.Length == 0)
                        {
                            // An empty or missing file list means the set holds all files, so all
                            // four boxes are ticked and enabled.
                            ServersTicked = UserGroupsTicked = LicensePoolTicked = UserLicenseAllocationsTicked = true;
                            ServersEnabled = UserGroupsEnabled = LicensePoolEnabled = UserLicenseAllocationsEnabled = true;
                        }
                        else
                        {
                            // Otherwise everything starts off and only the listed files are
                            // switched on; [UserGroups, LicensePool] ticks and enables just those
                            // two.
                            ServersTicked = UserGroupsTicked = LicensePoolTicked = UserLicenseAllocationsTicked = false;
                            ServersEnabled = UserGroupsEnabled = LicensePoolEnabled = UserLicenseAllocationsEnabled = false;

                            foreach (var config in _selectedFileSet.ConfigFileNames)
                            {
                                switch (config)
                                {
                                    case ConfigFileEnum.ServersList:
                                        ServersTicked = ServersEnabled = true;
                                        break;
                                    case ConfigFileEnum.UserGroups:
                                        UserGroupsTicked = UserGroupsEnabled = true;
                                        break;
                                    case ConfigFileEnum.LicensePool:
                                        LicensePoolTicked = LicensePoolEnabled = true;
                                        break;
                                    case ConfigFileEnum.UserKeysAllocation:
                                        UserLicenseAllocationsTicked = UserLicenseAllocationsEnabled = true;
                                        break;
                                }
                            }
                        }

                        // Raised explicitly because the getters also depend on _selectedFileSet: a
                        // setter whose stored flag is unchanged raises nothing, yet the computed
                        // value may have flipped.
                        RaisePropertyChanged(() => ServersEnabled);
                        RaisePropertyChanged(() => UserGroupsEnabled);
                        RaisePropertyChanged(() => LicensePoolEnabled);
                        RaisePropertyChanged(() => UserLicenseAllocationsEnabled);
                    }

                    RaisePropertyChanged(() => SelectedFileSet);
                }
            }
        }

        public RelayCommand OkCommand { get; set; }

        public RelayCommand SelectBackupFileCommand { get; set; }

        #endregion
    }
}
