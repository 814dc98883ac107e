/*
 * Runs the client's main window logic: the constructor loads application and client config, builds
 * a Windows-domain logon status model, and creates the login, settings and activation child view
 * models, which share those configs and one session id. Which child is shown is switched only
 * through ChangeActiveView messages, and connection state arrives through LogonStateChanged
 * messages. If the config allows it, the constructor also starts an automatic login on a
 * background task. License activation logs out, hosts a local named-pipe client service through
 * ServiceHostUtility, calls ClientService.Activate, closes the host, and reports the result
 * through messenger notifications. ServiceHostUtility builds that host from the largest connection
 * limits among the given services, or from default settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Unity;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Client.Shared;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.Common.Controls.Window;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;

namespace CyriRen.Atlas6.Client.MVM.ViewModel
{
    /// <summary>
    /// Shell view model whose ActiveView property holds the child view model currently shown, plus
    /// commands for cache clearing, license activation and shutdown.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        public ApplicationConfig AppConfig { get; private set; }
        public ClientConfig ClientConfig { get; private set; }
        private string _loginButtonContent;

        /// <summary>
        /// Created once per instance and handed to both the login and activation view models and to
        /// ClientService.Activate, so all of them work under the same session id.
        /// </summary>
        public readonly Guid ClientSessionId = Guid.NewGuid();

        /// <summary>
        /// Built by PopulateAdLogonStatVm; stays null if ClientConfig is null at that point, and is
        /// passed to LoginViewModel as it stands.
        /// </summary>
        private ServicesLogonStatusViewModel AdLogon { get; set; }

        private ServiceConnectionState _mainServiceConnectionState;
        public ServiceConnectionState MainServiceConnectionState
        {
            get { return _mainServiceConnectionState; }
            // MvvmLight's Set raises PropertyChanged only when the value actually changes;
            // CanExecuteReactivateLicenseCommand reads this state.
            set { Set(() => MainServiceConnectionState, ref _mainServiceConnectionState, value); }
        }

        private LoginViewModel _loginViewModel;
        private SettingsViewModel _settingsViewModel;
        private ActivationViewModel _activationViewModel;

        /// <summary>
        /// Reads the login view model's flag; ShutdownCommand uses it to decide whether to log out
        /// before shutting down.
        /// </summary>
        public bool isLogin()
        {
            return _loginViewModel.IsLogon;
        }

        public MainViewModel()
        {
            // Registers the resilient proxy in the shared container first, ahead of creating any
            // child view model.
            ClientService.Container.RegisterType<IManagementService, ManagementResilientProxy>();
            MainServiceConnectionState = ServiceConnectionState.Disconnected;
            // Also receives the Disconnected message this constructor sends itself further down.
            Messenger.Default.Register<ServiceConnectionState>(this, Constants.MessageToken.LogonStateChanged, logonState => { MainServiceConnectionState = logonState; });
            Messenger.Default.Register<ActiveViewModel>(this, Constants.MessageToken.ChangeActiveView, activeView =>
            {
                // Any value other than Login or Activate falls through to the settings view.
                switch (activeView)
                {
                    case ActiveViewModel.Login:
                        ActiveView = _loginViewModel;
                        break;
                    case ActiveViewModel.Activate:
                        ActiveView = _activationViewModel;
                        break;
                    default:
                        ActiveView = _settingsViewModel;
                        break;
                }
            });

            // If ApplicationConfig.Load throws, ClientConfig.Load never runs and both are replaced
            // by defaults; if only ClientConfig.Load throws, the loaded AppConfig is kept. The
            // exception is logged, not rethrown.
            try
            {
                AppConfig = ApplicationConfig.Load();
                ClientConfig = ClientConfig.Load();
            }
            catch (Exception ex)
            {
                if (AppConfig == null) AppConfig = new ApplicationConfig();
                if (ClientConfig == null) ClientConfig = new ClientConfig();
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ClientService);
            }
            if (ClientConfig != null)
            {
                //Create Logon Status View Model 
                PopulateAdLogonStatVm(ClientConfig);
            }

            _loginViewModel = new LoginViewModel(AppConfig, ClientConfig, AdLogon, ClientSessionId);
            _settingsViewModel = new SettingsViewModel(AppConfig, ClientConfig);
            // Hands the activation view the command defined here, so activating from that view
            // runs ExecuteActivateLicenseCommand of this class.
            _activationViewModel = new ActivationViewModel(AppConfig, ClientConfig, ClientSessionId) { ReactiveCommand = ActivateLicenseCommand };
            // The login view is always the first view shown.
            ActiveView = _loginViewModel;
            Messenger.Default.Register<NotificationMessageAction<string>>(this, Constants.MessageToken.CreateOpenFolderDialog, callback =>
            {
                FolderBrowserDialog op = new FolderBrowserDialog();
                // The callback runs only when the user confirms with OK; cancelling the dialog
                // sends nothing back.
                if (op.ShowDialog() == DialogResult.OK) callback.Execute(op.SelectedPath);

            });

            // Broadcasts Disconnected so every listener, this class's own handler included, starts
            // from a known state.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(ServiceConnectionState.Disconnected, Constants.MessageToken.LogonStateChanged);
            // Auto-login needs AutoLogin set and both a saved user name and a saved password; it
            // runs on a thread-pool task so the constructor returns without waiting for the login.
            if (ClientConfig != null &&
                ClientConfig.AutoLogin &&
                !string.IsNullOrEmpty(ClientConfig.ServiceLogonDetails.UserName) &&
                !string.IsNullOrEmpty(ClientConfig.ServiceLogonDetails.Password))
                Task.Factory.StartNew(
                    () => { _loginViewModel.ExecuteLoginLogoutCommand(); },
                    CancellationToken.None,
                    TaskCreationOptions.AttachedToParent,
                    TaskScheduler.Default);
        }
        private ViewModelBase _activeView;
        public ViewModelBase ActiveView
        {
            get { return _activeView; }
            set { Set(() => ActiveView, ref _activeView, value); }
        }

        public string AtlasVersionStr
        {
            get { return Common.PCL.AtlasVersion.VersionTitle(); }
        }

        private RelayCommand _clearCacheCommand;
        public RelayCommand ClearCacheCommand
        {
            get
            {
                return _clearCacheCommand ??
                    (_clearCacheCommand = new RelayCommand(ExecuteClearCacheCommand, CanExecuteClearCacheCommand));
            }
        }

        /// <summary>
        /// Logs out an active session before clearing the ClientServiceIO cache and the in-memory
        /// client cache, then sends a user notification and an event-log entry.
        /// </summary>
        private void ExecuteClearCacheCommand()
        {
            if (ClientService.IsLoggedIn()) _loginViewModel.LoginLogoutCommand.Execute(null);
            ClientServiceIO.ClearCache();
            ClientCache.ClearClientMemoryCache();
            Messenger.Default.Send(new Message { Msg = "Cache cleared", NotificationType = NotificationType.Success, MessageType = NotificationMessageType.Info },
                    Constants.MessageToken.ShowMessages);
            Messenger.Default.Send(new SystemNotificationLog("Cache cleared"), Constants.MessageToken.ClientEventMessages);
        }

        /// <summary>
        /// Passes through the settings view model's flag for whether the application config XML can
        /// be updated.
        /// </summary>
        public bool CanUpdateManagementServiceLocation
        {
            get
            {
                return _settingsViewModel.CanUpdateApplicationConfigXml;
            }
        }  
        /// <summary>
        /// Clearing the cache is always allowed.
        /// </summary>
        private bool CanExecuteClearCacheCommand()
        {
            return true;
        }

        private RelayCommand _reactivateLicenseCommand;
        public RelayCommand ReactivateCommand
        {
            get
            {
                return _reactivateLicenseCommand ??
                    (_reactivateLicenseCommand = new RelayCommand(ExecuteReactivateLicenseCommand, CanExecuteReactivateLicenseCommand));
            }
        }

        /// <summary>
        /// Reactivation is offered only while the main service reports Connected.
        /// </summary>
        private bool CanExecuteReactivateLicenseCommand()
        {
            return MainServiceConnectionState == ServiceConnectionState.Connected;
        }

        private void ExecuteReactivateLicenseCommand()
        {
            // Only switches to the activation view via the ChangeActiveView handler; activation
            // itself runs from ActivateLicenseCommand.
            Messenger.Default.Send(ActiveViewModel.Activate, Constants.MessageToken.ChangeActiveView);
        }

        private void PopulateAdLogonStatVm(ClientConfig clientConfig)
        {
            // The AutoLogin experience passed here is overwritten below by the value derived from
            // the config flags.
            AdLogon = new ServicesLogonStatusViewModel(clientConfig, (int)UserExperience.AutoLogin, null) { RequireAuthentication = true }
            ;
            AdLogon.ServiceName = "Windows Domain";
            AdLogon.CredentialTitleTxt = "Login with your Windows Domain credentials\nto get started with Atlas 6";
            AdLogon.ServiceConnectionState = ServiceConnectionState.Disconnected;
            AdLogon.UserName = string.IsNullOrEmpty(clientConfig.ServiceLogonDetails.UserName) ? WindowsIdentity.GetCurrent().Name : clientConfig.ServiceLogonDetails.UserName;
            AdLogon.Password = clientConfig.ServiceLogonDetails.Password;
            AdLogon.LoginError = false;
            // Maps the three flags to one experience. Only the four combinations below are
            // recognised; for example RememberUserName true, RememberPassword false and AutoLogin
            // true matches none and ends as RememberNothing.
            if (clientConfig.RememberUserName == false && clientConfig.RememberPassword == false && clientConfig.AutoLogin == false)
            {
                AdLogon.UserExperienceValue = (int)UserExperience.RememberNothing;
            }
            else if (clientConfig.RememberUserName && clientConfig.RememberPassword == false && clientConfig.AutoLogin == false)
            {
                AdLogon.UserExperienceValue = (int)UserExperience.RememberUserName;
            }
            else if (clientConfig.RememberUserName && clientConfig.RememberPassword && clientConfig.AutoLogin == false)
            {
                AdLogon.UserExperienceValue = (int)UserExperience.RememberBoth;
            }
            else if (clientConfig.RememberUserName && clientConfig.RememberPassword && clientConfig.AutoLogin)
            {                
                AdLogon.UserExperienceValue = (int)UserExperience.AutoLogin;
            }
            else
            {
                AdLogon.UserExperienceValue = (int)UserExperience.RememberNothing;
            }
        }



        /// <summary>
        /// Activate command 
        /// </summary>
        private RelayCommand _activateLicenseCommand;
        /// <summary>
        /// Created lazily once and shared; the activation view model decides whether it can run.
        /// </summary>
        public RelayCommand ActivateLicenseCommand
        {
            get
            {
                return _activateLicenseCommand ??
                    (_activateLicenseCommand = new RelayCommand(ExecuteActivateLicenseCommand, _activationViewModel.CanExecuteActivateCommand));
            }
        }

        /// <summary>
        /// Each read of this property builds a new RelayCommand. The lambda contains no await, so
        /// the logout and the ClientShutdown message run synchronously on the calling thread.
        /// </summary>
        public RelayCommand ShutdownCommand => new RelayCommand(async () =>
        {
            if (isLogin())
            {
                _loginViewModel.ExecuteLoginLogoutCommand();
            }
            Messenger.Default.Send("ClientShutdown", Constants.MessageToken.ClientShutdown);
        });

        /// <summary>
        /// Runs activation on a thread-pool task, and the continuation disposes the busy cursor on
        /// the synchronization context captured when this method is called, whether activation
        /// succeeded or threw.
        /// </summary>
        private Task ExecuteActivateLicenseAsync()
        {
            var busyCursor = new BusyCursor();
            return Task.Factory.StartNew(
                ExecuteActivateLicenseCommand,
                CancellationToken.None,
                TaskCreationOptions.AttachedToParent,
                TaskScheduler.Default).ContinueWith(task => busyCursor.Dispose(), CancellationToken.None,
                TaskContinuationOptions.AttachedToParent, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void ExecuteActivateLicenseCommand()
        {
            ServiceHost<AtlasClientService> serviceHost = null;
            try
            {
                // Switches back to the login view before anything else, so the activation screen
                // is left in every outcome.
                Messenger.Default.Send(ActiveViewModel.Login, Constants.MessageToken.ChangeActiveView);

                // Logs out an existing session before the local service host is created.
                if (ClientService.IsLoggedIn()) _loginViewModel.ExecuteLoginLogoutCommand();
                // The host must be open before ClientService.Client and Activate are called.
                serviceHost = ServiceHostUtility.InitializeServiceHost();

                ClientService.Client();
                var errMsg = ClientService.Activate(_activationViewModel.GenerateLicense(), ClientConfig, AppConfig, ClientSessionId).ErrorMsg;
                // The host is closed before the result is reported, so the login triggered on
                // success runs without it.
                serviceHost = ServiceHostUtility.DisposeServiceHost(serviceHost);
                // A null or empty error message counts as a successful activation.
                if (string.IsNullOrEmpty(errMsg))
                {
                    Messenger.Default.Send(new Message { Msg = "Activation completed successfully.", NotificationType = NotificationType.Success, MessageType = NotificationMessageType.Info, Exception = null },
                        Constants.MessageToken.ShowMessages);
                    Messenger.Default.Send(new SystemNotificationLog("Activation completed successfully."), Constants.MessageToken.ClientEventMessages);
                    // Logs in again straight after a successful activation.
                    _loginViewModel.LoginLogoutCommand.Execute(null);
                }
                else
                {
                    AtlasEventLog.Write("An error has occured while trying to activate your license." + errMsg, EventLogEntryType.Error,
                        AtlasEventLog.EventSource.ClientService);
                    Messenger.Default.Send(new Message { Msg = errMsg, NotificationType = NotificationType.Error, MessageType = NotificationMessageType.Exception, Exception = null },
                        Constants.MessageToken.ShowMessages);
                    Messenger.Default.Send(new SystemNotificationLog(errMsg, true), Constants.MessageToken.ClientEventMessages);
                }
            }
            catch (Exception ex)
            {
                // DisposeServiceHost ignores a null host, so this is harmless when the exception
                // came after the host was already closed.
                serviceHost = ServiceHostUtility.DisposeServiceHost(serviceHost);
                AtlasEventLog.Write("An error has occured while trying to activate your license.", ex, EventLogEntryType.Error);
                Messenger.Default.Send(new Message { Msg = ex.Message, NotificationType = NotificationType.Error, MessageType = NotificationMessageType.Exception, Exception = ex },
                        Constants.MessageToken.ShowMessages);
                Messenger.Default.Send(new SystemNotificationLog(ex.Message, true), Constants.MessageToken.ClientEventMessages);
            }
        }
    }

    public class ServiceHostUtility
    {
        public ServiceHost<AtlasClientService> ServiceHost;
        LoginViewModel _loginViewModel;

        public ServiceHostUtility()
        {
        }

        /// <summary>
        /// Builds, configures and opens the local client service host; License and services are
        /// optional and pass through to AtlasClientService and the connection settings.
        /// </summary>
        public static ServiceHost<AtlasClientService> InitializeServiceHost(License license = null, IList<Service> services = null)
        {
            ServiceHost<AtlasClientService> sh;
            try
            {
                // The address sits in the Global named-pipe namespace and is keyed by a machine
                // hash, so every host on one machine uses the same address.
                var atlasClientServiceId = String.Format("net.pipe://localhost/Global/Atlas6/ClientService/_{0}", MachineInfo.GenerateHash());
                AtlasEventLog.Write(String.Format("{0}:CyriRen.Atlas6.Client.InitializeServiceHost: Hosting Service '{1}'", MachineInfo.GetUserName(), atlasClientServiceId), EventLogEntryType.Information, AtlasEventLog.EventSource.ClientService);
                var connectionSettings = new ConnectionSettings();
                // With a services list, each limit takes the largest value among them; for example
                // send timeouts of 30 and 60 seconds give 60. An empty list makes Max throw, which
                // is logged and rethrown below. Without a list the ConnectionSettings defaults
                // apply.
                if (services != null)
                {
                    connectionSettings.CloseTimeout = services.Max(service => service.ConnectionSettings.CloseTimeout);
                    connectionSettings.OpenTimeout = services.Max(service => service.ConnectionSettings.OpenTimeout);
                    connectionSettings.ReceiveTimeout = services.Max(service => service.ConnectionSettings.ReceiveTimeout);
                    connectionSettings.SendTimeout = services.Max(service => service.ConnectionSettings.SendTimeout);
                    connectionSettings.UploadTimeout = services.Max(service => service.ConnectionSettings.UploadTimeout);
                    connectionSettings.ReaderQuotasMaxArrayLength = services.Max(service => service.ConnectionSettings.ReaderQuotasMaxArrayLength);
                    connectionSettings.ReaderQuotasMaxBytesPerRead = services.Max(service => service.ConnectionSettings.ReaderQuotasMaxBytesPerRead);
                    connectionSettings.ReaderQuotasMaxDepth = services.Max(service => service.ConnectionSettings.ReaderQuotasMaxDepth);
                    connectionSettings.ReaderQuotasMaxNameTableCharCount = services.Max(service => service.ConnectionSettings.ReaderQuotasMaxNameTableCharCount);
                    connectionSettings.ReaderQuotasMaxStringContentLength = services.Max(service => service.ConnectionSettings.ReaderQuotasMaxStringContentLength);
                    connectionSettings.MaxReceivedMessageSize = services.Max(service => service.ConnectionSettings.MaxReceivedMessageSize);
                    connectionSettings.MaxBufferPoolSize = services.Max(service => service.ConnectionSettings.MaxBufferPoolSize);
                    connectionSettings.MaxBufferSize = services.Max(service => service.ConnectionSettings.MaxBufferSize);
                }

                // Each host gets a new Guid of its own, separate from the view model's
                // ClientSessionId.
                sh = new ServiceHost<AtlasClientService>(new AtlasClientService(connectionSettings, Guid.NewGuid(), license), new Uri(atlasClientServiceId));
                sh.Description.ApplyMaxItemsInObjectGraphBehavior();
                //Add Newtwork Bindings
                foreach (var ep in sh.Description.Endpoints) ep.Binding = ClientService.NamedPipeBinding(connectionSettings);

                sh.AddErrrHandler(new ErrorHandler());
                sh.Open();
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(String.Format("CyriRen.Atlas6.Client.EntryPoint.InitializeHost:{0}", ex.Message), ex, EventLogEntryType.Error);
                // Rethrown after logging, so callers such as ExecuteActivateLicenseCommand handle
                // the failure themselves.
                throw;
            }
            return sh;
        }

        /// <summary>
        /// Logs off the client service and closes the host only when it exists and is not Faulted;
        /// a faulted host is dropped without Close. It always returns null so callers can clear
        /// their reference with host = DisposeServiceHost(host).
        /// </summary>
        public static ServiceHost<AtlasClientService> DisposeServiceHost(ServiceHost<AtlasClientService> serviceHost)
        {
            if (serviceHost != null && serviceHost.State != System.ServiceModel.CommunicationState.Faulted)
            {
                ClientService.LogOff();
                serviceHost.Close();
            }
            serviceHost = null;
            return serviceHost;
        }
    }
}
