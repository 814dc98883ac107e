/*
 * Holds the bindable state of one service login row: its names, credentials, remember level and
 * connection state. The login and logout command runs ServiceLogonLogoff on a pool thread while a
 * wait cursor shows, and disposes the cursor on the caller's synchronization context afterwards. A
 * login first saves the remember flags and the allowed credential parts to the client config, then
 * passes the full credentials to ClientService.IndividualServiceLogin; a logout calls
 * IndividualServiceLogOff. Each run ends by broadcasting the connection state on
 * LogonStateChanged, which SettingsViewModel uses to set AllowEdit, and outcome notices go out on
 * ClientEventMessages.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Client.Shared;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Client;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.Common.Controls.Window;
using CyriRen.Atlas6.CommonClient.WPF;
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace CyriRen.Atlas6.Client.MVM.ViewModel
{
    #region service logon status observable object
    /// <summary>
    /// This class contains properties that need to be observed.
    /// It is useful when we need to add these properties to an observable collection
    /// </summary>
    public class ServicesLogonStatusViewModel : ViewModelBase
    {
        private string _serviceName;
        private string _instanceName;
        private string _userName;
        private string _password;
        private double _userExperienceIndex;
        private ServiceConnectionState _serviceConnectionState;
        /// <summary>
        /// Neither constructor sets this, so the creator must assign it before logging in, logging
        /// off or clearing the cache, since all three key on it.
        /// </summary>
        public Guid ServiceId;
        /// <summary>
        /// Only its null check and its State are read here; when it is null, ServiceLogonLogoff
        /// does nothing but broadcast the current state.
        /// </summary>
        private ServiceHost<AtlasClientService> _serviceHost;
        private string _loginErrorMessage;
        private ClientConfig _clientConfig;
        private bool _loginError;
        private int _maxSecurityLevel;
        private double _userExperienceValue;
        private string _userExperienceTxt;

        /// <summary>
        /// Service to connect when login button is clicked
        /// </summary>
        public Service ServiceReference { get; set; }

        /// <summary>
        /// Does the service require authentication? Login and password may not be required by some services
        /// </summary>
        public bool RequireAuthentication { get; set; }

        /// <summary>
        /// Service credential?
        /// </summary>
        public string CredentialTitleTxt { get; set; }

        /// <summary>
        /// Available login command
        /// </summary>
        public RelayCommand LoginCommand { get; set; }

        /// <summary>
        /// maxSecurityLevel defaults to RememberBoth as an int, and both host and service default
        /// to null, which makes the login command a no-op.
        /// </summary>
        public ServicesLogonStatusViewModel(ClientConfig clientConfig, int maxSecurityLevel = (int)UserExperience.RememberBoth, ServiceHost<AtlasClientService> serviceHost = null, Service serviceReference = null)
        {
            _clientConfig = clientConfig;
            MaxSecurityLevel = maxSecurityLevel;
            _serviceHost = serviceHost;
            ServiceReference = serviceReference;

            // default connection state upon login view model bind
            ServiceConnectionState = ServiceConnectionState.Disconnected;

            // default to false
            LoginError = false;

            // Without a service reference RequireAuthentication keeps its default false, so the
            // command can run with empty credentials.
            if (null != serviceReference)
                RequireAuthentication = serviceReference.AuthenticationRequired;
        }

        public string ServiceName
        {
            get { return _serviceName; }
            set { Set(() => ServiceName, ref _serviceName, value); }
        }

        public string InstanceName
        {
            get { return _instanceName; }
            set { Set(() => InstanceName, ref _instanceName, value); }
        }

        public string UserName
        {
            get { return _userName; }
            set { Set(() => UserName, ref _userName, value); }
        }

        public string Password
        {
            get { return _password; }
            set { Set(() => Password, ref _password, value); }
        }

        public ServiceConnectionState ServiceConnectionState
        {
            get { return _serviceConnectionState; }
            set { Set(() => ServiceConnectionState, ref _serviceConnectionState, value); }
        }

        public string LoginErrorMessage
        {
            get { return _loginErrorMessage; }
            set { Set(() => LoginErrorMessage, ref _loginErrorMessage, value); }
        }

        /// <summary>
        /// Maximum security level
        /// </summary>
        public int MaxSecurityLevel
        {
            get { return _maxSecurityLevel; }
            set { Set(() => MaxSecurityLevel, ref _maxSecurityLevel, value); }
        }

        public bool LoginError
        {
            get { return _loginError; }
            set { Set(() => LoginError, ref _loginError, value); }
        }

        public double UserExperienceValue
        {
            get { return _userExperienceValue; }
            set
            {
                // Runs even when Set reports no change, so the description is always recomputed
                // from the current value.
                Set(() => UserExperienceValue, ref _userExperienceValue, value);
                SetUserExperienceTxt();
            }
        }

        /// <summary>
        /// User experience description box
        /// </summary>
        private void SetUserExperienceTxt()
        {
            // The double is truncated, so a slider value of 1.6 is handled as 1; a value that
            // matches no case leaves the previous text in place.
            switch ((int)_userExperienceValue)
            {
                case (int)UserExperience.RememberNothing:
                    UserExperienceTxt = "";
                    break;

                case (int)UserExperience.RememberUserName:
                    UserExperienceTxt = "Remember username";
                    break;

                case (int)UserExperience.RememberBoth:
                    UserExperienceTxt = "Remember username and password";
                    break;

                case (int)UserExperience.AutoLogin:
                    UserExperienceTxt = "Automatic login";
                    break;
            }
        }

        public string UserExperienceTxt
        {
            get { return _userExperienceTxt; }
            set { Set(() => UserExperienceTxt, ref _userExperienceTxt, value); }
        }

        /// <summary>
        /// Relay login command for individual service
        /// </summary>
        public RelayCommand ServiceLoginLogoutCommand
        {
            get
            {
                // A new command is built on each read. Because && binds tighter than ||, it can
                // run when not Connecting and either no authentication is needed or both UserName
                // and Password are non-empty. The returned Task is discarded.
                return new RelayCommand(() => { ServiceLogonLogoffAsync(); }, () =>
                {
                    // if login button is pressed and not connecting
                    return ServiceConnectionState != ServiceConnectionState.Connecting &&
                           (RequireAuthentication && !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password)
                            || !RequireAuthentication);
                });
            }
        }

        public Task ServiceLogonLogoffAsync()
        {
            // Created on the calling thread, which must have a synchronization context such as the
            // UI thread, because FromCurrentSynchronizationContext needs one for the continuation
            // that disposes the cursor.
            WaitCursor waitCursor = new WaitCursor(ViewModelLocator.MainViewModelStatic);

            // The continuation has no OnlyOn option, so the cursor is disposed whether the work
            // succeeds or not; ServiceLogonLogoff catches its own exceptions in any case.
            return Task.Factory.StartNew(ServiceLogonLogoff, CancellationToken.None, TaskCreationOptions.AttachedToParent, TaskScheduler.Default)
                .ContinueWith((task) => { waitCursor.Dispose(); },
                    CancellationToken.None, TaskContinuationOptions.AttachedToParent, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Toggle whether to login or logoff the service
        /// </summary>
        private void ServiceLogonLogoff()
        {
            // Disconnected or Error leads to a login; any other state, including Connected, leads
            // to a logoff.
            try
            {
                // Returning here still runs the finally block, so listeners get the unchanged
                // state.
                if (_serviceHost == null || ServiceReference == null)
                {
                    return;
                }

                if (ServiceConnectionState == ServiceConnectionState.Disconnected || ServiceConnectionState == ServiceConnectionState.Error)
                {
                    // Set before any work begins so that the command's CanExecute rejects a second
                    // press while this login runs.
                    ServiceConnectionState = ServiceConnectionState.Connecting;

                    SystemNotificationLog systemNotificationMessage;

                    // When the config is null, no login is attempted and the state broadcast by
                    // finally is Connecting.
                    if (_clientConfig != null)
                    {
                        // find service
                        LogonCredential loginCredential = _clientConfig.FindLogonCredential(ServiceId);

                        // handle cases when username format is of xxx\\yyy
                        string username;
                        string domain;

                        if (!string.IsNullOrEmpty(UserName) && UserName.Contains("\\"))
                        {
                            domain = UserName.Split('\\')[0];
                            username = UserName.Split('\\')[1];
                        }
                        else
                        {
                            // Without a backslash, the domain comes from the Windows account
                            // running the client.
                            domain = Environment.UserDomainName;
                            username = UserName;
                        }

                        // Sets the remember flags from the slider before the lines below read
                        // them; AutoLogin and unmatched values keep whatever flags the credential
                        // already had.
                        UserExperienceIndex2LoginCredentialFlag(loginCredential);

                        // store login credential to xml
                        loginCredential.UserName = loginCredential.RememberUserName ? username : string.Empty;
                        // The values persisted are blanked wherever the matching remember flag is
                        // off.
                        loginCredential.Domain = loginCredential.RememberUserName ? domain : string.Empty;
                        loginCredential.Password = loginCredential.RememberPassword ? Password : string.Empty;

                        // Saving must come before the assignments below, or a password the user
                        // chose not to remember would be written to the config.
                        _clientConfig.Save();

                        // for real login attempt
                        loginCredential.UserName = username;
                        loginCredential.Domain = domain;
                        loginCredential.Password = Password;

                        // This runs synchronously on the worker thread, and its LogonState and
                        // ErrorMsg decide which of the three outcomes follows.
                        LogonResult result = ClientService.IndividualServiceLogin(ServiceReference, _clientConfig.ServiceLogonDetails);

                        // Set whenever ErrorMsg is present, even when LogonState still reports
                        // Login.
                        LoginError = result.ErrorMsg != null;

                        if (result.LogonState == LogonState.Login)
                        {
                            ServiceConnectionState = ServiceConnectionState.Connected;

                            systemNotificationMessage = new SystemNotificationLog(string.Format("[{0} {1}] - LoggedIn",
                                    DateTime.Now.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat),
                                    ServiceReference.Name)
                                , false);
                        }
                        else
                        {
                            // A non-Login result with an error becomes Error; one without an error
                            // becomes Disconnected.
                            if (result.ErrorMsg != null)
                            {
                                ServiceConnectionState = ServiceConnectionState.Error;
                                // The error text follows "LoginError" directly with no separator.
                                // The time is formatted with the worker thread's culture.
                                LoginErrorMessage = string.Format("[{0} {1}] - LoginError{2}",
                                    DateTime.Now.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat),
                                    ServiceReference.Name,
                                    result.ErrorToString);

                                systemNotificationMessage = new SystemNotificationLog(LoginErrorMessage, true);
                            }
                            else
                            {
                                ServiceConnectionState = ServiceConnectionState.Disconnected;
                                systemNotificationMessage = new SystemNotificationLog(string.Format("[{0} {1}] - Loggedoff",
                                    DateTime.Now.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat),
                                    ServiceReference.Name)
                                , false);
                            }
                        }

                        // Sent only when a login was attempted; SettingsViewModel adds it to its
                        // list under a lock because this runs off the UI thread.
                        Messenger.Default.Send(systemNotificationMessage, Constants.MessageToken.ClientEventMessages);
                    }
                }
                else
                {
                    // ensure service is reachable; in the situation where pressing login button immediate after starting management service 
                    // will cause faulted state as client init not completed
                    if (_serviceHost.State != CommunicationState.Faulted)
                    {
                        // When the host is faulted or the logoff returns false, nothing changes
                        // and finally broadcasts the current state again.
                        if (ClientService.IndividualServiceLogOff(ServiceId))
                        {
                            ServiceConnectionState = ServiceConnectionState.Disconnected;
                            SystemNotificationLog systemNotificationMessage = new SystemNotificationLog(
                                string.Format("[{0} {1}] - Loggedoff",
                                    DateTime.Now.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat),
                                    ServiceReference.Name)
                                , false);

                            ServiceConnectionState = ServiceConnectionState.Disconnected;

                            // A successful logoff also clears any earlier login error flag.
                            LoginError = false;

                            Messenger.Default.Send(systemNotificationMessage, Constants.MessageToken.ClientEventMessages);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including in the config save or the login call, ends in Error,
                // which lets the user try to log in again.
                ServiceConnectionState = ServiceConnectionState.Error;

                AtlasEventLog.Write(e);
            }
            finally
            {
                // inform all views
                Messenger.Default.Send(ServiceConnectionState, Constants.MessageToken.LogonStateChanged);
            }
        }


        /// <summary>
        /// Change user experience to login credential
        /// </summary>
        /// <param name="logonCredential">credential to change</param>
        private void UserExperienceIndex2LoginCredentialFlag(LogonCredential logonCredential)
        {
            // Uses the same truncation as SetUserExperienceTxt. AutoLogin has no case here, so it
            // leaves the credential's flags untouched.
            switch ((int)UserExperienceValue)
            {
                case (int)UserExperience.RememberNothing:
                    logonCredential.RememberUserName = false;
                    logonCredential.RememberPassword = false;
                    break;

                case (int)UserExperience.RememberUserName:
                    logonCredential.RememberUserName = true;
                    logonCredential.RememberPassword = false;
                    break;

                case (int)UserExperience.RememberBoth:
                    logonCredential.RememberUserName = true;
                    logonCredential.RememberPassword = true;
                    break;
            }
        }

        public RelayCommand ClearCacheCommand
        {
            // A new command is built on each read, and it can always run.
            get { return new RelayCommand(ClearCache); }
        }

        private void ClearCache()
        {
            try
            {
                // The cache file is keyed by ServiceId, while the memory cache is keyed by the
                // instance name.
                ClientServiceIO.ClearIndividualServiceCacheFile(ServiceId.ToString());
                ClientCache.ClearClientServiceMemoryCache(_instanceName);
                // Success and failure both use NotificationType.Info and differ only by
                // MessageType: OK or Error.
                Messenger.Default.Send(new Message() { Msg = string.Format("{0} cache cleared", _instanceName), NotificationType = NotificationType.Info, MessageType = NotificationMessageType.OK }, Constants.MessageToken.ShowMessages);
            }
            catch (Exception ex)
            {
                Messenger.Default.Send(new Message() { Msg = string.Format("Fail to clear {0} cache", _instanceName), NotificationType = NotificationType.Info, MessageType = NotificationMessageType.Error }, Constants.MessageToken.ShowMessages);

                // The event log entry records the config's logon user name together with the
                // exception.
                AtlasEventLog.Write(string.Format("Fail to clear {0} cache - {1}", _instanceName, _clientConfig.ServiceLogonDetails.UserName), ex,
                    EventLogEntryType.Error);
            }
        }

        public static ServicesLogonStatusViewModel CreateSample(string serviceName, string instanceName)
        {
            // Uses the private constructor, so there is no config, host or service, and the login
            // command returns at once.
            return new ServicesLogonStatusViewModel()
            {
                ServiceName = serviceName,
                InstanceName = instanceName
            };
        }

        /// <summary>
        /// Sets the same defaults as the public constructor but leaves MaxSecurityLevel at 0.
        /// </summary>
        private ServicesLogonStatusViewModel()
        {
            ServiceConnectionState = ServiceConnectionState.Disconnected;
            LoginError = false;
        }
    }

    #endregion
}
