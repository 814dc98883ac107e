/*
 * Runs the client's log in and log out against ClientService, reports each step through the view's
 * NotifyMessage, and moves the shared ClientState along LoggingIn, then Activation, LoggedIn or
 * LoggedOut. ValidatedLoginAsync runs ValidatedLogin on a background worker; ValidatedLogin saves
 * settings, checks the username and the licence, then calls Login, which logs in with the
 * preferences' settings, registers add-ins and preloads datasources. Errors are reported as
 * notifications, not rethrown. The Remember and AutoLogin setters keep the rule that AutoLogin
 * needs RememberPassword, and RememberPassword needs RememberUserName.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using CyriRen.Atlas40.AtlasClientServiceLibrary;
using System.ServiceModel;
using FaultException = System.ServiceModel.FaultException;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasClientServiceAppShared.Registration;

namespace CyriRen.Atlas40.AtlasClientServiceApp.ViewModel
{
    public class LoginViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// In the format strings {0} is the connection title; STR_PRELOAD_DATASOURCE_COMPLETE also
        /// takes a newline, the loaded count and an optional not-loaded suffix.
        /// </summary>
        private const string STR_LOGOUT = "Logged out from {0}.";
        private const string STR_USERNAME_NOT_SPECIFIED = "Username must be specified";
        private const string STR_VALIDATING_LICENSE = "Validating Atlas Licence...";
        private const string STR_LOGIN_FAILED = "Login failed: {0}";
        private const string STR_ATTEMPTING_TO_LOGON = "Logging in to {0}...";
        private const string STR_LOGIN_SUCCESS = "Successfully logged in to {0}.";
        private const string STR_LOGIN_ONLINE = "Online";
        private const string STR_PRELOADING_DATASOURCE = "Successfully logged in to {0}.{1}Preloading datasources...";
        private const string STR_UNKNOWN_DATASOURCE_TYPE = "Unknown datasource type in datasource settings: {0} ({1})";
        private const string STR_PRELOAD_DATASOURCE_COMPLETE = "Successfully logged in to {0}{1}{2} datasources preloaded.{3}";

        private readonly AtlasClientViewModel _atlasClientViewModel;
        /// <summary>
        /// A single worker is reused for every asynchronous login; handlers are attached for each
        /// run and removed when it completes.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        private LoginSettings _loginSettings;

        public LoginViewModel(AtlasClientViewModel atlasClientViewModel)
        {
            _atlasClientViewModel = atlasClientViewModel;
        }

        /// <summary>
        /// Login uses this view model's LoginSettings, while the Username check and the properties
        /// below use this class's own _loginSettings.
        /// </summary>
        private PreferencesViewModel PreferencesViewModel
        {
            get { return _atlasClientViewModel.PreferencesViewModel; }
        }

        public LoginSettings LoginSettings
        {
            get { return _loginSettings; }
            set { _loginSettings = value; }
        }

        /// <summary>
        /// Failures are reported but not thrown, and the finally block sets LoggedOut even when
        /// Logoff fails, so the UI never stays logged in after a logout attempt.
        /// </summary>
        public void Logout()
        {
            try
            {
                try
                {
                    ClientService.Client().Logoff();
                    NotifyMessage(String.Format(STR_LOGOUT, _atlasClientViewModel.GetActiveConnectionTitle()),
                            NotificationType.Complete,
                            NotificationMessageType.BalloonTooltip, null);
                }
                catch (ServiceConnectionException serviceConnectionException)
                {
                    NotifyMessage(serviceConnectionException.Message, NotificationType.Error,
                           NotificationMessageType.TitleBubbleNotification, serviceConnectionException);
                }
                catch (CommunicationException commException)
                {
                    NotifyMessage(commException.Message, NotificationType.Error,
                        NotificationMessageType.TitleBubbleNotification, commException);
                }
                catch (Exception exception)
                {
                    NotifyMessage(exception.Message, NotificationType.Error,
                        NotificationMessageType.TitleBubbleNotification, exception);
                }
            }
            finally
            {
                _atlasClientViewModel.ClientState = AtlasClientState.LoggedOut;
            }
        }

        /// <summary>
        /// If a login is already running, the call is ignored and the callback is never invoked.
        /// </summary>
        public void ValidatedLoginAsync(Action callback)
        {
            if (!_worker.IsBusy)
            {
                DoWorkEventHandler doWorkHandler = (sender, e) => { ValidatedLogin(); };

                // Declared as null first so that the lambda can refer to itself and remove itself.
                RunWorkerCompletedEventHandler runWorkHandler = null;
                runWorkHandler = (sender, e) => 
                {
                    // The callback runs first, then both handlers are removed, so the next call
                    // does not stack a second set of handlers on the shared worker.
                    callback?.Invoke();

                    if (doWorkHandler != null)
                        _worker.DoWork -= doWorkHandler;

                    if (runWorkHandler != null)
                        _worker.RunWorkerCompleted -= runWorkHandler;
                };

                _worker.DoWork += doWorkHandler;
                _worker.RunWorkerCompleted += runWorkHandler;
                _worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// SaveSettings runs before the username check, so settings are saved even when the login
        /// stops early; that early return leaves ClientState unchanged.
        /// </summary>
        public void ValidatedLogin()
        {
            try
            {
                // Don't go any further if user hasn't specified username
                _atlasClientViewModel.SaveSettings();
                if (string.IsNullOrEmpty(Username))
                {
                    NotifyMessage(STR_USERNAME_NOT_SPECIFIED, NotificationType.Warning,
                        NotificationMessageType.TitleBubbleNotification, null);
                    return;
                }

                // Set before the licence check, so the connection and preference controls are
                // disabled while it runs.
                _atlasClientViewModel.ClientState = AtlasClientState.LoggingIn;
                NotifyMessage(STR_VALIDATING_LICENSE,
                        NotificationType.Information,
                        NotificationMessageType.Comment, null);
                
                // Validate the license and get result message, if any.
                var licenceMessage = _atlasClientViewModel.ValidateLicense();
                // Any non-empty message is treated as blocking; the state becomes Activation and
                // Login is not called.
                if (!string.IsNullOrEmpty(licenceMessage))
                {
                    NotifyMessage(licenceMessage,
                        NotificationType.NotStarted,
                        NotificationMessageType.TitleBubbleNotification, null);
                    _atlasClientViewModel.ClientState = AtlasClientState.Activation;
                    return;
                }
                

                Login();

            
            }
            catch (ServiceConnectionException serviceConnectionException)
            {
                // These handlers catch failures from SaveSettings and ValidateLicense; Login
                // catches its own errors and sets the state itself.
                NotifyMessage(String.Format(STR_LOGIN_FAILED, serviceConnectionException.Message), NotificationType.NotStarted,
                    NotificationMessageType.TitleBubbleNotification, serviceConnectionException);
                _atlasClientViewModel.ClientState = AtlasClientState.LoggedOut;
            }
            catch (FaultException<ExceptionDetail> fex)
            {
                NotifyMessage(String.Format(STR_LOGIN_FAILED, fex.Message), NotificationType.NotStarted,
                NotificationMessageType.TitleBubbleNotification, fex);
                _atlasClientViewModel.ClientState = AtlasClientState.LoggedOut;
            }
            catch (Exception exception)
            {
                NotifyMessage(exception.Message, NotificationType.NotStarted,
                NotificationMessageType.TitleBubbleNotification, exception);
                _atlasClientViewModel.ClientState = AtlasClientState.LoggedOut;
            }

        }

        /// <summary>
        /// Works in two phases: the first try does the login, registration and preload and records
        /// the outcome in a LoginResult, and the second maps that result to ClientState. A failure
        /// anywhere in the first phase, including the preload, ends in LoggedOut even when
        /// ClientService.Login itself succeeded.
        /// </summary>
        private void Login()
        {
            _atlasClientViewModel.ClientState = AtlasClientState.LoggingIn;

            var result = new LoginResult();
            //Start log in process
            try
            {
                var title = _atlasClientViewModel.GetActiveConnectionTitle();
                NotifyMessage(String.Format(STR_ATTEMPTING_TO_LOGON, title), NotificationType.Complete,
                        NotificationMessageType.Comment, null);

                // Perform login
                ClientService.Login(PreferencesViewModel.LoginSettings);
                NotifyMessage(string.Format(STR_LOGIN_SUCCESS, title),
                        NotificationType.Information,
                        NotificationMessageType.Comment, null);
                NotifyMessage(STR_LOGIN_ONLINE, NotificationType.Connected, NotificationMessageType.Comment, null);
              
                Register.AddInsAndAutomation(PreferencesViewModel.LoginSettings);
                PreloadDataSources();
                result.IsLoggedIn = true;
            }
            catch (Exception e)
            {
                // The exception is written to the event log as well as shown to the user.
                AtlasEventLog.Write(e);
                result.IsLoggedIn = false;
                result.Exception = e;
                NotifyMessage(e.Message, NotificationType.Error,
                                NotificationMessageType.TitleBubbleNotification, e);
            }

            try
            {
                // Update user interface according to login result
                if (result.IsLoggedIn)
                {
                    // On success, registration runs again here, after the preload, just before the
                    // state becomes LoggedIn.
                    Register.AddInsAndAutomation(PreferencesViewModel.LoginSettings);
                    _atlasClientViewModel.ClientState = AtlasClientState.LoggedIn;
                }
                else
                    _atlasClientViewModel.ClientState = AtlasClientState.LoggedOut;
            }
            catch (Exception exception)
            {
                NotifyMessage(exception.Message, NotificationType.Error,
                NotificationMessageType.TitleBubbleNotification, exception);
            }
        }


        /// <summary>
        /// Fetches each configured table or view once, so that the user sees how many loaded. It
        /// needs the active connection to have at least one data connection, because the first one
        /// is read by index. An unknown datasource type throws and ends the preload; Login catches
        /// that and reports the login as failed.
        /// </summary>
        private void PreloadDataSources()
        {
            if (ClientService.IsLoggedIn())
            {

                var title = _atlasClientViewModel.GetActiveConnectionTitle();
                var connectionName = _atlasClientViewModel.GetActiveConnection().DataConnections[0].ConnectionName;
                NotifyMessage(String.Format(STR_PRELOADING_DATASOURCE, title, Environment.NewLine),
                    NotificationType.Information, NotificationMessageType.Comment, null);

                var sourceList = new List<AtlasDataSourceSettings>();
                // The generated default datasources are always the first source.
                var autoGenSource = ClientUtility.GenerateDataSources();
                sourceList.Add(autoGenSource); // always include the default application datasources

                //For uploads
                if (_atlasClientViewModel.UserSettings.UploadDataSource != null && _atlasClientViewModel.UserSettings.UploadDataSource.DataSourceMRU(title, connectionName).Count > 0)
                {
                    // Only the first entry of the upload list for this title and connection is
                    // added.
                    var uploadSetting = _atlasClientViewModel.UserSettings.UploadDataSource.DataSourceMRU(title, connectionName)[0];
                    sourceList.Add(AtlasDataSourceSettings.LoadOrCreate(uploadSetting));
                }
      
                // Keyed by datasource name, so a name listed in more than one source is fetched
                // only once; the fetched objects are used only to skip repeats and to give the
                // count.
                var cache = new Dictionary<string, object>();
                var failedToLoadTables = new List<string>();
                if ( sourceList.Count > 0)
                {
                    var proxy = ClientService.Client();
                    foreach (var dataSourceSetting in sourceList)
                    {
                        foreach (var info in dataSourceSetting.DataSources)
                        {
                            var name = info.Name;
                            var type = info.Type;

                            if (!cache.ContainsKey(name))
                            {
                                Aot dataSource;
                                if (type.Equals(DataSourceType.Table.ToString()))
                                {
                                    dataSource = proxy.AotTable(connectionName, name, false);
                                }
                                else if (type.Equals(DataSourceType.View.ToString()))
                                {
                                    dataSource = proxy.AotView(connectionName, name, false);
                                }
                                else
                                {
                                    throw new Exception(String.Format(STR_UNKNOWN_DATASOURCE_TYPE, name, type));
                                }

                                // A null result does not go into the cache, so a failed name that
                                // is listed again is fetched again and counted twice as failed.
                                if (dataSource != null) cache.Add(name, dataSource);
                                else failedToLoadTables.Add(name);
                            }
                        }
                    }
                }
                if (failedToLoadTables.Count > 0)
                {
                    var exceptionMessage = "Following table(s) failed to preload: " + String.Join(",",failedToLoadTables.ToArray());
                    AtlasEventLog.Write(exceptionMessage);
                }
                // For example, with 3 loaded and 1 failed the message reads the title, a newline,
                // "3 datasources preloaded.", then a new line with "1 not loaded"; with no
                // failures the suffix is empty.
                NotifyMessage(String.Format(STR_PRELOAD_DATASOURCE_COMPLETE, title, Environment.NewLine, cache.Count,
                    (failedToLoadTables.Count > 0) ? $"\r\n{ failedToLoadTables.Count} not loaded" : string.Empty), NotificationType.Information,
                NotificationMessageType.Comment, null);
            }
        }

        /// <summary>
        /// Called from the worker thread during an asynchronous login, so the view receives these
        /// calls on that thread.
        /// </summary>
        private void NotifyMessage(String message, NotificationType displayType, NotificationMessageType messageType, Exception exception)
        {
            _atlasClientViewModel.AtlasClientView.NotifyMessage(message, displayType, messageType, exception);
        }

        #region Property changed notifiers

        public string Password
        {
            get { return _loginSettings.Password; }
            set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (_loginSettings.Password != value)
                {
                    _loginSettings.Password = value;
                    NotifyPropertyChanged("Password");
                }
            }
        }

        public bool RememberPassword
        {
            get { return _loginSettings.RememberPassword; }

            set
            {
                _loginSettings.RememberPassword = value;
                // Turning this off also turns off AutoLogin; turning it on also turns on
                // RememberUserName.
                if (!_loginSettings.RememberPassword)
                {
                    AutoLogin = false;
                }
                else
                    RememberUserName = true;

                NotifyPropertyChanged("RememberPassword");
            }
        }

        public bool RememberUserName
        {
            get { return _loginSettings.RememberUserName; }

            set
            {
                _loginSettings.RememberUserName = value;
                // Turning this off sets RememberPassword false, which in turn sets AutoLogin
                // false, so all three notify. Each setter only goes on to another setter, so the
                // chain ends without recursion.
                if (!_loginSettings.RememberUserName)
                    RememberPassword = false;

                NotifyPropertyChanged("RememberUserName");
            }
        }

        public bool ShowOnStartup
        {
            get { return _loginSettings.ShowOnStartup; }
            set
            {
                _loginSettings.ShowOnStartup = value;
                NotifyPropertyChanged("ShowOnStartup");
            }
        }

        public string Username
        {
            get { return _loginSettings.Username; }

            set
            {
                _loginSettings.Username = value;
                NotifyPropertyChanged("Username");
            }
        }

        public bool AutoLogin
        {
            get { return _loginSettings.AutoLogin; }

            set
            {
                _loginSettings.AutoLogin = value;
                // Turning this on sets both Remember flags; turning it off leaves them as they
                // are.
                if (_loginSettings.AutoLogin)
                {
                    RememberUserName = true;
                    RememberPassword = true;
                }

                NotifyPropertyChanged("AutoLogin");
            }
        }

        #endregion

        #region INotifyPropertyChanged implementation
        
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion


        /// <summary>
        /// Carries the outcome from Login's first phase to its second; Message is never set in
        /// Login.
        /// </summary>
        internal class LoginResult
        {
            public bool IsLoggedIn { get; set; }
            public Exception Exception { get; set; }
            public string Message { get; set; }
        }
    }
}
