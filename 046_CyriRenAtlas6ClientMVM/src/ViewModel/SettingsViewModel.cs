/*
 * Backs the settings view. Host and port are written straight into ApplicationConfig, WCF trace
 * logging is read from and written to the exe config's system.diagnostics section, and the view
 * also holds the UI language and a growing list of system notifications. The constructor loads
 * settings and logging values first, then the language, then creates the notification list and
 * enables its collection synchronization before the messenger handlers that add to it are
 * registered. LogonStateChanged messages switch AllowEdit. At startup the application config is
 * re-saved to the roaming location and CanUpdateApplicationConfigXml records whether that worked,
 * while CanSaveAppConfig lazily probes whether the exe config is writable before any logging
 * change is saved.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.CommonClient;
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Windows.Data;

namespace CyriRen.Atlas6.Client.MVM.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm/getstarted
    /// </para>
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Appended to the folder picked in the folder dialog to form LoggingPath.
        /// </summary>
        private const string LOGGING_FILE_NAME = "app_tracelog.svclog";
        /// <summary>
        /// Lock shared with WPF, so notifications added from worker threads are coordinated with
        /// the view's reads of the list.
        /// </summary>
        private object _syncRoot;
        private string _hostName;
        private int _port;
        private string _loggingPath;
        private bool _loggingEnabled;
        public ApplicationConfig AppConfig { get; private set; }
        public ClientConfig ClientConfig { get; private set; }
        /// <summary>
        /// Null means the exe config has not been probed yet; the first read of CanSaveAppConfig
        /// fills it.
        /// </summary>
        private bool? _canSaveAppConfig;

        public ObservableCollection<SystemNotificationLog> SystemNotificationMessageList { get; set; }

        public SettingsViewModel(ApplicationConfig appConfig, ClientConfig clientConfig)
        {
            AppConfig = appConfig;
            ClientConfig = clientConfig;
            // Goes through the HostName and Port setters, which write the same values back into
            // AppConfig.
            PopulateSettings();
            // Fills the backing fields directly, so reading the logging settings at startup
            // triggers no save.
            InitLoggingProperties();

            InitiateLanguage();

            SystemNotificationMessageList = new ObservableCollection<SystemNotificationLog>();

            _syncRoot = new object();

            // Must come after the list is created and before the handler that adds to it is
            // registered.
            BindingOperations.EnableCollectionSynchronization(SystemNotificationMessageList, _syncRoot);
            // The handler may run on whichever thread sent the notice, which is why it takes the
            // same lock WPF uses.
            Messenger.Default.Register<SystemNotificationLog>(this, Constants.MessageToken.ClientEventMessages, (newMessage) => { lock (_syncRoot) { SystemNotificationMessageList.Add(newMessage); } });

            // receive notification on logon status for all services
            Messenger.Default.Register<ServiceConnectionState>(this, Constants.MessageToken.LogonStateChanged, (connectionStatus) =>
            {
                // Connecting and Connected disable editing. AllowEdit stays at its default false
                // until the first message arrives.
                AllowEdit = (connectionStatus == ServiceConnectionState.Disconnected || connectionStatus == ServiceConnectionState.Error);
            });

            // Because I have to use app.config for new .net service config, it's not entirely flexible if we want the client to be deployed using something like
            // ClickOnce which assumes application data is readonly by default.
            // Gracefully handle saving to app.config if we are not running as administrator or not allowed to write to app.config
            try
            {
                // Saving client's config every time we start up app, preserve current settings in the case we add new fields that needs to be populated after software upgrade
                AtlasFile.Save(AppConfig, AtlasFile.AtlasIOLocation.Roaming);

                // Reaching this line means the roaming save succeeded. Both catch blocks below
                // leave the flag false, and an access denial is logged only as Information.
                CanUpdateApplicationConfigXml = true;
            }
            catch (UnauthorizedAccessException r)
            {
                CanUpdateApplicationConfigXml = false;

                AtlasEventLog.Write("SettingsViewModel", r, EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                CanUpdateApplicationConfigXml = false;

                AtlasEventLog.Write(ex);
            }
        }

        public string HostName
        {
            get { return _hostName; }
            set
            {
                // AppConfig is updated before the change notice, and even when the value has not
                // changed.
                AppConfig.ManagementServiceServer = value;
                Set(() => HostName, ref _hostName, value);
            }
        }

        public int Port
        {
            get { return _port; }
            set
            {
                AppConfig.ManagementServicePort = value;
                Set(() => Port, ref _port, value);
            }
        }

        public string LoggingPath
        {
            get { return _loggingPath; }
            set
            {
                // Set returns true only on a real change, so the config file is rewritten only
                // when the path actually differs.
                if (Set(() => LoggingPath, ref _loggingPath, value))
                {
                    SaveLoggingProperties();
                }
            }
        }

        public bool LoggingEnabled
        {
            get { return _loggingEnabled; }
            set
            {
                if (Set(() => LoggingEnabled, ref _loggingEnabled, value))
                {
                    SaveLoggingProperties();
                }
            }
        }

        public bool CanSaveAppConfig
        {
            get
            {
                // The probe writes the exe config, so it runs once; the result is cached and later
                // reads return the cached value.
                if (!_canSaveAppConfig.HasValue)
                {
                    bool? temp;

                    _canSaveAppConfig = temp = CanSaveToAppConfig();

                    return temp.Value;
                }

                return _canSaveAppConfig.Value;
            }
            // SaveLoggingProperties uses this setter to record false after an access denial, which
            // stops later save attempts.
            set { Set(() => CanSaveAppConfig, ref _canSaveAppConfig, value); }
        }

        /// <summary>
        /// Populate settings from app.config to input fields
        /// </summary>
        private void PopulateSettings()
        {
            // With a null AppConfig, HostName stays null and Port stays 0.
            if (AppConfig != null)
            {
                HostName = AppConfig.ManagementServiceServer;
                Port = AppConfig.ManagementServicePort;
            }
        }

        private void InitiateLanguage()
        {
            if (ClientConfig == null)
            {
                // First throws when no supported language has the code "en-us", and in the other
                // branch when no supported language matches the stored code.
                UserLanguage = AppLabel.LanguagesSupported.First((lang) => lang.Code.Equals("en-us"));
            }
            else
            {
                // Setting UserLanguage also writes the code back into ClientConfig.
                UserLanguage = AppLabel.LanguagesSupported.First((lang) => lang.Code.Equals(ClientConfig.UserLanguage));
            }

            // This index is the view's starting selection among the supported languages.
            InitialUserLanguageIdx = AppLabel.LanguagesSupported.IndexOf(UserLanguage);
        }

        private void SaveLoggingProperties()
        {
            // When the exe config is not writable, logging changes stay in memory only.
            if (!CanSaveAppConfig)
                return;

            try
            {
                Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                ConfigurationSection systemDiagnostics = configuration.GetSection("system.diagnostics");

                // Only the first source named System.ServiceModel is changed; if none is found,
                // the setting is left as it is.
                foreach (ConfigurationElement sources in systemDiagnostics.ElementInformation.Properties["sources"].Value as ConfigurationElementCollection)
                {
                    if (sources.ElementInformation.Properties["name"].Value.ToString() == "System.ServiceModel")
                    {
                        // Enabled maps to level "Error" and disabled to "Off". On reading, only
                        // "Error" counts as enabled, so a file set to "Verbose" loads as disabled.
                        sources.ElementInformation.Properties["switchValue"].Value = LoggingEnabled ? "Error" : "Off";
                        break;
                    }
                }

                foreach (ConfigurationElement sharedListeners in systemDiagnostics.ElementInformation.Properties["sharedListeners"].Value as ConfigurationElementCollection)
                {
                    if (sharedListeners.ElementInformation.Properties["name"].Value.ToString() == "ServiceModelTraceListener")
                    {
                        // initializeData receives the full path including the file name, for
                        // example a folder plus "\app_tracelog.svclog".
                        sharedListeners.ElementInformation.Properties["initializeData"].Value = LoggingPath;
                        break;
                    }
                }

                //Save the configuration file.
                configuration.Save(ConfigurationSaveMode.Full);
            }
            catch (UnauthorizedAccessException)
            {
                // See notes in constructor
                CanSaveAppConfig = false;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);

                // Other failures are logged and rethrown to the code that called the property
                // setter.
                throw;
            }
        }

        /// <summary>
        /// Probes writability by actually saving the exe config with forceSaveAll set; any
        /// exception counts as not writable.
        /// </summary>
        private static bool CanSaveToAppConfig()
        {
            try
            {
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).Save(ConfigurationSaveMode.Full, true);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the same two entries that SaveLoggingProperties writes, and uses the same matching
        /// by name.
        /// </summary>
        private void InitLoggingProperties()
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            ConfigurationSection systemDiagnostics = configuration.GetSection("system.diagnostics");

            foreach (ConfigurationElement sources in systemDiagnostics.ElementInformation.Properties["sources"].Value as ConfigurationElementCollection)
            {
                if (sources.ElementInformation.Properties["name"].Value.ToString() == "System.ServiceModel")
                {
                    var switchValue = sources.ElementInformation.Properties["switchValue"].Value.ToString();

                    // Only the exact level "Error" counts as enabled.
                    _loggingEnabled = switchValue == "Error";
                    break;
                }
            }

            foreach (ConfigurationElement sharedListeners in systemDiagnostics.ElementInformation.Properties["sharedListeners"].Value as ConfigurationElementCollection)
            {
                if (sharedListeners.ElementInformation.Properties["name"].Value.ToString() == "ServiceModelTraceListener")
                {
                    // The stored path is kept as it is, including its file name.
                    _loggingPath = sharedListeners.ElementInformation.Properties["initializeData"].Value.ToString();
                    break;
                }
            }
        }

        #region button commands

        /// <summary>
        /// Return back to login view
        /// </summary>
        public RelayCommand BackCommand
        {
            get
            {
                // A new command is built on each read, and it can always run; it asks the main
                // view to show the login view.
                return new RelayCommand(
                    () =>
                    {
                        Messenger.Default.Send<ActiveViewModel>(ActiveViewModel.Login, Constants.MessageToken.ChangeActiveView);
                    });
            }
        }

        /// <summary>
        /// Relay command to execute selecting folder for log file path
        /// </summary>
        private RelayCommand _selectLoggingPathFolderCommand;

        /// <summary>
        ///     Allow user to select log file path
        /// </summary>
        public RelayCommand SelectLoggingPathFolderCommand
        {
            get
            {
                // Built once and cached; it can run only while AllowEdit is true, meaning no
                // service is connected or connecting.
                return _selectLoggingPathFolderCommand
                       ?? (_selectLoggingPathFolderCommand = new RelayCommand(
                           ExecuteSelectLoggingPathFolderCommand,
                           () => AllowEdit));
            }
        }

        /// <summary>
        /// open up a folder dialog box to allow folder selection.
        /// </summary>
        private void ExecuteSelectLoggingPathFolderCommand()
        {
            // The callback in the message receives the chosen folder. Setting LoggingPath there
            // saves the logging config whenever the resulting path differs.
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessageAction<string>(null, (folderLocation) =>
            {
                LoggingPath = folderLocation + "\\" + LOGGING_FILE_NAME;   // invoked by main window code
            }), Constants.MessageToken.CreateOpenFolderDialog);
        }

        #endregion button commands

        #region user experience related

        private bool _canUpdateApplicationConfigXml;
        private Language _userLanguage;
        private int _initialUserLanguageIdx;
        private bool _allowEdit;

        public bool CanUpdateApplicationConfigXml
        {
            get { return _canUpdateApplicationConfigXml; }
            set { Set(() => CanUpdateApplicationConfigXml, ref _canUpdateApplicationConfigXml, value); }
        }

        public Language UserLanguage
        {
            get { return _userLanguage; }
            set
            {
                // ClientConfig receives the code on every set, even when Set reports no change.
                Set(() => UserLanguage, ref _userLanguage, value);

                if (ClientConfig != null)
                    ClientConfig.UserLanguage = value.Code;
            }
        }

        public int InitialUserLanguageIdx
        {
            get { return _initialUserLanguageIdx; }
            set { Set(() => InitialUserLanguageIdx, ref _initialUserLanguageIdx, value); }
        }

        /// <summary>
        /// Set only from LogonStateChanged messages; it gates the folder selection command.
        /// </summary>
        public bool AllowEdit
        {
            get { return _allowEdit; }
            set { Set(() => AllowEdit, ref _allowEdit, value); }
        }

        #endregion user experience related
    }
}
