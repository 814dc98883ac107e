/*
 * Coordinates the Atlas client service window: it owns the login, activation, preferences and
 * connection-config sub models and uses them for license activation, validation and import, cache
 * clearing, and loading and saving settings. The constructor builds the sub models, loads user
 * settings, login settings and connection configs in that order, then takes a cloned snapshot of
 * the selected connection as the active config. Licensing goes one of two ways: through
 * ClientService when the login settings call for server-based licensing, or locally through
 * LicUtil. Errors are reported to the view through NotifyMessage rather than thrown to callers.
 */
namespace CyriRen.Atlas40.AtlasClientServiceApp.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;
    using System.Xml;

    using CyriRen.Atlas40.AtlasClientServiceAppShared;
    using CyriRen.Atlas40.AtlasCommon;
    using CyriRen.Atlas40.AtlasCommon.Client;
    using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
    using CyriRen.Atlas40.AtlasCommon.UserInterface;
    using CyriRen.Atlas40.AtlasCommonClient;
    using License = CyriRen.Atlas40.AtlasCommon.LicensingUtilities.License;

    public class AtlasClientViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Format for save failures; the placeholder receives the exception message.
        /// </summary>
        private const string STR_SAVE_ERROR_MESSAGE = "Error: {0}";
        private const string STR_ACTIVATION_SUCCESS = "Activation completed successfully.";
        private const string STR_ACTIVATION_REQUIRED = "Your copy of Atlas requires activation.";
        /// <summary>
        /// Placeholder receives the active connection's title, both here and in the next message.
        /// </summary>
        private const string STR_CLEARING_CACHE = "Clearing cache for {0}";
        private const string STR_CACHE_CLEARED = "'{0}' cache cleared";
        private const string STR_INVALID_LICENSE_FILE = "Invalid license file.";
        private const string STR_LICENSE_ACTIVATION_ERROR_MESSAGE =
            "Exception occured while trying to activate using local licensing server. ";
        private const string STR_CONNECTION_CONFIG_EXTENSION = "*.AtlasConfig";

        private readonly ActivationViewModel _activationViewModel;
        /// <summary>
        /// Set only in the constructor and readonly after that, so it keeps the connection selected
        /// at startup even if the combobox selection changes later.
        /// </summary>
        private readonly AtlasUserConfig _activeConfig;
        private readonly IAtlasClientView _atlasClientView;
        private readonly ConnectionConfigViewModel _connectionConfigViewModel;
        private readonly LoginViewModel _loginViewModel;
        private readonly PreferencesViewModel _preferencesViewModel;
        private readonly AtlasClientViewValidation _viewValidation;

        /// <summary>
        /// Backing field for ClientState; the setter raises change notification and refreshes view
        /// validation.
        /// </summary>
        private AtlasClientState _clientState;
        /// <summary>
        /// On-disk settings read by LoadUserSettings; SaveSettings reads fresh settings from
        /// ClientService instead of writing this instance back.
        /// </summary>
        private AtlasUserSettings _userSettings;

        /// <summary>
        /// The sub models must exist before LoadSettings runs, because loading writes into the
        /// preferences, login and connection-config models.
        /// </summary>
        public AtlasClientViewModel(IAtlasClientView atlasClientView)
        {
            this._atlasClientView = atlasClientView;
            this._loginViewModel = new LoginViewModel(this);
            this._activationViewModel = new ActivationViewModel(this);
            this._preferencesViewModel = new PreferencesViewModel(this);
            this._viewValidation = new AtlasClientViewValidation(this);
            this._connectionConfigViewModel = new ConnectionConfigViewModel();

            // Connection configs are loaded here, so GetSelectedConnection below can see the
            // current selection.
            this.LoadSettings();
            if (this._activeConfig == null)
            {
                // Without a selection the active config is an empty AtlasUserConfig rather than
                // null, which lets GetActiveConnectionTitle dereference it.
                this._activeConfig = new AtlasUserConfig();
                AtlasUserConfig selected = this.GetSelectedConnection();
                if (selected != null)
                {
                    // A clone is stored, so later edits to the selected config in the connection
                    // list do not change the active config.
                    this._activeConfig = selected.Clone();
                }
            }
        }

        public AtlasClientViewValidation ViewValidation
        {
            get
            {
                return this._viewValidation;
            }
        }

        public void NotifyViewStateChanged()
        {
            this.ViewValidation.NotifyViewStateChanged();
        }

        /// <summary>
        ///     Connection to the view
        /// </summary>
        public IAtlasClientView AtlasClientView
        {
            get
            {
                return this._atlasClientView;
            }
        }

        /// <summary>
        ///     The current instance's state
        /// </summary>
        public AtlasClientState ClientState
        {
            get
            {
                return this._clientState;
            }
            // Order matters: property listeners are told first, then view validation re-evaluates
            // against the new state.
            set
            {
                this._clientState = value;
                this.NotifyPropertyChanged("ClientState");
                this.ViewValidation.NotifyViewStateChanged();
            }
        }

        /// <summary>
        ///     Sub model for login
        /// </summary>
        public LoginViewModel LoginViewModel
        {
            get
            {
                return this._loginViewModel;
            }
        }

        /// <summary>
        ///     Sub model for activation
        /// </summary>
        public ActivationViewModel ActivationViewModel
        {
            get
            {
                return this._activationViewModel;
            }
        }

        /// <summary>
        /// Generate license
        /// </summary>
        public License GenerateLicense()
        {
            // Builds a license request for this machine from the machine hash, the build number
            // and the virtual machine check; the remaining positional arguments are left at null,
            // zero, false or default values.
            var license = new License(
                              null,
                              string.Empty,
                              default(DateTime),
                              0,
                              0,
                              false,
                              MachineInfo.GenerateHash(),
                              null,
                              default(DateTime),
                              default(LicType),
                              AtlasVersion.BuildNumber,
                              MachineInfo.IsInVirtualMachine(),
                              false,
                              false,
                              false,
                              null,
                              0)
                              {
                                  FirstName = LicUtil.Encrypt(this.ActivationViewModel.FirstName),
                                  LastName = LicUtil.Encrypt(this.ActivationViewModel.LastName),
                                  Email = LicUtil.Encrypt(this.ActivationViewModel.Email),
                                  LicenseKey = this.ActivationViewModel.LicenseKey
                              };

            // First name, last name and email are encrypted with LicUtil.Encrypt, while the
            // license key is passed as typed.
            return license;
        }

        /// <summary>
        ///     Activate license
        /// </summary>
        public void ActivateLicense()
        {
            // Nothing is attempted and no message is shown when the activation details fail
            // validation.
            if (this.ActivationViewModel.ValidateActivationDetails())
            {
                try
                {
                    // This call is outside the inner try, so its failures reach the outer catch
                    // and are shown as full exception text.
                    bool isServerBasedLicensing = ClientService.IsServerBasedLicensing(this.LoginViewModel.LoginSettings);
                    try
                    {
                        string errorMsg;
                        if (isServerBasedLicensing)
                        {
                            ConcurrentLicenseType concurrentLicenseType;
                            // Maps the selected option index to a concurrent license type; any
                            // index other than Concurrent or Shared, including -1 for no
                            // selection, becomes SingleUse.
                            switch (this.ActivationViewModel.SelectedLicenseOptionsIndex)
                            {
                                case (int)View.AtLicenseType.Concurrent:
                                    concurrentLicenseType = ConcurrentLicenseType.Concurrent;
                                    break;
                                case (int)View.AtLicenseType.Shared:
                                    concurrentLicenseType = ConcurrentLicenseType.Shared;
                                    break;
                                default:
                                    concurrentLicenseType = ConcurrentLicenseType.SingleUse;
                                    break;
                            }

                            errorMsg = ClientService.Activate(this.GenerateLicense(), this.LoginViewModel.LoginSettings, concurrentLicenseType);
                        }
                        else
                        {
                            string domainName;
                            string loginName;
                            // Splits the typed username into login and domain parts for the local
                            // LicUtil activation.
                            ClientService.ExtractUserNameAndDomain(this.LoginViewModel.Username, out loginName, out domainName);
                            var result = LicUtil.ActivateLicense(this.GenerateLicense(), null, domainName, loginName, this.LoginViewModel.Password, AtlasFile.AtlasIOLocation.Local, false, false, false);
                            errorMsg = result.ErrorMsg;
                        }

                        // A null or empty error message counts as success for both licensing
                        // paths.
                        if (string.IsNullOrEmpty(errorMsg))
                        {
                            this.AtlasClientView.NotifyMessage(STR_ACTIVATION_SUCCESS);

                            //clear the license key field on success
                            this.ActivationViewModel.LicenseKey = string.Empty;

                            //re-validate login after successful activation
                            this.LoginViewModel.ValidatedLoginAsync(null);
                        }
                        else
                        {
                            // Only server-based failures are also written to the event log; local
                            // failures appear only in the view.
                            if (isServerBasedLicensing)
                            {
                                AtlasEventLog.Write(STR_LICENSE_ACTIVATION_ERROR_MESSAGE + errorMsg, EventLogEntryType.Error);
                            }

                            this.AtlasClientView.NotifyMessage(
                                errorMsg,
                                NotificationType.Warning,
                                NotificationMessageType.Alert);
                        }
                    }
                    catch (CommunicationException ex)
                    {
                        // Communication failures show just the exception message, while other
                        // exceptions below show the full ToString text.
                        this.AtlasClientView.NotifyMessage(ex.Message, NotificationType.Warning, NotificationMessageType.Alert, ex);
                    }
                    catch (Exception ex)
                    {
                        if (isServerBasedLicensing)
                        {
                            AtlasEventLog.Write(STR_LICENSE_ACTIVATION_ERROR_MESSAGE, ex);
                        }

                        this.AtlasClientView.NotifyMessage(
                            ex.ToString(),
                            NotificationType.Warning,
                            NotificationMessageType.Alert,
                            ex);
                    }
                }
                catch (Exception ex)
                {
                    this.AtlasClientView.NotifyMessage(
                        ex.ToString(),
                        NotificationType.Warning,
                        NotificationMessageType.Alert,
                        ex);
                }
            }
        }

        /// <summary>
        /// Validate license
        /// </summary>
        public string ValidateLicense()
        {
            // After LoadLoginSettings this is the same LoginSettings instance the login model
            // uses, so credentials typed at login apply here too.
            LoginSettings loginSettings = this.PreferencesViewModel.LoginSettings;

            bool isServerBasedLicensing = ClientService.IsServerBasedLicensing(loginSettings);
            string errorMsg;
            if (isServerBasedLicensing)
            {
                // With server licensing and no license on the server, the activation-required
                // message is returned without calling Validate.
                if (ClientService.LicenseExist(loginSettings))
                {
                    errorMsg = ClientService.Validate(this.GenerateLicense(), loginSettings);
                }
                else
                {
                    errorMsg = STR_ACTIVATION_REQUIRED;
                }
            }
            else
            {
                string domainName;
                string loginName;
                ClientService.ExtractUserNameAndDomain(
                    loginSettings.Username, out loginName, out domainName);
                var result = LicUtil.ValidateLicense(
                    this.GenerateLicense(), null, loginName, domainName, loginSettings.Password, AtlasFile.AtlasIOLocation.Local, false, false, false);
                errorMsg = result.ErrorMsg;
            }

            // Returns the message from whichever path ran; ActivateLicense treats null or empty as
            // success, and callers can read it the same way.
            return errorMsg;
        }

        public bool ImportLicense(string fileName)
        {
            // True only when the file parsed and both LicUtil save calls finished without
            // throwing.
            bool result = false;
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver the loader does not fetch external resources named in the
                // document.
                doc.XmlResolver = null;
                doc.Load(fileName);
                LicUtil.SaveLicenseFile(doc);
                LicUtil.SaveDate(true);
                result = true;
            }
            catch (XmlException ex)
            {
                // Malformed XML gets a short invalid-license message; any other failure, such as a
                // missing file, shows the full exception text.
                this.AtlasClientView.NotifyMessage(STR_INVALID_LICENSE_FILE, NotificationType.Warning, NotificationMessageType.Alert, ex);
            }
            catch (Exception ex)
            {
                this.AtlasClientView.NotifyMessage(
                    ex.ToString(), NotificationType.Warning, NotificationMessageType.Alert, ex);
            }

            return result;
        }

        #region PRIVATE METHODS

        private void LoadUserSettings()
        {
            this.UserSettings = ClientService.GetSettings();
            // Copies the shared config path into preferences so the preferences model shows what
            // is on disk.
            this.PreferencesViewModel.SharedConfigFilePath = this.UserSettings.SharedConfigFilePath;
        }

        /// <summary>
        ///  Gets the title of the active connection config
        /// </summary>
        public string GetActiveConnectionTitle()
        {
            // _activeConfig is never null after construction, so this does not need a null check.
            return this.GetActiveConnection().Title;
        }

        /// <summary>
        /// Gets the active config
        /// </summary>
        public AtlasUserConfig GetActiveConnection()
        {
            return this._activeConfig;
        }

        /// <summary>
        /// Gets the selected config (in the combobox)
        /// </summary>
        public AtlasUserConfig GetSelectedConnection()
        {
            AtlasUserConfig config = null;
            // Returns null when the connection-config model has no active entry.
            if (this.ConnectionConfigViewModel.ActiveConnectionConfig != null)
            {
                config = this.ConnectionConfigViewModel.ActiveConnectionConfig.ConnectionConfig;
            }

            return config;
        }

        /// <summary>
        /// Gets the selected connection's title
        /// </summary>
        public string GetSelectedConnectionTitle()
        {
            // Needs a selected connection, since a null from GetSelectedConnection is dereferenced
            // directly.
            return this.GetSelectedConnection().Title;
        }

        /// <summary>
        /// Clears the cache of the active config
        /// </summary>
        public void ClearActiveCache()
        {
            // Logs out before clearing, so the session does not keep using the cache that is being
            // removed.
            if (ClientService.IsLoggedIn())
            {
                this.LoginViewModel.Logout();
            }

            AtlasUserConfig activeConfig = this._activeConfig;
            if (activeConfig != null)
            {
                // The two notifications bracket ClearCache; if ClearCache throws, the exception
                // reaches the caller and the completion message is not shown.
                this.AtlasClientView.NotifyMessage(
                    string.Format(STR_CLEARING_CACHE, this.GetActiveConnectionTitle()),
                    NotificationType.Information,
                    NotificationMessageType.Event);

                // Every cache file the client service wrote for the configuration's connections.
                ClientServiceIO.ClearCache(activeConfig);

                this.AtlasClientView.NotifyMessage(
                    string.Format(STR_CACHE_CLEARED, this.GetActiveConnectionTitle()),
                    NotificationType.Information,
                    NotificationMessageType.Event);
            }
        }

        public ConnectionConfigViewModel ConnectionConfigViewModel
        {
            get
            {
                return this._connectionConfigViewModel;
            }
        }

        /// <summary>
        /// Loads connection config settings to the corresponding models
        /// </summary>
        private void LoadConnectionConfigSettings()
        {
            // Both the local and the shared connection settings are given to the connection-config
            // model, along with the preferences model.
            this.ConnectionConfigViewModel.LoadConnectionConfigs(this._preferencesViewModel, ClientServiceIO.GetLocalConnectionSettings(), ClientServiceIO.GetSharedConnectionSettings());
        }

        /// <summary>
        ///     User preferences sub model
        /// </summary>
        public PreferencesViewModel PreferencesViewModel
        {
            get
            {
                return this._preferencesViewModel;
            }
        }

        /// <summary>
        ///     Saves login settings of all models to the user settings file
        /// </summary>
        private void SaveLoginSettings()
        {
            // Stores the active connection's title as ActiveConfigName before saving; if there is
            // no active entry, the previous name is kept.
            if (this.ConnectionConfigViewModel.ActiveConnectionConfig != null)
            {
                this._preferencesViewModel.ActiveConfigName = this.ConnectionConfigViewModel.ActiveConnectionConfig.Title;
            }

            try
            {
                // Save failures are reported here as Error alerts and not rethrown, so
                // SaveSettings's catch never sees them.
                this._loginViewModel.LoginSettings.Save();
            }
            catch (Exception ex)
            {
                this.AtlasClientView.NotifyMessage(
                    string.Format("Failed to save login settings: {0}", ex.Message),
                    NotificationType.Error,
                    NotificationMessageType.Alert,
                    ex);
            }
        }

        /// <summary>
        ///     Loads login settings of all models from the user settings file
        /// </summary>
        private void LoadLoginSettings()
        {
            LoginSettings settings = LoginSettings.Load();
            // The same LoginSettings instance is shared by the login and preferences models, so
            // edits made in either are visible in the other.
            this._loginViewModel.LoginSettings = this._preferencesViewModel.LoginSettings = settings;

            if (!this._loginViewModel.LoginSettings.AddInOptionsExist)
            {
                // When the settings have no add-in options, all four add-ins are turned on and
                // AddInOptionsExist is set, so a later load does not reset choices the user made
                // once these settings are saved.
                this._loginViewModel.LoginSettings.AddInExcel = this._loginViewModel.LoginSettings.AddInOutlook =
                                                                this._loginViewModel.LoginSettings.AddInPowerPoint =
                                                                this._loginViewModel.LoginSettings.AddInWord =
                                                                this._loginViewModel.LoginSettings.AddInOptionsExist = true;
            }
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        ///     On-disk settings
        /// </summary>
        public AtlasUserSettings UserSettings
        {
            get
            {
                return this._userSettings;
            }


            // Setting this raises no PropertyChanged notification.
            set
            {
                this._userSettings = value;
            }
        }

        /// <summary>
        ///     Saves all settings
        /// </summary>
        public void SaveSettings()
        {
            // Steps run in order and stop at the first exception; anything saved before the
            // failure stays saved, and the error is shown as an alert.
            try
            {
                // save connection settings
                AtlasUserConfigurations configuration = this.ConnectionConfigViewModel.GetConnectionConfigurations(ConnectionConfigViewModel.ConnectionConfigType.Local);

                // saving only local config since connection config for shared is save via admin console and read-only to all
                ClientServiceIO.Save(configuration, null);

                // Client app's config
                string logPath = this.ConnectionConfigViewModel.ActiveConnectionConfig.LogPath;
                // Logging is enabled only when a log path is set and LoggingEnabled is true; for
                // example, an empty LogPath with LoggingEnabled true gives false.
                bool logEnabled = !string.IsNullOrEmpty(logPath) && this.ConnectionConfigViewModel.ActiveConnectionConfig.LoggingEnabled;

                // ActiveConnectionConfig is dereferenced without a check; with no active entry,
                // the resulting exception lands in the catch below, after the local connection
                // configs have already been saved.
                AtlasClientServiceAppConfigIO.Save(
                    logEnabled,
                    logPath,
                    this.ConnectionConfigViewModel.ActiveConnectionConfig.WebService);

                // Client config file
                AtlasUserSettings clientSettings = ClientService.GetSettings();
                clientSettings.SharedConfigFilePath = this.PreferencesViewModel.SharedConfigFilePath;
                clientSettings.GeneralSettings.SharedPath = this.ConnectionConfigViewModel.ActiveConnectionConfig.SharedPath;
                clientSettings.GeneralSettings.LocalCustomPath = this.ConnectionConfigViewModel.ActiveConnectionConfig.LocalCustomPath;
                clientSettings.SaveSettings();

                this.SaveLoginSettings();
            }
            catch (Exception ex)
            {
                this.AtlasClientView.NotifyMessage(
                    string.Format(STR_SAVE_ERROR_MESSAGE, ex.Message), NotificationType.Warning, NotificationMessageType.Alert, ex);
            }
        }

        /// <summary>
        ///     Loads all settings
        /// </summary>
        public void LoadSettings()
        {
            // Order matters: user settings set the shared config path, login settings wire up the
            // shared LoginSettings, and only then are connection configs loaded with the
            // preferences model.
            this.LoadUserSettings();
            this.LoadLoginSettings();
            this.LoadConnectionConfigSettings();
        }

        #endregion

        #region NotifyProperty changed

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string property)
        {
            // With no subscribers the event is null, and the check skips raising it.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
