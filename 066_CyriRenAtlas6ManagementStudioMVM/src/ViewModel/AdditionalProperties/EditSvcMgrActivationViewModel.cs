/*
 * Edits the management service's license details (key, names, email) and two security switches,
 * and starts activation. The properties read and write a private LicenseDetails and
 * ManagementServiceConfig, which SetLicenseDetails fills from the connection view model at
 * construction and again on every connect or disconnect message. An initializing flag stops the
 * security setters from sending the config back while it is being loaded. Activation runs on a
 * background task through the connection view model, and a private override flag disables the
 * command during the call. Validation is exposed through IDataErrorInfo, with the message text
 * held in separate error properties.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class EditSvcMgrActivationViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Key recorded as activated; IsKeyActivated compares the current key with it, so editing
        /// the key after activation shows it as not activated until the same key is entered again.
        /// </summary>
        private string _activatedLicKey;
        readonly bool _stayConnectedAfterActivation;
        /// <summary>
        /// True only while SetLicenseDetails copies values in, so the security setters skip pushing
        /// the config to the service.
        /// </summary>
        private bool _isInitializing;
        /// <summary>
        /// Backing store for the license properties and the object handed to the activation call.
        /// </summary>
        private readonly LicenseDetails _licenseDetails;
        /// <summary>
        /// Config sent whole by UpdateServiceConfig; SetLicenseDetails copies Port,
        /// InactivityTimeout, MobilePublishLocation and the two switches into it.
        /// </summary>
        private readonly ManagementServiceConfig _svcConfig;
        private readonly ConnectionDetailsViewModel _connectionDetailsVm;
        /// <summary>
        /// Set while an activation call is in flight, so the Activate command stays disabled.
        /// </summary>
        private bool _overrrideDontAllowActivation;

        private bool _isAdvancedSettingsVisible;
        private bool _isSecuritySettingsVisible;

        public EditSvcMgrActivationViewModel(ConnectionDetailsViewModel connectionDetailsViewModel, bool stayConnectedAfterActivation, bool showAdvancedSettings)
        {
            _stayConnectedAfterActivation = stayConnectedAfterActivation;
            _connectionDetailsVm = connectionDetailsViewModel;
            _isAdvancedSettingsVisible = showAdvancedSettings;
            ActivateCommand = new RelayCommand(ActivateManagementService, CanActivateManagementService);
            // Only enabled while connected; the success result is discarded because failures are
            // already reported through the messenger.
            UpdateLicensingAdvancedSettingsCommand = new RelayCommand(() =>
                {
                    UpdateServiceConfig();
                }, ()=>IsConnected);
            // The payloads are ignored; both connecting and disconnecting reload the fields from
            // the connection view model.
            MessengerInstance.Register<IManagementService>(this, Constants.MessageToken.ConnectedToManagementService, proxy => OnConnectionStatusChanged(true));
            MessengerInstance.Register<ConnectionDetailsViewModel>(this, Constants.MessageToken.DisconnectedFromManagementService, cdvm => OnConnectionStatusChanged(false));
           
            // Both objects must exist before SetLicenseDetails runs, because the property setters
            // write into them.
            _licenseDetails = new LicenseDetails();
            _svcConfig = new ManagementServiceConfig();
            SetLicenseDetails();
        }

        private void ActivateManagementService()
        {
            // The confirmation only appears when the current key matches the key already
            // activated.
            if (IsKeyActivated)
            {
                var resConfirm= WpfMessageBoxHelper.ShowResult("This key is already activated...are you sure you want to activate it again?", "Confirm", 
                    MessageBoxButtonEnum.YesNo, MessageBoxImageEnum.Question);
                if (resConfirm == MessageBoxResultEnum.No)
                {
                    return;
                }
            }

            // Set before the task starts so the command is disabled at once; the setter raises
            // CanExecuteChanged.
            OverrideDontAllowActivation = true;
            _connectionDetailsVm.EventCompleted.Reset();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Receives this view model and the stay-connected flag; only a true result
                    // records the key as activated.
                    if (_connectionDetailsVm.ActivateManagementService(_licenseDetails, this, _stayConnectedAfterActivation))
                    {
                        _activatedLicKey = _licenseDetails.LicenseKey;
                    }

                    // Raised even on failure, so the activated indicator is re-evaluated either
                    // way.
                    RaisePropertyChanged(()=>IsKeyActivated);
                }
                finally
                {
                    // Runs in finally so the command is re-enabled even if activation throws.
                    OverrideDontAllowActivation = false;
                }
            });
        }

        internal bool CanActivateManagementService()
        {
            if (OverrideDontAllowActivation)
            {
                return false;
            }

            // The setter trims the key, so only its length is checked here: 36 characters, such as
            // 8-4-4-4-12 groups joined by hyphens; the email must also pass the format check.
            if (string.IsNullOrEmpty(LicenseKey) || LicenseKey.Length != 36 || string.IsNullOrEmpty((Email)) || !Helpers.IsEmailValidFormat(Email))
            {
                return false;
            }

            if (!IsConnected)
            {
                // When not connected, activation is allowed only if a connection could be made.
                if(!_connectionDetailsVm.CanConnect())
                {
                    return false;
                }
            }

            if (string.IsNullOrEmpty(FirstName) || string.IsNullOrEmpty((LastName)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false instead of throwing; the exception is sent on the Error token with a short
        /// caption.
        /// </summary>
        private bool UpdateServiceConfig()
        {
            bool success = false;

            try
            {
                _connectionDetailsVm.UpdateServiceConfig(_svcConfig);
                success = true;
            }
            catch (Exception ex)
            {
                MessengerInstance.Send(new NotificationMessage<Exception>(ex, "Failed to update service settings"), Constants.MessageToken.Error);
            }

            return success;
        }

        private void OnConnectionStatusChanged(bool isConnected)
        {
            SetLicenseDetails();
        }

        /// <summary>
        /// Called from the constructor and on every connection change, whether or not a connection
        /// exists.
        /// </summary>
        internal void SetLicenseDetails()
        {
            var licenseDetails = _connectionDetailsVm.LicenseDetails;
            var svcConfig = _connectionDetailsVm.GetServiceConfig();
            SetLicenseDetails(licenseDetails, svcConfig);
        }

        internal void SetLicenseDetails(LicenseDetails licenseDetails, ManagementServiceConfig svcConfig)
        {
            try
            {
                _isInitializing = true;
                LicenseKey = licenseDetails.LicenseKey;
                FirstName = licenseDetails.FirstName;
                LastName = licenseDetails.LastName;
                Email = licenseDetails.Email;
                // Company name has no property of its own and is copied straight into the backing
                // object.
                _licenseDetails.CompanyName = licenseDetails.CompanyName;
                IsKeyActivated = licenseDetails.IsActivated;

                // Set through the properties so change notifications fire, while the initializing
                // flag keeps them from sending the config back.
                ClientSideAuthentication = svcConfig.ClientSideAuthentication;
                SecurityDisabled = svcConfig.DisableSecurity;
                _svcConfig.Port = svcConfig.Port;
                _svcConfig.InactivityTimeout = svcConfig.InactivityTimeout;
                _svcConfig.MobilePublishLocation = svcConfig.MobilePublishLocation;

                // An empty activated key keeps IsKeyActivated false for an unactivated license.
                if (licenseDetails.IsActivated)
                {
                    _activatedLicKey = licenseDetails.LicenseKey;
                }
                else
                {
                    _activatedLicKey = "";
                }

                // IsConnected is computed from the connection view model and raises no
                // notification itself, so it is raised here.
                RaisePropertyChanged(()=>IsConnected);
                RaisePropertyChanged(()=>IsKeyActivated);
                ActivateCommand.RaiseCanExecuteChanged();
            }
            finally
            {
                // Reset in finally so later switch changes are sent even if loading threw.
                _isInitializing = false;
            }
        }

        public bool IsConnected => _connectionDetailsVm.IsConnected;

        public bool IsKeyActivated
        {
            // Case-insensitive: with IsActivated true and the activated key typed in other letter
            // case, this stays true; any other key gives false.
            get { return _licenseDetails.IsActivated && string.Compare(_licenseDetails.LicenseKey, _activatedLicKey,true)==0; }
            set
            {
                // Compares and sets the raw activated flag, not the combined value the getter
                // returns.
                if (_licenseDetails.IsActivated != value)
                {
                    _licenseDetails.IsActivated = value;
                    RaisePropertyChanged(() => IsKeyActivated);
                }
            }
        }

        private bool OverrideDontAllowActivation
        {
            get { return _overrrideDontAllowActivation; }
            set
            {
                if (_overrrideDontAllowActivation != value)
                {
                    _overrrideDontAllowActivation = value;
                    ActivateCommand.RaiseCanExecuteChanged();
                    RaisePropertyChanged(()=>IsKeyActivated);
                }
            }
        }

        public string LicenseKey
        {
            get { return _licenseDetails.LicenseKey; }
            set
            {
                // Trimmed so a pasted key with surrounding spaces still meets the 36-character
                // rule.
                string val = value == null ? null : value.Trim();

                if (_licenseDetails.LicenseKey != val)
                {
                    _licenseDetails.LicenseKey = val;
                    RaisePropertyChanged(() => LicenseKey);
                    // A new key can change the activated state and whether activation is allowed.
                    RaisePropertyChanged(()=>IsKeyActivated);
                    ActivateCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string FirstName
        {
            get { return _licenseDetails.FirstName; }
            set
            {
                if (_licenseDetails.FirstName != value)
                {
                    _licenseDetails.FirstName = value;
                    RaisePropertyChanged(() => FirstName);
                }
            }
        }

        public string LastName
        {
            get { return _licenseDetails.LastName; }
            set
            {
                if (_licenseDetails.LastName != value)
                {
                    _licenseDetails.LastName = value;
                    RaisePropertyChanged(() => LastName);
                }
            }
        }

        public string Email
        {
            get { return _licenseDetails.Email; }
            set
            {
                if (_licenseDetails.Email != value)
                {
                    _licenseDetails.Email = value;
                    RaisePropertyChanged(() => Email);
                }
            }
        }

        public bool IsAdvancedSettingsVisible
        {
            get { return _isAdvancedSettingsVisible; }
            set
            {
                if (_isAdvancedSettingsVisible != value)
                {
                    _isAdvancedSettingsVisible = value;
                    RaisePropertyChanged(() => IsAdvancedSettingsVisible);
                }
            }
        }

        public bool ClientSideAuthentication
        {
            get { return _svcConfig.ClientSideAuthentication; }
            set
            {
                if (_svcConfig.ClientSideAuthentication != value)
                {
                    _svcConfig.ClientSideAuthentication = value;
                    // Example: ticking the box sets true, the update throws, the value goes back
                    // to false, and the notification below makes the UI show false again.
                    if (!_isInitializing && !UpdateServiceConfig())
                    {
                        _svcConfig.ClientSideAuthentication = !value;
                    }

                    RaisePropertyChanged(() => ClientSideAuthentication);
                }
            }
        }

        public bool SecurityDisabled
        {
            get { return _svcConfig.DisableSecurity; }
            set
            {
                if (_svcConfig.DisableSecurity != value)
                {
                    _svcConfig.DisableSecurity = value;
                    // Same revert-on-failure rule as ClientSideAuthentication.
                    if (!_isInitializing && !UpdateServiceConfig())
                    {
                        _svcConfig.DisableSecurity = !value;
                    }

                    RaisePropertyChanged(() => SecurityDisabled);
                }
            }
        }

        public bool IsSecuritySettingsVisible
        {
            get { return _isSecuritySettingsVisible; }
            set
            {
                if (_isSecuritySettingsVisible != value)
                {
                    _isSecuritySettingsVisible = value;
                    RaisePropertyChanged(() => IsSecuritySettingsVisible);
                    // The link text depends on visibility, so it is raised alongside it.
                    RaisePropertyChanged(() => SecuritySettingsShowHideText);
                }
            }
        }

        public string SecuritySettingsShowHideText => _isSecuritySettingsVisible ? "hide" : "show";

        private string _emailErr;
        public string EmailError
        {
            get { return _emailErr; }
            set
            {
                if (_emailErr != value)
                {
                    _emailErr = value;
                    RaisePropertyChanged(() => EmailError);
                }
            }
        }

        private string _licenseKeyErr;

        public string LicenseKeyError
        {
            get { return _licenseKeyErr; }
            set
            {
                if (_licenseKeyErr != value)
                {
                    _licenseKeyErr = value;
                    RaisePropertyChanged(() => LicenseKeyError);
                }
            }
        }

        public RelayCommand ActivateCommand { get; private set; }

        public RelayCommand UpdateLicensingAdvancedSettingsCommand { get; private set; }

        #region Security Settings

        private RelayCommand _toggleViewSecuritySettingsCmd;
        public RelayCommand ToggleViewSecuritySettingsCommand
        {
            get
            {
                if (_toggleViewSecuritySettingsCmd == null)
                {
                    _toggleViewSecuritySettingsCmd =
                        new RelayCommand(() => { IsSecuritySettingsVisible = !_isSecuritySettingsVisible; });
                }
                return _toggleViewSecuritySettingsCmd;
            }
        }

        #endregion
        
        #region IDataErrorInfo
        /// <summary>
        /// No object-level error is reported; only single fields are validated.
        /// </summary>
        public string Error => "";

        /// <summary>
        /// Returns the marker "Error" for a failing field; the readable message goes into
        /// EmailError or LicenseKeyError, which the getter sets as a side effect.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                if (columnName == "Email")
                {
                    // An empty email is not flagged here, although CanActivateManagementService
                    // still requires one.
                    if (!string.IsNullOrEmpty(Email) && !Helpers.IsEmailValidFormat(Email))
                    {
                        EmailError = "Please enter a valid email address";
                        result = "Error";
                    }
                    else
                    {
                        EmailError = null;
                    }
                }
                else if (columnName == "LicenseKey")
                {
                    // Only the length is checked, not the hex digits or hyphen positions shown in
                    // the message.
                    if (!string.IsNullOrEmpty(LicenseKey) && LicenseKey.Length!=36)
                    {
                        LicenseKeyError = "Please enter a valid license key 36 characters long in the form ########-####-####-" +
                                          "####-############";
                        result = "Error";
                    }
                    else
                    {
                        LicenseKeyError = null;
                    }
                }
                return result;
            }
        }
        #endregion

    }
}
