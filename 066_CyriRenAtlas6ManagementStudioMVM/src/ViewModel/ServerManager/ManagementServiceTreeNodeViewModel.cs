/*
 * Tree node for the service manager, which shows the connection-details view model and persists
 * its connection details. The connection details are saved after every
 * ConnectedToManagementService message, and LoadConnectionDetails reads them back. The password is
 * encrypted with DPAPI on save and decrypted on load, using the same entropy string both times. A
 * NavigateConnectionDetailsPage message expands the node's ancestors and selects it, which in turn
 * sends the connection view model to the details panel.
 */
using System;
using System.Diagnostics;
using System.IO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.Model.LicenseManagement;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager
{  
    public class ManagementServiceTreeNodeViewModel : BaseTreeNodeViewModel
    {
        public const string CONNECTION_SETTINGS_FILE_NAME = "LicenseServer";

        public const string CONNECTION_SETTINGS_FILE_EXTENSION = "connectionsettings";

        /// <summary>
        /// Passed as the entropy to both Encrypt and Decrypt; data saved with one value cannot be
        /// decrypted with another.
        /// </summary>
        private const string STR_DPAPI_ENTROPY = "F53880248EF54e66";
       
        private ConnectionDetailsViewModel _connectionDetailsVm;

        public ManagementServiceTreeNodeViewModel(ConnectionDetailsViewModel connectionDetailsVm)
        {
            Name = "Service Manager";
            _connectionDetailsVm = connectionDetailsVm;
            // Saving happens only after a connection succeeds, so the stored settings are ones
            // that have reached a service at least once.
            Messenger.Default.Register<IManagementService>(this, Constants.MessageToken.ConnectedToManagementService, proxy =>
            {
                SaveConnectionDetails(_connectionDetailsVm.ConnectionDetails);
            });
            // The string payload is ignored; the message only triggers the navigation.
            Messenger.Default.Register<string>(this, Constants.MessageToken.NavigateConnectionDetailsPage, OnNavigateToPage);
        }

        private void OnNavigateToPage(string empty)
        {
            // Ancestors are expanded first so that the node is visible in the tree when it is
            // selected on the next line.
            ExpandToRoot(this);
            IsSelected = true;
        }

        #region IsSelected
        #region Textbook Code: IsSelected Property
        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);
                    if(_isSelected)
                    {
                        Messenger.Default.Send(new NotificationMessage<ViewModelBase>(this, ConnectionDetailsVm, null), Constants.MessageToken.ChangeAdditionalPropertiesView);
                    }
                }
            }
        }
        #endregion
        #endregion // IsSelected
        #region ConnectionDetailsVM

        public ConnectionDetailsViewModel ConnectionDetailsVm
        {
            get { return _connectionDetailsVm; }
        }
        #endregion
        #region Methods
        #region ConnectionDetailsFilename
        /// <summary>
        /// Relative name under a ServerManager folder; AtlasFile adds the location root and the
        /// extension.
        /// </summary>
        private static string ConnectionDetailsFilename
        {
            get { return Path.Combine("ServerManager", CONNECTION_SETTINGS_FILE_NAME); }
        }
        #endregion // ConnectionDetailsFilename
        #region DecryptPassword
        /// <summary>
        /// Returns an empty string when decryption throws and logs the error, so a bad stored
        /// password loads as blank instead of stopping the load.
        /// </summary>
        private static string DecryptPassword(string encryptedPassword)
        {
            string ret = "";
            try
            {
                string chk;
                ret = DPAPI.Decrypt(encryptedPassword, STR_DPAPI_ENTROPY, out chk);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to decrypt password for Management Service connection: " + ex.Message, ex, EventLogEntryType.Error);
            }
            return ret;
        }
        #endregion
        #region LoadConnectionDetails
        public void LoadConnectionDetails()
        {
            // Read from the shared location with the same name and extension that
            // SaveConnectionDetails writes.
            ConnectionDetails conDetails = AtlasFile.Load<ConnectionDetails>(AtlasFile.AtlasIOLocation.Shared, ConnectionDetailsFilename, CONNECTION_SETTINGS_FILE_EXTENSION);
            // Only non-empty passwords are decrypted; an empty one stays empty.
            if (!string.IsNullOrEmpty(conDetails.Password)) { conDetails.Password = DecryptPassword(conDetails.Password); }
            _connectionDetailsVm.ConnectionDetails = conDetails;
        }
        #endregion
        #region SaveConnectionDetails
        /// <summary>
        /// Encrypts the password on a new ConnectionDetails filled by AssignFrom, so assigning the
        /// ciphertext never replaces the password string on the instance the view model holds.
        /// </summary>
        private void SaveConnectionDetails(ConnectionDetails connectionDetails)
        {
            var conDetailsToBeSaved = new ConnectionDetails();
            conDetailsToBeSaved.AssignFrom(connectionDetails);
            // The LocalMachine key type ties the ciphertext to this machine, so the file cannot be
            // decrypted on a different computer.
            if (!string.IsNullOrEmpty(conDetailsToBeSaved.Password)) conDetailsToBeSaved.Password = DPAPI.Encrypt(DPAPI.KeyType.LocalMachine, conDetailsToBeSaved.Password, STR_DPAPI_ENTROPY, null);
            AtlasFile.Save(conDetailsToBeSaved, AtlasFile.AtlasIOLocation.Shared, ConnectionDetailsFilename, CONNECTION_SETTINGS_FILE_EXTENSION);
        }
        #endregion
        #endregion // Methods

    }
}
