/*
 * Acts as the main view model of the management studio: it tracks the connection to the management
 * service, installs and uninstalls services, and keeps a shared, lock-guarded dictionary of
 * licensed users along with a list of reachable Active Directory domains. Other view models reach
 * it only through messenger tokens registered in the constructor, and it answers them either by
 * sending messages back or by invoking the callbacks they supply. When a connection message
 * arrives, it stores the proxy, rebuilds the domain list and then refills the user dictionary from
 * the service. Unit-test runs skip all of this network and installer work.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using CyriRen.Atlas6.ServerServiceUtils;
using CyriRen.Atlas6.Contracts.Contract;
using Unity;
using Unity.Injection;
using Unity.Resolution;

#pragma warning disable 1587

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by every constructor call, so it holds the dispatcher of the thread that most
        /// recently built a MainViewModel.
        /// </summary>
        private static Dispatcher s_applicationDispatcher;
        public static Dispatcher ApplicationDispatcher
        {
            get { return s_applicationDispatcher; }
        }

        /// <summary>
        /// Worked out once per construction by InUnitTestRunner and then used as a guard that turns
        /// the install, uninstall and connection handlers into no-ops.
        /// </summary>
        private static bool s_isRunningUnitTest;
        public static bool IsRunningUnitTest
        {
            get { return s_isRunningUnitTest; }
        }

        /// <summary>
        /// Captured from the constructing thread's synchronization context; ServiceUninstall uses
        /// it to run its continuation back on that thread.
        /// </summary>
        public TaskScheduler TaskScheduler;

        public string AppHeading
        {
            // The getter rebuilds the heading on every read, so it always reflects the current
            // company name, e.g. "Atlas Management Studio - X" when CompanyName is "X", or the
            // bare title when it is null or empty.
            get
            {
                string heading = "Atlas Management Studio";

                var companyName = ViewModelLocator.ConnectionDetailsViewModelStatic.CompanyName;
                if (!string.IsNullOrEmpty(companyName))
                {
                    heading = String.Format("{0} - {1}", heading, companyName);
                }
                return heading;
            }
            // The assigned value is ignored; assigning anything, as the connect and disconnect
            // handlers do with null, only raises PropertyChanged so that bindings re-read the
            // getter.
            set { RaisePropertyChanged(() => AppHeading); }
        }

        /// <summary>
        /// Set by OnShutdown and never cleared; once true, GetActiveDirectoryDomains does not start
        /// and does not send its downloaded message.
        /// </summary>
        private bool _shuttingdown;

        /// <summary>
        /// Serves as a re-entry guard for GetActiveDirectoryDomains and as the condition OnShutdown
        /// waits on.
        /// </summary>
        private bool _isDownloadingAdUsers;

        /// <summary>
        /// Passed alongside the data to every GetActiveDirectoryUsers and GetActiveDirectoriesList
        /// callback, so receivers can tell an empty result from a failed download.
        /// </summary>
        private bool _hadAdDownloadError;

        /// <summary>
        /// Keyed by UserNameWithDomain and compared ordinally without case, so "DOM\ann" and
        /// "dom\Ann" land on the same entry.
        /// </summary>
        private readonly Dictionary<string, UserViewModel> _allUsersList = new Dictionary<string, UserViewModel>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Guards _allUsersList in the restore, update and remove handlers, and through a
        /// non-blocking TryEnter in GetActiveDirectoryUsers.
        /// </summary>
        private readonly object _allUsersListLock = new object();

        /// <summary>
        /// Cleared and refilled in place rather than replaced, so the instance returned by
        /// AdDomainList stays the same across reloads.
        /// </summary>
        private List<AdDomain> _adDomainList = new List<AdDomain>();

        public IUnityContainer Container { get; set; }

        //The purpose to the unity containter is to inject objects (typically using constructor param injection) so we don't have to new them up ourselves
        //We must pass in and store the proxy (as opposed to creating a new one when needed) because we must pass in the connection

        //The proxy has to be public so that it can be used for data binding. Otherwise, it will not be hooked up
        public IManagementService Proxy { get; set; }

        public MainViewModel()
        {
            s_applicationDispatcher = Dispatcher.CurrentDispatcher;
            s_isRunningUnitTest = InUnitTestRunner();

            // TaskScheduler.FromCurrentSynchronizationContext throws when the thread has no
            // synchronization context, so this constructor needs to run on a thread that has one,
            // such as the WPF UI thread.
            this.TaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            Container = new UnityContainer();
            // Mapping the interfaces to the resilient proxies lets Resolve build them with
            // constructor arguments supplied as ParameterOverride values, as
            // CreateServerServiceProxy does.
            Container.RegisterType<IManagementService, ManagementResilientProxy>();
            Container.RegisterType<IAdministrativeService, AdministrativeServiceResilientProxy>();

            MessengerInstance.Register<IManagementService>(this, Constants.MessageToken.ConnectedToManagementService, OnConnectedToManagementService);
            MessengerInstance.Register<ConnectionDetailsViewModel>(this, Constants.MessageToken.DisconnectedFromManagementService, OnDisconnectedFromManagementService);

            MessengerInstance.Register<IServiceConfigViewModel>(this, Constants.MessageToken.ServiceInstall, ServiceInstall);
            MessengerInstance.Register<Service>(this, Constants.MessageToken.ServiceUninstall, ServiceUninstall);

            // Replies through the sender's callback with a snapshot copy of the users, or with
            // null if the lock is busy, together with the current error flag.
            MessengerInstance.Register<AtlasNotificationMessageWithCallback<IDictionary<string, UserViewModel>>>(this,
                Constants.MessageToken.GetActiveDirectoryUsers,
                callback => callback.Execute(GetActiveDirectoryUsers(), _hadAdDownloadError));

            // Unlike the users reply, this passes the live domain list rather than a copy.
            MessengerInstance.Register<AtlasNotificationMessageWithCallback<List<AdDomain>>>(this,
               Constants.MessageToken.GetActiveDirectoriesList,
               callback => callback.Execute(AdDomainList(), _hadAdDownloadError));

            MessengerInstance.Register<List<UserViewModel>>(this,
                Constants.MessageToken.UpdateAllocatedAdUsers,
                UpdateAllocatedAdUsers);

            MessengerInstance.Register<UserViewModel>(this,
                Constants.MessageToken.RemoveAllocateLicense,
                RemoveAllocateLicense);

            ShowHelpCommand = new RelayCommand(() =>
            {
                Help.ShowHelp("Help.html");
            });

            ShutdownCommand = new RelayCommand(OnShutdown);
        }

        private static bool InUnitTestRunner()
        {
            // Matched as substrings against upper-cased assembly full names, so any loaded
            // assembly whose name contains one of these, e.g. "xunit.core", counts as a test
            // runner.
            String[] test_assemblies = new [] { "NUNIT", "CSUNIT", "XUNIT", "MBUNIT", "TESTDRIVEN", "QUALITYTOOLS.TIPS.UNITTEST.ADAPTER", "QUALITYTOOLS.UNITTESTING.SILVERLIGHT", "PEX" };
            return AppDomain.CurrentDomain.GetAssemblies().Any(x => test_assemblies.Any(name => x.FullName.ToUpperInvariant().Contains(name)));
        }

        public RelayCommand ShowHelpCommand { get; private set; }
        public RelayCommand ShutdownCommand { get; private set; }

        /// <summary>
        /// Any exception thrown while shutting down is swallowed, so shutdown itself never fails on
        /// disconnect or wait errors.
        /// </summary>
        private void OnShutdown()
        {
            try
            {
                _shuttingdown = true;

                //This disconnect is necessary because MVVM light wasn't executing the disconnect method in the 
                //ConnectionDetailsViewModel (at exist I think) causing the tool to hang on exit.
                ViewModelLocator.ConnectionDetailsViewModelStatic.Disconnect();

                if (_isDownloadingAdUsers)
                {
                    using (new OverrideWaitCursor())
                    {
                        // Polls at most 30 times with 100 ms sleeps, so shutdown waits about three
                        // seconds at most for an Active Directory download to clear its flag.
                        for (var i = 0; i < 30; i++)
                        {
                            if (!_isDownloadingAdUsers)
                            {
                                break;
                            }

                            Thread.Sleep(100);
                        }
                    }
                }
            }
            catch
            {
                //Eat it
            }
        }

        /// <summary>
        /// Reached through the ConnectedToManagementService token; the proxy is stored before
        /// anything else because RestoreActivatedLicensedUserList calls it.
        /// </summary>
        private void OnConnectedToManagementService(IManagementService proxy)
        {
            Proxy = proxy;
            AppHeading = null;

            if (IsRunningUnitTest)
            {
                return;
            }

            //If we are downloading already, let's not start over
            if (!_isDownloadingAdUsers)
            {
                // The domain refresh runs before the user restore, and both run synchronously on
                // the thread that delivered the message.
                GetActiveDirectoryDomains();

                RestoreActivatedLicensedUserList();
            }
        }

        /// <summary>
        /// Clears the proxy so later calls through it fail instead of reaching a closed connection,
        /// and refreshes the heading binding.
        /// </summary>
        private void OnDisconnectedFromManagementService(ConnectionDetailsViewModel vm)
        {
            Proxy = null;
            AppHeading = null;
        }

#region ServiceAdmin
        public IAdministrativeService CreateServerServiceProxy(string serverName, int port, string domain, string userName, string password)
        {
            // ParameterOverride matches constructor parameters by name, so these names have to
            // match the parameter names of the registered AdministrativeServiceResilientProxy; the
            // port is passed as a string.
            return Container.Resolve<IAdministrativeService>(
                new ParameterOverride("serverName", serverName),
                new ParameterOverride("portNumber", port.ToString()),
                new ParameterOverride("domain", new InjectionParameter<string>(domain)),
                new ParameterOverride("userName", new InjectionParameter<string>(userName)),
                new ParameterOverride("password", new InjectionParameter<string>(password)));
        }

        /// <summary>
        /// The uninstall runs as a background task and the result handling runs as a continuation
        /// on the scheduler captured by the main view model.
        /// </summary>
        private void ServiceUninstall(Service service)
        {
            if (IsRunningUnitTest)
            {
                return;
            }

            bool servicesUninstalled = false;
            var waitCursor = new WaitCursor(ViewModelLocator.MainStatic);

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The config is built from the service before RemoveService runs, and the
                    // local uninstall then uses that config.
                    var serviceConfig = CyriRen.Atlas6.Common.ServiceConfig.ServiceConfig.Create(service);

                    // The service record is removed on the management service first; if that call
                    // throws, the local uninstall is skipped and the flag stays false.
                    ViewModelLocator.MainStatic.Proxy.RemoveService(service);

                    Installer.ServiceInstaller(serviceConfig).UninstallService(serviceConfig, true);
                    servicesUninstalled = true;
                }
                catch (Exception e)
                {
                    var error = string.Format("Unexpected exception");
                    AtlasEventLog.Write(error, e, EventLogEntryType.Error);
                    MessengerInstance.Send<NotificationMessage<Exception>>(new NotificationMessage<Exception>(e, error), CyriRen.Atlas6.ManagementStudio.MVM.Constants.MessageToken.Error);
                }
            })
            .ContinueWith((t) =>
            {
                // The removed message is sent only on success; mobile data-platform groups use
                // their own token so that different lists can react.
                if (servicesUninstalled)
                {
                    var group = DataPlatforms.DataPlatformGroup(service.DataPlatform);
                    if (group == DataPlatformGroup.Mobile)
                    {
                        MessengerInstance.Send(service, Constants.MessageToken.MobileServiceRemoved);
                    }
                    else
                    {
                        MessengerInstance.Send(service, Constants.MessageToken.ServiceRemoved);
                    }
                }

                // The cursor is disposed and EventCompleted is set whether or not the uninstall
                // succeeded.
                waitCursor.Dispose();
                EventCompleted.Set();
            }, CancellationToken.None, TaskContinuationOptions.None, ViewModelLocator.MainStatic.TaskScheduler);
        }

        /// <summary>
        /// Loads the stored management-service connection through a temporary tree-node view model
        /// and copies its server name and port, as text, into the licensing fields of the config.
        /// </summary>
        private void ManagementServiceConnectionDetails (IServiceConfig serviceConfig)
        {

            var mgmtServicevm = new ManagementServiceTreeNodeViewModel(new ConnectionDetailsViewModel (null));
            mgmtServicevm.LoadConnectionDetails ();
            serviceConfig.LicensingServerName = mgmtServicevm.ConnectionDetailsVm.ConnectionDetails.ServerName;
            serviceConfig.LicensingServerPort = mgmtServicevm.ConnectionDetailsVm.ConnectionDetails.Port.ToString ();

        }

        /// <summary>
        /// Unlike ServiceUninstall, this runs entirely on the calling thread, so the wait cursor
        /// covers the whole install.
        /// </summary>
        private void ServiceInstall(IServiceConfigViewModel serviceConfigViewModel)
        {
            if (IsRunningUnitTest)
            {
                return;
            }

            bool servicesInstalled = false;

            var waitCursor = new WaitCursor(ViewModelLocator.MainStatic);

            try
            {
                // The licensing server fields are filled in before installing, so the installed
                // service receives them as part of its config.
                ManagementServiceConnectionDetails (serviceConfigViewModel.ServiceConfig);


                Installer.ServiceInstaller(serviceConfigViewModel.ServiceConfig).InstallService(serviceConfigViewModel.ServiceConfig, true);
                servicesInstalled = true;
            }
            catch (Exception e)
            {
                var error = string.Format("Unexpected exception");
                AtlasEventLog.Write(error, e, EventLogEntryType.Error);
                MessengerInstance.Send<NotificationMessage<Exception>>(new NotificationMessage<Exception>(e, error), CyriRen.Atlas6.ManagementStudio.MVM.Constants.MessageToken.Error);
            }
            finally
            {
                // The add-services window is requested only when InstallService returned without
                // throwing; the cursor and EventCompleted are released in every case.
                if (servicesInstalled)
                {
                    MessengerInstance.Send(serviceConfigViewModel.ServiceConfig, Constants.MessageToken.ShowAddServicesWindow);
                }

                waitCursor.Dispose();
                EventCompleted.Set();
            }
        }
#endregion ServiceAdmin

        #region ADusers
        /// <summary>
        /// Uses TryEnter without a timeout, so if another thread holds the lock it returns null at
        /// once instead of waiting; otherwise it returns a case-insensitive copy that callers can
        /// change without touching the shared dictionary.
        /// </summary>
        private IDictionary<string, UserViewModel> GetActiveDirectoryUsers()
        {
            IDictionary<string, UserViewModel> users;
            if (Monitor.TryEnter(_allUsersListLock))
            {
                try
                {
                    users = _allUsersList.ToDictionary(k => k.Key, k => k.Value, StringComparer.OrdinalIgnoreCase);
                }
                finally
                {
                    Monitor.Exit(_allUsersListLock);
                }
            }
            else
            {
                return null;
            }
            return users;
        }

        public List<AdDomain> AdDomainList()
        {
            return _adDomainList;
        }

        /// <summary>
        /// Returns at once if a download is already running or shutdown has begun; otherwise it
        /// resets the user dictionary and error flag and rebuilds the domain list from local
        /// domains, external trusts and forest trusts.
        /// </summary>
        private void GetActiveDirectoryDomains()
        {
            if (_isDownloadingAdUsers || _shuttingdown) return;
            try
            {
                _allUsersList.Clear();
                _hadAdDownloadError = false;
                _isDownloadingAdUsers = true;

                try
                {
                    _adDomainList.Clear();
                    _adDomainList.AddRange(AdDomain.GetLocalAdDomains());

                    #region Get Trust External Domains

                    try
                    {
                        // Only external trusts that are outbound or bidirectional are followed;
                        // inbound-only trusts are skipped.
                        foreach (TrustRelationshipInformation trust in Domain.GetCurrentDomain().GetAllTrustRelationships())
                        {
                            if (trust.TrustType == TrustType.External)
                            {
                                if (trust.TrustDirection == TrustDirection.Bidirectional || 
                                    trust.TrustDirection == TrustDirection.Outbound)
                                {                    
                                    var trustedDomainContext = new DirectoryContext(DirectoryContextType.Domain,
                                                                                    trust.TargetName);
                                    try
                                    {
                                        Domain trustedDomain = Domain.GetDomain(trustedDomainContext);
                                        // Duplicates are detected by a case-insensitive name
                                        // comparison, so a domain reached through more than one
                                        // path is added only once.
                                        if (!_adDomainList.Exists(matchedDomain => string.Compare(matchedDomain.Name, trustedDomain.Name, StringComparison.CurrentCultureIgnoreCase) == 0))
                                        {
                                            _adDomainList.Add(new AdDomain { Name = trustedDomain.Name });
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        AtlasEventLog.Write(string.Format("Fail to extract {0} trust trustedDomainContext.",
                                                                          trust.TargetName), e,
                                                            EventLogEntryType.Error);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AtlasEventLog.Write(string.Format("Fail to GetAllTrustRelationships for domain {0}", Environment.UserDomainName), e,
                                                EventLogEntryType.Error);
                    }

                    #endregion

                    #region Get Forest Trust Domains

                    try
                    {
                        foreach (TrustRelationshipInformation trust in Forest.GetCurrentForest().GetAllTrustRelationships())
                        {
                            // For each forest trust, every domain in the trusted forest is added
                            // unless it is already listed.
                            if (trust.TrustType == TrustType.Forest)
                            {
                                var trustedForestContext = new DirectoryContext(DirectoryContextType.Forest,
                                                                                trust.TargetName);

                                try
                                {
                                    foreach (Domain forestDomain in Forest.GetForest(trustedForestContext).Domains)
                                    {
                                        if (!_adDomainList.Exists(matchedDomain => string.Compare(matchedDomain.Name, forestDomain.Name, StringComparison.CurrentCultureIgnoreCase) == 0))
                                        {
                                            _adDomainList.Add(new AdDomain { Name = forestDomain.Name });
                                        }
                                    }
 
                                }
                                catch (Exception e)
                                {
                                    AtlasEventLog.Write(string.Format("Fail to get trustedForestContext {0}.", trustedForestContext.Name), e, EventLogEntryType.Error);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AtlasEventLog.Write(string.Format("Fail to get forest trust relationship"), e, EventLogEntryType.Error);
                    }

                    #endregion
                }
                finally
                {
                    // Cleared in the finally block so that a failed download does not leave the
                    // guard set and block every later refresh.
                    _isDownloadingAdUsers = false;
                }

                if (!_shuttingdown)
                {
                    // Sends a copy of the user dictionary so that subscribers never share the
                    // instance guarded by the lock.
                    Messenger.Default.Send(_allUsersList.ToDictionary(k => k.Key, k => k.Value, StringComparer.OrdinalIgnoreCase), Constants.MessageToken.AdUsersListDownloaded);
                }
            }
            catch (Exception e)
            {
                // Reached only when something outside the inner catches throws, for example
                // GetLocalAdDomains; in that case no downloaded message is sent, only the alert.
                _hadAdDownloadError = true;

                AtlasEventLog.Write(e, AtlasEventLog.EventSource.ManagementStudio);

                // let's send a message that controls can subscribe to
                Messenger.Default.Send("Failed to retrieve Active Directory user accounts.  The most likely cause would " +
                    "be that you are not connected to the Active Directory network.  You can still run the program but " +
                    "you won't be able to perform tasks having to do with users, such as assigning licenses and working " +
                    "with UserGroups",
                    Constants.MessageToken.Alert);
            }
        }

        /// <summary>
        /// Rebuilds dictionary entries for users whose license key appears among the non-server
        /// pool licenses, all under the lock; any failure is logged, and entries added before it
        /// remain.
        /// </summary>
        private void RestoreActivatedLicensedUserList()
        {
            try
            {
                lock (_allUsersListLock)
                {
                    // Server licenses are filtered out, so only user-assigned keys are matched
                    // against the user list.
                    var userlicenseList = from license in Proxy.GetLicenseKeysFromPool() where !license.Server select license.License.LicenseKey;

                    foreach (var user in Proxy.GetAllUsers().Where(r => userlicenseList.Contains(r.LicenseKey)))
                    {
                        var userVm = new UserViewModel(new ManagementServiceLibrary.Shared.User()
                        {
                            UserName = user.UserName,
                            FirstName = user.FirstName,
                            LastName = user.LastName,
                            DisplayName = string.IsNullOrEmpty(user.LastName) ? user.FirstName : string.Format ("{0} {1}", user.FirstName, user.LastName),
                            DomainName = user.DomainName
                        });

                        userVm.AccountName = user.UserName;
                        userVm.EmailAddress = user.Email;

                        var userViewModel = userVm;
                        // The indexer overwrites any existing entry with the same key, so a
                        // restore replaces stale view models for those users.
                        _allUsersList[userViewModel.UserNameWithDomain] = userViewModel;
                    }
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(string.Format("Fail to restore activated user info!"), e, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Adds only users whose key is not already present, so an existing view model wins over an
        /// incoming one with the same name in any casing.
        /// </summary>
        private void UpdateAllocatedAdUsers(List<UserViewModel> updateUserViewModelList)
        {
            lock (_allUsersListLock)
            {
                foreach (var updateUserViewModel in updateUserViewModelList)
                {
                    if (!_allUsersList.ContainsKey(updateUserViewModel.UserNameWithDomain))
                    {
                        _allUsersList[updateUserViewModel.UserNameWithDomain] = updateUserViewModel;
                    }
                }
            }
        }

        /// <summary>
        /// Removing a key that is not present leaves the dictionary unchanged.
        /// </summary>
        private void RemoveAllocateLicense(UserViewModel RemoveLicUserVm)
        {
            lock (_allUsersListLock)
            {
                _allUsersList.Remove(RemoveLicUserVm.UserNameWithDomain);
            }
        }

        #endregion ADusers

    }
}
