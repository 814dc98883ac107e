/*
 * Edits the service configuration's port, inactivity timeout, mobile publish location and two
 * security flags by reading and writing one ManagementServiceConfig object directly, setting
 * HasChanged on any real edit. On connect the object is replaced with the one fetched through the
 * connection view model; on disconnect it is replaced with a fresh default one. In both cases the
 * bound properties are then re-raised. Save normalises the publish location, warns when the port
 * differs from the loaded one and hands the whole object back. OkCommand saves and then closes the
 * modal window, while UpdateCommand saves and leaves it open.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class EditSvcMgrAdditionalSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Port as last loaded; Save compares against it to decide whether to warn that a restart
        /// is needed.
        /// </summary>
        int _initialPort;
        ManagementServiceConfig _serviceConfig;
        private RelayCommand _editPublishLocationsCmd;

        public EditSvcMgrAdditionalSettingsViewModel(ManagementServiceConfig serviceConfig)
        {
            _serviceConfig = serviceConfig;
            _initialPort = serviceConfig.Port;

            MessengerInstance.Register<IManagementService>(this, Constants.MessageToken.ConnectedToManagementService,
                proxy =>
                {
                    OnConnectionStatusChanged(true);
                });

            MessengerInstance.Register<ConnectionDetailsViewModel>(this, Constants.MessageToken.DisconnectedFromManagementService,
                cdvm =>
                {
                    OnConnectionStatusChanged(false);
                });
        }

        private void OnConnectionStatusChanged(bool isConnected)
        {
            if (isConnected)
            {
                // A reconnect reloads the configuration from the service, replacing the object
                // that held any unsaved edits.
                _serviceConfig = ViewModelLocator.ConnectionDetailsViewModelStatic.GetServiceConfig();
            }
            else
            {
                _serviceConfig = new ManagementServiceConfig();
            }

            // The baseline port is reset on each reload, so the restart notice compares against
            // what was last loaded rather than the first value seen.
            _initialPort = _serviceConfig.Port;

            RaisePropertyChanged(() => Port);
            RaisePropertyChanged(() => UserInactivityTimeout);
            RaisePropertyChanged(() => MobilePublishLocation);
            RaisePropertyChanged(() => ClientSideAuthentication);
            RaisePropertyChanged(() => SecurityDisabled);
        }

        #region public properties

        public bool ClientSideAuthentication
        {
            get { return _serviceConfig.ClientSideAuthentication; }
            set
            {
                if (_serviceConfig.ClientSideAuthentication != value)
                {
                    HasChanged = true;
                    _serviceConfig.ClientSideAuthentication = value;
                    RaisePropertyChanged(() => ClientSideAuthentication);
                }
            }
        }

        public bool SecurityDisabled
        {
            get { return _serviceConfig.DisableSecurity; }
            set
            {
                if (_serviceConfig.DisableSecurity != value)
                {
                    HasChanged = true;
                    _serviceConfig.DisableSecurity = value;
                    RaisePropertyChanged(() => SecurityDisabled);
                }
            }
        }

        public string MobilePublishLocation
        {
            get { return _serviceConfig.MobilePublishLocation; }
            set
            {
                if (_serviceConfig.MobilePublishLocation != value)
                {
                    HasChanged = true;

                    _serviceConfig.MobilePublishLocation = value;
                    RaisePropertyChanged(() => MobilePublishLocation);
                }
            }
        }

        /// <summary>
        /// Nullable so the view can hold an empty field; clearing it stores 0. An int compared with
        /// null is never equal, so a null value always marks the config changed, even when the
        /// stored port is already 0.
        /// </summary>
        public int? Port
        {
            get
            {
                return _serviceConfig.Port;
            }
            set
            {
                if (_serviceConfig.Port != value)
                {
                    HasChanged = true;
                    _serviceConfig.Port = value ?? 0;
                    RaisePropertyChanged(() => Port);
                }
            }
        }

        public TimeSpan UserInactivityTimeout
        {
            get
            {
                // The config keeps the timeout in milliseconds: 300000 reads back as five minutes,
                // and setting 00:05:00 stores 300000.
                return TimeSpan.FromMilliseconds(_serviceConfig.InactivityTimeout);
            }

            set
            {
                if (_serviceConfig.InactivityTimeout != value.TotalMilliseconds)
                {
                    HasChanged = true;
                    _serviceConfig.InactivityTimeout = value.TotalMilliseconds;
                    RaisePropertyChanged(() => UserInactivityTimeout);
                }
            }
        }

        public bool UserInactivityTimeoutChanged
        {
            get
            {
                return true;
            }
            // Writing this flag sets HasChanged directly, so the view can mark or clear pending
            // changes without editing a value.
            set
            {
                if (HasChanged != value)
                {
                    HasChanged = value;
                }
            }
        }

        public bool HasChanged
        {
            get;
            private set;
        }

        public RelayCommand OkCommand
        {
            get
            {
                // Created on first read and reused; it runs SaveAndClose, which closes the modal
                // window only when Save returned true.
                return _editPublishLocationsCmd ?? (_editPublishLocationsCmd = new RelayCommand(() => SaveAndClose()));
            }
        }

        private void SaveAndClose()
        {
            if (Save())
            {
                MessengerInstance.Send<bool>(true, Constants.MessageToken.CloseModalWindow);
            }
        }

        private RelayCommand _updateCmd;

        public RelayCommand UpdateCommand
        {
            get
            {
                // Enabled only while HasChanged is true; unlike OkCommand, it leaves the window
                // open after saving.
                return _updateCmd ?? (_updateCmd = new RelayCommand(() => Save(), () => HasChanged));
            }
        }

        private bool Save()
        {
            bool success = false;

            try
            {
                // Example: loaded with port 8080 and changed to 8081, the notice appears; changing
                // it back to 8080 before saving shows nothing.
                if (_initialPort != _serviceConfig.Port)
                {
                    WpfMessageBoxHelper.Show("The new service port will not take effect until you restart the Atlas Management service", null, MessageBoxButtonEnum.OK, MessageBoxImageEnum.Information, null, false);
                }

                // A publish location made only of whitespace is stored as null; any other value
                // loses its surrounding spaces, so "  abc " is saved as "abc".
                if(_serviceConfig.MobilePublishLocation != null)
                {
                    _serviceConfig.MobilePublishLocation = _serviceConfig.MobilePublishLocation.Trim();
                    if (_serviceConfig.MobilePublishLocation.Length == 0)
                    {
                        _serviceConfig.MobilePublishLocation = null;
                    }
                }

                ViewModelLocator.ConnectionDetailsViewModelStatic.UpdateServiceConfig(_serviceConfig);
                // HasChanged and success are set only after the update call returns; if it throws,
                // the message is shown, the edits stay pending and Save returns false.
                HasChanged = false;
                success = true;
            }
            catch (Exception e)
            {
                WpfMessageBoxHelper.Show(e.Message, null, MessageBoxButtonEnum.OK, MessageBoxImageEnum.None, null, false);
            }

            return success;
        }

        #endregion
    }
}
