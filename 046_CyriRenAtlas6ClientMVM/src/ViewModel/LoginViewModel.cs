/*
 * Drives the client's sign-in and sign-out from a single command that toggles between two
 * branches. The login branch checks the license, fetches the allowed services, hosts a WCF
 * service, builds a logon view model per service, saves configuration and then calls the proxy's
 * Login; the logout branch tears that state down. The login branch is chosen only while both the
 * service host and the logon results are null, so after a successful login the next run of the
 * same command logs out. Progress is broadcast through the MvvmLight Messenger on the
 * LogonStateChanged, ClientEventMessages, ShowMessages and ChangeActiveView tokens, while
 * ActiveView switches between the start-up login model and the connected view model. A private
 * parameterless constructor and SampleBuilder supply design-time instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Security;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Client;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Comparer;
using User = CyriRen.Atlas6.ManagementServiceLibrary.Shared.User;

using CyriRen.Atlas6.Client.Shared;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Common.PCL;
using System.Windows;

namespace CyriRen.Atlas6.Client.MVM.ViewModel
{
    /// <summary>
    /// This class contains properties that the login View can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        #region Private Members

        private string _loginButtonContent;
        /// <summary>
        /// Created in the login branch from the validated license and the allowed services. While
        /// it or _logonResults is non-null, the command takes the logout branch. On logout, on a
        /// failed login and on an exception it is replaced by the value DisposeServiceHost returns.
        /// </summary>
        private ServiceHost<AtlasClientService> serviceHost = null;
        /// <summary>
        /// Per-service logon results keyed by service Id, as returned by the proxy's Login. They
        /// drive UpdateServiceStatus and the count of LoggedIn services; clearing them is part of
        /// returning to the login branch.
        /// </summary>
        private Dictionary<Guid, LogonResult> _logonResults;
        /// <summary>
        /// View shown before login and after logout; ActiveView alternates between this and
        /// _connectionEstablishedViewModel.
        /// </summary>
        private StartUpLoginModel _startUpLoginModel;
        /// <summary>
        /// View shown after a successful login; its ServiceStatusList is cleared and rebuilt on
        /// each login attempt and cleared again on logout.
        /// </summary>
        private ConnectionEstablishedViewModel _connectionEstablishedViewModel;
        private ConnectionStateViewModelBase _activeView;
        /// <summary>
        /// Session identifier passed to ValidateLicense on every login attempt.
        /// </summary>
        private readonly Guid _clientSessionId;
        private ServiceConnectionState _mainServiceConnectionState;
        private readonly ServiceHostUtility _serviceHostUtility;

        #endregion

        #region Properties

        /// <summary>
        /// The application configuration.
        /// </summary>
        public ApplicationConfig ApplicationConfig { get; private set; }

        /// <summary>
        /// A ClientConfig model for this particular user.
        /// </summary>
        public ClientConfig ClientConfig { get; private set; }


        /// <summary>
        /// The ViewModel to logon using Active Directory credential.
        /// </summary>
        private ServicesLogonStatusViewModel AdLogon
        {
            get;
            set;
        }

        /// <summary>
        /// True to indicate if logged in.
        /// </summary>
        public bool IsLogon { get; set; }

        /// <summary>
        /// State of the view, <see cref="StartUpLoginModel"/> or
        /// <see cref="ConnectionEstablishedViewModel"/>.
        /// </summary>
        public ConnectionStateViewModelBase ActiveView
        {
            get { return _activeView; }
            set { Set(() => ActiveView, ref _activeView, value); }
        }

        /// <summary>
        /// State of the main <see cref="AtlasClientService"/>  state.
        /// </summary>
        public ServiceConnectionState MainServiceConnectionState
        {
            get { return _mainServiceConnectionState; }
            set { Set(() => MainServiceConnectionState, ref _mainServiceConnectionState, value); }
        }


        public SystemNotificationLog _loginInfoMsg;

        /// <summary>
        /// The getter lazily creates an empty, non-error notification, so a binding reads a value
        /// rather than null before any login attempt. The setter goes through Set so the view is
        /// notified of each replacement.
        /// </summary>
        public SystemNotificationLog LoginInfoMsg
        {
            get
            {
                if (_loginInfoMsg == null)
                {
                    _loginInfoMsg = new SystemNotificationLog(String.Empty, false);
                }

                return _loginInfoMsg;
            }
            set { Set(() => LoginInfoMsg, ref _loginInfoMsg, value); }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the LoginViewModel class.
        /// </summary>
        public LoginViewModel(ApplicationConfig appConfig, ClientConfig clientConfig,
            ServicesLogonStatusViewModel adCredential, Guid clientSessionId)
        {
            // Set first so the connection state property starts as Disconnected and raises a
            // change notification before any view model exists.
            MainServiceConnectionState = ServiceConnectionState.Disconnected;

            ApplicationConfig = appConfig;
            ClientConfig = clientConfig;
            AdLogon = adCredential;
            _clientSessionId = clientSessionId;

            // Wires the credential view's button to this view model's command, so pressing it runs
            // ExecueLoginLogoutAsync. SampleLoginLogoutCommand is null outside design time, so the
            // getter builds the real command here.
            AdLogon.LoginCommand = this.LoginLogoutCommand;

            _startUpLoginModel = new StartUpLoginModel(AdLogon, clientConfig);
            _connectionEstablishedViewModel = new ConnectionEstablishedViewModel(AdLogon, clientConfig);

            // Prepares the connected view's cloud storage credential from the same client
            // configuration before it is first shown.
            _connectionEstablishedViewModel.InitializeCloudStorageCredential(clientConfig);

            // Every session starts on the start-up login view; a successful login is the only
            // place that switches to the connected view.
            ActiveView = _startUpLoginModel;

            // Announces an initial Disconnected state so listeners on LogonStateChanged start from
            // a known value.
            Messenger.Default.Send(ServiceConnectionState.Disconnected, Constants.MessageToken.LogonStateChanged);
        }

        #region Commands


        /// <summary>
        /// Login/logout command in the user control.
        /// </summary>
        public RelayCommand LoginLogoutCommand
        {
            get
            {
                // The design-time constructor sets SampleLoginLogoutCommand to a no-op; otherwise
                // a new RelayCommand is built on each get. CanExecute is false while the
                // credential view is Connecting. When RequireAuthentication is set it also needs a
                // non-empty user name and password; otherwise it is true. For example, with
                // RequireAuthentication true, UserName "a" and Password "", the command is
                // disabled.
                return SampleLoginLogoutCommand ?? new RelayCommand(() =>
                {
                    this.ExecueLoginLogoutAsync();
                },
                () =>
                {
                    return AdLogon.ServiceConnectionState != ServiceConnectionState.Connecting &&
                        (AdLogon.RequireAuthentication ? (!string.IsNullOrEmpty(AdLogon.UserName)
                        && !string.IsNullOrEmpty(AdLogon.Password)) : true);
                });
            }
        }


        /// <summary>
        /// Marks the credential view as Connecting, asks the proxy to log in and keeps the
        /// per-service results. It then decides success by asking IsLoggedIn rather than by
        /// inspecting those results, and broadcasts Connected or Disconnected to match.
        /// </summary>
        private bool Login()
        {
            AdLogon.ServiceConnectionState = ServiceConnectionState.Connecting;
            _logonResults = Shared.Proxy.ClientService.Login(ApplicationConfig, ClientConfig);

            bool isLogin = Shared.Proxy.ClientService.IsLoggedIn();

            Messenger.Default.Send(isLogin ? ServiceConnectionState.Connected : ServiceConnectionState.Disconnected, Constants.MessageToken.LogonStateChanged);

            return isLogin;
        }


        /// <summary>
        /// The WaitCursor is created on the calling thread before the work starts. The login/logout
        /// work runs on a thread-pool task. The continuation disposes the cursor on the
        /// synchronization context captured here, so this must be called from a thread that has
        /// one, such as the UI thread. Otherwise FromCurrentSynchronizationContext throws. The
        /// continuation runs whatever the outcome of the work.
        /// </summary>
        public Task ExecueLoginLogoutAsync()
        {
            var waitcursor = new WaitCursor(ViewModelLocator.MainViewModelStatic);

            return Task.Factory.StartNew(() =>
            {
                this.ExecuteLoginLogoutCommand();
            },
            CancellationToken.None, TaskCreationOptions.AttachedToParent, TaskScheduler.Default)
            .ContinueWith(task =>
            {
                waitcursor.Dispose();
            }, CancellationToken.None, TaskContinuationOptions.AttachedToParent, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Performs one toggle: the login branch when no host and no results exist, the logout
        /// branch otherwise. Exceptions from either branch are caught, reset both connection states
        /// and are reported. The finally block always sends a LogonStateChanged string message,
        /// whichever path was taken.
        /// </summary>
        public void ExecuteLoginLogoutCommand()
        {
            // Clears any message left from a previous attempt before either branch runs.
            LoginInfoMsg = new SystemNotificationLog(String.Empty, false);
            try
            {
                #region Login
                // Both must be null to log in; a leftover host or result set from an earlier login
                // sends control to the logout branch instead.
                if (this.serviceHost == null && this._logonResults == null)
                {
                    // The credentials typed into the credential view become the stored service
                    // logon details that later steps and Save use.
                    ClientConfig.ServiceLogonDetails.UserName = AdLogon.UserName;
                    ClientConfig.ServiceLogonDetails.Password = AdLogon.Password;

                    // Each experience level remembers one more thing than the one before:
                    // RememberNothing clears all three flags, RememberUserName keeps the name,
                    // RememberBoth adds the password, and AutoLogin also sets AutoLogin. A value
                    // matching no case leaves the flags unchanged.
                    switch ((int)AdLogon.UserExperienceValue)
                    {
                        case (int)UserExperience.RememberNothing:
                            ClientConfig.RememberUserName = false;
                            ClientConfig.RememberPassword = false;
                            ClientConfig.AutoLogin = false;
                            break;
                        case (int)UserExperience.RememberUserName:
                            ClientConfig.RememberUserName = true;
                            ClientConfig.RememberPassword = false;
                            ClientConfig.AutoLogin = false;
                            break;
                        case (int)UserExperience.RememberBoth:
                            ClientConfig.RememberUserName = true;
                            ClientConfig.RememberPassword = true;
                            ClientConfig.AutoLogin = false;
                            break;
                        case (int)UserExperience.AutoLogin:
                            ClientConfig.RememberUserName = true;
                            ClientConfig.RememberPassword = true;
                            ClientConfig.AutoLogin = true;
                            break;
                    }

                    // Cleared before rebuilding so a repeated login attempt does not add duplicate
                    // service entries.
                    _connectionEstablishedViewModel.ServiceStatusList.Clear();
                    MainServiceConnectionState = ServiceConnectionState.Connecting;

                    // log the login.
                    Messenger.Default.Send(new SystemNotificationLog(string.Format("[Logon Atlas {0}] ", DateTime.Now.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat)), false), Constants.MessageToken.ClientEventMessages);

                    // The checks run in order: a license must exist, ValidateLicense must return a
                    // null ErrorMsg, and the allowed service list must be non-empty. Each failure
                    // has its own branch that leaves both states Disconnected.
                    if (Shared.Proxy.ClientService.LicenseExist(ClientConfig, ApplicationConfig))
                    {
                        var license = Shared.Proxy.ClientService.ValidateLicense(ClientConfig, ApplicationConfig, _clientSessionId);
                        if (license.ErrorMsg == null)
                        {
                            var services = Shared.Proxy.ClientService.GetAllowedServices(ApplicationConfig, ClientConfig);

                            if (services.Any())
                            {
                                // init wcf connection
                                serviceHost = ServiceHostUtility.InitializeServiceHost(license, services);

                                var originalLoginUsersDict = new Dictionary<Guid, LogonCredential>();
                                // Stored before SetAddInsPermission because that method reads the
                                // service list from the configuration.
                                ClientConfig.ServiceLogonDetails.Services = services;

                                //Set AddIns license permission
                                SetAddInsPermission(ClientConfig);

                                // Stale keys are collected first and removed afterwards, since
                                // removing from a Dictionary while enumerating it throws
                                // InvalidOperationException. For example, stored keys {A, B} with
                                // allowed services {B, C} remove A, and the loop below then adds
                                // C.
                                var removedKeys = new List<Guid>();
                                var currentServiceIds = services.Select(r => r.Id).ToList();

                                foreach (var userCredential in ClientConfig.ServiceLogonDetails.LogonCredentialsDictionary)
                                {
                                    if (!currentServiceIds.Contains(userCredential.Key))
                                    {
                                        removedKeys.Add(userCredential.Key);
                                    }
                                }

                                if (removedKeys.Any())
                                {
                                    foreach (var removedkey in removedKeys)
                                    {
                                        ClientConfig.ServiceLogonDetails.LogonCredentialsDictionary.Remove(removedkey);
                                    }
                                }

                                // Builds one status view model per allowed service, sharing the
                                // new service host. Each is wired to its own
                                // ServiceLoginLogoutCommand so a service can be logged in or out
                                // separately from the main command.
                                foreach (var service in services)
                                {
                                    var vmSvs = new ServicesLogonStatusViewModel(ClientConfig, (int)UserExperience.RememberBoth, this.serviceHost, service);
                                    vmSvs.ServiceName = service.Name;
                                    vmSvs.InstanceName = service.InstanceName;
                                    vmSvs.CredentialTitleTxt = "Login credentials";
                                    vmSvs.ServiceConnectionState = ServiceConnectionState.Disconnected;
                                    vmSvs.ServiceId = service.Id;

                                    vmSvs.LoginCommand = vmSvs.ServiceLoginLogoutCommand;
                                    vmSvs.RequireAuthentication = service.AuthenticationRequired;

                                    _connectionEstablishedViewModel.ServiceStatusList.Add(vmSvs);

                                    if (ClientConfig.ServiceLogonDetails != null)
                                    {
                                        // Ensures a credential entry exists for every allowed
                                        // service before RequireAuth is refreshed from the
                                        // service's current AuthenticationRequired value.
                                        if (!ClientConfig.ServiceLogonDetails.LogonCredentialsDictionary.ContainsKey(service.Id))
                                        {
                                            ClientConfig.ServiceLogonDetails.LogonCredentialsDictionary.Add(service.Id, new LogonCredential
                                            {
                                                ServiceId = service.Id,
                                                ServiceDataPlatform = service.DataPlatform
                                            });
                                        }

                                        ClientConfig.ServiceLogonDetails.LogonCredentialsDictionary[service.Id].RequireAuth = service.AuthenticationRequired;

                                        // Stored per-service credentials win; an empty stored user
                                        // name or password falls back to the one typed into the
                                        // credential view. For example, a stored name with no
                                        // stored password shows that name with the typed password.
                                        if (service.AuthenticationRequired)
                                        {
                                            LogonCredential credential = ClientConfig.ServiceLogonDetails.LogonCredentialsDictionary[service.Id];

                                            originalLoginUsersDict.Add(service.Id, credential);

                                            vmSvs.UserName = string.IsNullOrEmpty(credential.UserName) ? AdLogon.UserName : credential.UserName;
                                            vmSvs.Password = string.IsNullOrEmpty(credential.Password) ? AdLogon.Password : credential.Password;
                                            vmSvs.UserExperienceValue = ClientHelperMethod.AccSecurityFlagIndexConverter(credential);
                                        }
                                        else
                                        {
                                            // Services that need no authentication show blank
                                            // credentials.
                                            vmSvs.UserName = string.Empty;
                                            vmSvs.Password = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        vmSvs.UserName = AdLogon.UserName;
                                        vmSvs.Password = AdLogon.Password;
                                    }

                                }

                                // Records the Windows account running the client alongside the
                                // service logon details before the configuration is saved.
                                ClientConfig.ServiceLogonDetails.MachineUserName = Environment.UserName;
                                ClientConfig.ServiceLogonDetails.MachineUserDomainName = MachineInfo.GetDomainName();

                                ClientConfig.PopulateDefaultMachineCredential();

                                // The client configuration is saved on every login that reaches
                                // this point; the application configuration is saved only when the
                                // main view model allows updating the management service location.
                                ClientConfig.Save();
                                if (ViewModelLocator.MainViewModelStatic.CanUpdateManagementServiceLocation)
                                {
                                    ApplicationConfig.Save();
                                }

                                ClientConfig.PopulateDefaultLoginCredential();

                                AdLogon.ServiceConnectionState = ServiceConnectionState.Connecting;
                                // Sends the user's language to the service client before Login
                                // runs.
                                Shared.Proxy.ClientService.Client(false).UserLanguage(ClientConfig.UserLanguage);

                                // Login sends Connected or Disconnected on LogonStateChanged to
                                // match IsLoggedIn. On failure, the states are also set back to
                                // Disconnected through the properties below.
                                IsLogon = Login();

                                // On success, each logon result updates its matching service
                                // status, and the count covers only LoggedIn results. For example,
                                // three results of which two are LoggedIn give "Connected to 2
                                // services." With no results the count stays 0.
                                if (IsLogon)
                                {
                                    AdLogon.ServiceConnectionState = ServiceConnectionState.Connected;
                                    MainServiceConnectionState = ServiceConnectionState.Connected;

                                    var logonCount = 0;

                                    if (_logonResults.Any())
                                    {
                                        foreach (var serviceLogonResult in _logonResults)
                                        {
                                            _connectionEstablishedViewModel.UpdateServiceStatus(serviceLogonResult.Key, serviceLogonResult.Value);
                                        }

                                        logonCount = _logonResults.Values.ToList().Where(service => service.LogonState == LogonState.LoggedIn).Count();
                                    }

                                    // Registers add-ins and automation using the add-in flags set
                                    // by SetAddInsPermission earlier in this login.
                                    Shared.Registration.Register.AddInsAndAutomation(ClientConfig);

                                    Messenger.Default.Send(new Message
                                    {
                                        Msg = String.Format("Successfully logged in. Connected to {0} services.", logonCount),
                                        NotificationType = CommonClient.Common.Controls.Window.NotificationType.TextMessageBox,
                                        MessageType = CommonClient.Common.Controls.Window.NotificationMessageType.Status
                                    }, Constants.MessageToken.ShowMessages);

                                    // log the successful login.
                                    Messenger.Default.Send(new SystemNotificationLog(String.Format("Successfully logged in. Connected to {0} services.", logonCount), false), Constants.MessageToken.ClientEventMessages);
                                    // Switches to the connected view before the scheduler is told
                                    // about the login.
                                    ActiveView = _connectionEstablishedViewModel;

                                    _connectionEstablishedViewModel.SchedulerController.OnLoggedIn();

                                    AtlasEventLog.Write(String.Format("Successfully logged in. Connected to {0} services.", logonCount), EventLogEntryType.Information);
                                }
                                else
                                {
                                    // Resets both the results and the host so the next run of the
                                    // command takes the login branch again rather than the logout
                                    // branch.
                                    _logonResults = null;
                                    serviceHost = ServiceHostUtility.DisposeServiceHost(serviceHost);
                                    AdLogon.ServiceConnectionState = ServiceConnectionState.Disconnected;
                                    MainServiceConnectionState = ServiceConnectionState.Disconnected;
                                }
                            }
                            else
                            {
                                //no network access permitted.
                                Messenger.Default.Send(new Message
                                {
                                    Msg = "You do not have permission to access any data connections and have been logged off.",
                                    NotificationType = CommonClient.Common.Controls.Window.NotificationType.TextMessageBox,
                                    MessageType = CommonClient.Common.Controls.Window.NotificationMessageType.Warning
                                }, Constants.MessageToken.ShowMessages);

                                // No allowed services means no host was created and _logonResults
                                // is still null. Only the states and messages are updated, and the
                                // next command run attempts login again.
                                AdLogon.ServiceConnectionState = ServiceConnectionState.Disconnected;

                                LoginInfoMsg = new SystemNotificationLog("You do not have permission to access any data connections and have been logged off.", true);

                                MainServiceConnectionState = ServiceConnectionState.Disconnected;
                                // log the error.
                                Messenger.Default.Send(new SystemNotificationLog("You do not have permission to access any data connections and have been logged off." + " " + ClientConfig.ServiceLogonDetails.UserName, true), Constants.MessageToken.ClientEventMessages);

                                AtlasEventLog.Write("You do not have permission to access any data connections and have been logged off." + " " + ClientConfig.ServiceLogonDetails.UserName, EventLogEntryType.Error);
                            }
                        }
                        else
                        {
                            // A non-null ErrorMsg means the license failed validation; the same
                            // text is shown, kept in LoginInfoMsg and written to the event log
                            // with the user name.
                            Messenger.Default.Send(new Message
                            {
                                Msg = license.ErrorMsg,
                                NotificationType = CommonClient.Common.Controls.Window.NotificationType.TextMessageBox,
                                MessageType = CommonClient.Common.Controls.Window.NotificationMessageType.Warning
                            }, Constants.MessageToken.ShowMessages);

                            LoginInfoMsg = new SystemNotificationLog(license.ErrorMsg, true);

                            // Forwards the same LoginInfoMsg object, not a copy, to the client
                            // event log channel.
                            Messenger.Default.Send(LoginInfoMsg, Constants.MessageToken.ClientEventMessages);

                            AtlasEventLog.Write(license.ErrorMsg + " " + ClientConfig.ServiceLogonDetails.UserName, EventLogEntryType.Error);

                            // no legit license to run this client.
                            AdLogon.ServiceConnectionState = ServiceConnectionState.Disconnected;
                            MainServiceConnectionState = ServiceConnectionState.Disconnected;
                            // Asks the shell to show the activation view so a valid license can be
                            // entered.
                            Messenger.Default.Send(ActiveViewModel.Activate, Constants.MessageToken.ChangeActiveView);
                        }
                    }
                    else
                    {
                        // No license exists at all; the handling matches the invalid-license
                        // branch, but with a fixed activation message.
                        Messenger.Default.Send(new Message
                        {
                            Msg = "Your copy of Atlas requires activation.",
                            NotificationType = CommonClient.Common.Controls.Window.NotificationType.TextMessageBox,
                            MessageType = CommonClient.Common.Controls.Window.NotificationMessageType.Warning
                        }, Constants.MessageToken.ShowMessages);

                        LoginInfoMsg = new SystemNotificationLog("Your copy of Atlas requires activation.", true);

                        Messenger.Default.Send(new SystemNotificationLog("Your copy of Atlas requires activation.", true), Constants.MessageToken.ClientEventMessages);
                        AtlasEventLog.Write("Your copy of Atlas requires activation." + " " + ClientConfig.ServiceLogonDetails.UserName, EventLogEntryType.Error);

                        // no legit license to run this client.
                        AdLogon.ServiceConnectionState = ServiceConnectionState.Disconnected;
                        MainServiceConnectionState = ServiceConnectionState.Disconnected;
                        // As in the invalid-license branch, the shell is sent to the activation
                        // view.
                        Messenger.Default.Send(ActiveViewModel.Activate, Constants.MessageToken.ChangeActiveView);
                    }
                }
                #endregion
                #region Logout
                else
                {
                    // Logout clears the results and disposes the host first, so the next command
                    // run is a login. It then turns off add-in loading, resets state and returns
                    // to the start-up view.
                    _logonResults = null;
                    serviceHost = ServiceHostUtility.DisposeServiceHost(serviceHost);
                    Shared.Registration.Register.AddInsLoadBehaviour(false, ClientConfig);

                    LoginInfoMsg = new SystemNotificationLog(String.Empty, false);

                    IsLogon = false;

                    AdLogon.ServiceConnectionState = ServiceConnectionState.Disconnected;
                    ActiveView = _startUpLoginModel;
                    // Removes per-service status entries so the next login rebuilds them from the
                    // then-allowed services.
                    _connectionEstablishedViewModel.ServiceStatusList.Clear();

                    // Mirrors the login broadcast so listeners see the session end.
                    Messenger.Default.Send(ServiceConnectionState.Disconnected, Constants.MessageToken.LogonStateChanged);

                    Messenger.Default.Send(new SystemNotificationLog(string.Format("[Logoff Atlas {0}] ", DateTime.Now.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat)), false), Constants.MessageToken.ClientEventMessages);

                    MainServiceConnectionState = ServiceConnectionState.Disconnected;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception in either branch lands here; both connection states are forced to
                // Disconnected before the error is reported.
                AdLogon.ServiceConnectionState = ServiceConnectionState.Disconnected;
                MainServiceConnectionState = ServiceConnectionState.Disconnected;

                // The exception text is kept for the view and also sent to the event channel and
                // as an error message box, each with a timestamp.
                LoginInfoMsg = new SystemNotificationLog(ex.Message, true);
                Messenger.Default.Send(ServiceConnectionState.Disconnected, Constants.MessageToken.LogonStateChanged);

                Messenger.Default.Send(new SystemNotificationLog(string.Format("[Login error {0}] {1}", DateTime.Now.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat), ex.Message), true), Constants.MessageToken.ClientEventMessages);

                Messenger.Default.Send(new Message
                {
                    Msg = string.Format("[Login error {0}] {1}", DateTime.Now.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat), ex.Message),
                    NotificationType = CommonClient.Common.Controls.Window.NotificationType.TextMessageBox,
                    MessageType = CommonClient.Common.Controls.Window.NotificationMessageType.Error
                }, Constants.MessageToken.ShowMessages);

                // clean up the service host
                serviceHost = ServiceHostUtility.DisposeServiceHost(serviceHost);
                // Writes to the event log with the exception and the stored user name.
                AtlasEventLog.Write("Login error " + ClientConfig.ServiceLogonDetails.UserName, ex, EventLogEntryType.Error);
            }
            finally
            {
                // Sent as a string, so with MvvmLight's type-based dispatch it reaches only string
                // registrants on LogonStateChanged, not those registered for
                // ServiceConnectionState.
                Messenger.Default.Send<string>(string.Empty, Constants.MessageToken.LogonStateChanged);
            }
        }

        /// <summary>
        /// Gathers the distinct user group Ids referenced by the allowed services and fetches all
        /// user groups from the proxy. It keeps the groups that appear among those Ids and list the
        /// current Windows user, matched with UserComparer. Each of the four add-in flags is then
        /// true if any kept group grants it. For example, if the user is only in one matching group
        /// and that group grants just one add-in, only that flag becomes true and the others become
        /// false.
        /// </summary>
        private void SetAddInsPermission(ClientConfig clientConfig)
        {
            //Get user access groups from services
            IEnumerable<Guid> userGroupIdList = clientConfig.ServiceLogonDetails.Services.SelectMany(service => service.UserGroups).Distinct();

            //Get access group list
            IList<UserGroup> userGroupList = Shared.Proxy.ClientService.GetUserGroups(ApplicationConfig, ClientConfig);

            //Current user
            User currentUser = new User
            {
                UserName = Environment.UserName,
                DomainName = Environment.GetEnvironmentVariable("USERDNSDOMAIN")
            };

            //Get commans access groups
            var commonAccessUserGroupList = userGroupList.Where(userGroup => userGroupIdList.Contains(userGroup.Id) && userGroup.Users.Contains<User>(currentUser, new UserComparer())).ToList();

            ClientConfig.AddInExcel = commonAccessUserGroupList.Any(userGroup => userGroup.Excel == true);
            ClientConfig.AddInWord = commonAccessUserGroupList.Any(userGroup => userGroup.Word == true);
            ClientConfig.AddInPowerPoint = commonAccessUserGroupList.Any(userGroup => userGroup.PowerPoint == true);
            ClientConfig.AddInOutlook = commonAccessUserGroupList.Any(userGroup => userGroup.Outlook == true);
        }

        /// <summary>
        /// Always executable; asks the shell to switch to the settings view and does not touch
        /// login state.
        /// </summary>
        public RelayCommand Settingcommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Messenger.Default.Send(ActiveViewModel.Settings, Constants.MessageToken.ChangeActiveView);
                });
            }
        }

        private void PopulateTestAdLogonStatVm(ClientConfig clientConfig)
        {
            AdLogon = new ServicesLogonStatusViewModel(clientConfig, 100, null, null);

            AdLogon.ServiceName = "Windows Domain";
            AdLogon.CredentialTitleTxt = "Login with your Windows Domain credentials";
            AdLogon.ServiceConnectionState = ServiceConnectionState.Disconnected;

            AdLogon.UserName = clientConfig.ServiceLogonDetails.UserName;
            AdLogon.Password = clientConfig.ServiceLogonDetails.Password;
            AdLogon.LoginError = false;
        }

        #endregion


        //// Pattern for supporting Design-time data
        #region Sample Data

        LoginViewModel()
        {
            // Design-time constructor: setting SampleLoginLogoutCommand to a no-op makes the
            // LoginLogoutCommand getter return it. That getter therefore never builds a command
            // whose CanExecute reads AdLogon, which is not set here.
            MainServiceConnectionState = ServiceConnectionState.Disconnected;
            SampleLoginLogoutCommand = new RelayCommand(() => { });
            ActiveView = StartUpLoginModel.CreateSample();
        }

        /// <summary>
        /// Getter-only auto-property, so it can be assigned only in a constructor; only the
        /// design-time constructor does so.
        /// </summary>
        private RelayCommand SampleLoginLogoutCommand { get; }

        /// <summary>
        /// Each access returns a new builder, and each of its properties builds a new view model.
        /// </summary>
        public static SampleBuilder Sample
        {
            get { return new SampleBuilder(); }
        }

        public class SampleBuilder
        {
            /// <summary>
            /// Builds a connected design-time instance: two sample services all marked Connected,
            /// plus a sample client credential set as the connected view's logon status.
            /// </summary>
            public LoginViewModel LoggedIn
            {
                get
                {
                    var vm = new LoginViewModel();
                    vm.MainServiceConnectionState = ServiceConnectionState.Connected;
                    var cv = ConnectionEstablishedViewModel.CreateSample();

                    cv.ServiceStatusList.Add(ServicesLogonStatusViewModel.CreateSample("AX2012", "Localhost"));
                    cv.ServiceStatusList.Add(ServicesLogonStatusViewModel.CreateSample("AX7", "AX7"));

                    foreach (ServicesLogonStatusViewModel si in cv.ServiceStatusList)
                    {
                        si.ServiceConnectionState = ServiceConnectionState.Connected;
                    }

                    var cl = ServicesLogonStatusViewModel.CreateSample("Client", "Client");
                    cl.UserName = @"PRODUCTION\AtlasTestUser";
                    cv.AdLogonStatus = cl;

                    vm.ActiveView = cv;
                    return vm;
                }
            }

            /// <summary>
            /// Builds a disconnected design-time instance showing a sample start-up login view.
            /// </summary>
            public LoginViewModel LoggedOut
            {
                get
                {
                    var vm = new LoginViewModel();
                    vm.MainServiceConnectionState = ServiceConnectionState.Disconnected;
                    var cl = StartUpLoginModel.CreateSample();
                    vm.ActiveView = cl;
                    return vm;
                }
            }
        }

        #endregion
    }
}
