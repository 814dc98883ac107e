/*
 * Keeps three observable lists for the licensing page: service rows showing the license key each
 * service uses, and concurrent and named user allocation rows. Data comes from the management
 * service proxy; the constructor fills the lists and then subscribes to messenger tokens so
 * server, service, license pool and user group changes update them. Service rows are merged in
 * place by service id, while both user lists are cleared and rebuilt on every refresh. A lock on
 * the service list guards its add, update and remove paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Utils;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using System.Windows;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using User = CyriRen.Atlas6.Common.LicensingUtilities.User;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class LicenseAllocationViewModel : LicensesViewModelBase
    {
        private LicenseAllocationTreeNodeViewModel _treeNodeVm;

        /// <summary>
        /// The tree node is optional and only stored; standard and mobile service and server tokens
        /// share the same handlers, so both kinds of change update the one service list.
        /// </summary>
        public LicenseAllocationViewModel(LicenseAllocationTreeNodeViewModel treeNodeVm = null)
        {
            _serviceLicenseAllocationList = new ObservableCollection<ServerLicenseAllocationViewModel>();
            _concurrentLicenseAllocationList = new ObservableCollection<UserLicenseAllocationViewModel>();
            _namedLicenseAllocationList = new ObservableCollection<UserLicenseAllocationViewModel>();

            _treeNodeVm = treeNodeVm;

            RefreshPageCommand = new RelayCommand(RefreshPage);

            // The first load passes false, so the pool is read as the proxy already holds it; only
            // RefreshPageCommand asks the proxy to reload the pool first.
            RefreshPage(false);

            //Register to receive message to get list of services that have been removed
            MessengerInstance.Register<Service>(this, Constants.MessageToken.ServiceRemoved, OnServiceRemoved);

            //Register to receive message to get list of services that have been refreshed
            MessengerInstance.Register<Service>(this, Constants.MessageToken.ServiceRefreshed, OnServiceRefreshed);

            //Register to receive message to get list of services that have been added
            MessengerInstance.Register<List<Service>>(this, Constants.MessageToken.ServicesAdded, OnServicesAdded);

            //Register to receive message to get list of servers that have been removed
            MessengerInstance.Register<Server>(this, Constants.MessageToken.ServerRemoved, OnServerRemoved);

            //Register to receive message to get list of MOBILE services that have been removed
            MessengerInstance.Register<Service>(this, Constants.MessageToken.MobileServiceRemoved, OnServiceRemoved);

            //Register to receive message to get list of MOBILE services that have been refreshed
            MessengerInstance.Register<Service>(this, Constants.MessageToken.MobileServiceRefreshed, OnServiceRefreshed);

            //Register to receive message to get list of MOBILE services that have been added
            MessengerInstance.Register<List<Service>>(this, Constants.MessageToken.MobileServicesAdded, OnServicesAdded);

            //Register to receive message to get list of MOBILE servers that have been removed
            MessengerInstance.Register<Server>(this, Constants.MessageToken.MobileServerRemoved, OnServerRemoved);

            //Register to just refresh service licenses
            MessengerInstance.Register<List<Server>>(this, Constants.MessageToken.ServicesLicenseUpdated, RefreshAllocatedServiceLicenses);

            //Register to update allocated users license allocations
            MessengerInstance.Register<List<LicensePoolLicense>>(this, Constants.MessageToken.OnLicensePoolChange, RefreshAllocatedUsersLicenses);

            // The message's user list is ignored; the pool is re-read and all user rows rebuilt,
            // because group membership feeds each row's UserGroups text.
            MessengerInstance.Register<NameValuePair<IList<UserViewModel>>>(this, Constants.MessageToken.UserGroupUserListUpdated,
                nvp => RefreshAllocatedUsersLicenses(Proxy.GetLicenseKeysFromPool()));

            // The parameter must be a ServerLicenseAllocationViewModel row; its ServiceId is sent
            // as a string under NavigateToService.
            NavigateToServiceCommand = new RelayCommand<object>(
                obj => MessengerInstance.Send(((ServerLicenseAllocationViewModel)obj).ServiceId.ToString(), Constants.MessageToken.NavigateToService));
            }

        // Private Fields

        readonly ObservableCollection<ServerLicenseAllocationViewModel> _serviceLicenseAllocationList;
        readonly ObservableCollection<UserLicenseAllocationViewModel> _concurrentLicenseAllocationList;
        readonly ObservableCollection<UserLicenseAllocationViewModel> _namedLicenseAllocationList;

        /// <summary>
        /// Reloads the license pool on the proxy before rebuilding both the service and user lists.
        /// </summary>
        public override void RefreshPage() { RefreshPage(true); }

        private void RefreshPage(bool refreshLicensePool)
        {
            if (refreshLicensePool)
                Proxy.RefreshLicensePool();
            RefreshAllocatedServiceLicenses(Proxy.GetServices());
            RefreshAllocatedUsersLicenses(Proxy.GetLicenseKeysFromPool());
        }

        //Remove all services of the server from the list
        private void OnServerRemoved(Server server)
        {
            // Rows are collected first and removed after the loop, because removing from an
            // ObservableCollection while enumerating it throws; a row goes when its ServiceId
            // matches any service on the removed server.
            lock (_serviceLicenseAllocationList)
            {
                var toBeRemoved = new List<ServerLicenseAllocationViewModel>(server.Services.Count);
                foreach (var serviceVm in _serviceLicenseAllocationList)
                {
                    if (server.Services.Any(s => s.Id == serviceVm.ServiceId))
                        toBeRemoved.Add(serviceVm);
                }

                foreach (var service in toBeRemoved)
                    _serviceLicenseAllocationList.Remove(service);
            }
        }

        private void OnServiceRemoved(Service service)
        {
            RemoveAllocatedServiceLicenses(new List<Service> {service});
        }

        private void OnServiceRefreshed(Service service)
        {
            RefreshAllocatedServiceLicenses(new List<Service> { service });
        }

        /// <summary>
        /// The incoming list is not used: every service row is dropped and the list rebuilt from
        /// Proxy.GetServices(), all through the application dispatcher so the bound collection
        /// changes on the UI thread.
        /// </summary>
        private void OnServicesAdded(IList<Service> newList)
        {
            // Clear the existing service license list
            MainViewModel.ApplicationDispatcher.Invoke(new Action(() =>
            { 
                lock (_serviceLicenseAllocationList)
                {
                    if (_serviceLicenseAllocationList.Count > 0)
                    {
                        _serviceLicenseAllocationList.Clear();
                    }
                }


                RefreshAllocatedServiceLicenses(Proxy.GetServices());
            }));
        }

        /// <summary>
        /// This function is to be called when services in the list are refreshed.
        /// We lock the thread in case there's synchronization issue when removing items from ObservableCollection.
        /// Add services to the list if it's not already in the list based on the service id.
        /// Otherwise, update the data attributes of the keyed item
        /// </summary>
        /// <param name="serverList"></param>
        public void RefreshAllocatedServiceLicenses(IList<Server> serverList)
        {
            // Flattens every server's services and sorts by server name plus service name, so
            // "SRV1 Web" precedes "SRV2 Api"; the order only decides where new rows are appended,
            // as existing rows keep their place.
            var services = serverList.SelectMany(server => server.Services).OrderBy(s => s.Server.ServerName + " " + s.Name).ToList();
            RefreshAllocatedServiceLicenses(services);
        }

        private void RemoveAllocatedServiceLicenses(IEnumerable<Service> services)
        { 
            lock (_serviceLicenseAllocationList)
            {
                if (_serviceLicenseAllocationList.Count > 0)
                {
                    // Reached with a one-item list from OnServiceRemoved, so this picks the rows
                    // whose ServiceId equals that service's Id, materialised before removing.
                    var toBeRemoved = _serviceLicenseAllocationList.Where(vm => services.All(s => s.Id == vm.ServiceId)).ToList();
                    foreach (var service in toBeRemoved)
                        _serviceLicenseAllocationList.Remove(service);
                }
            }
        }

        /// <summary>
        /// Merges by service id: a known id has its row's fields overwritten, an unknown id gets a
        /// new row at the end, and rows for services not in the input are left alone. Nothing
        /// happens while Proxy is null.
        /// </summary>
        private void RefreshAllocatedServiceLicenses(IEnumerable<Service> services)
        {
            lock (_serviceLicenseAllocationList)
            {
                if (Proxy == null)
                    return;

                try
                {
                    var users = Proxy.GetAllUsers();
                    // Only allocated server licenses count; the filter is lazy and runs again for
                    // each service's lookup.
                    var serverLicenses = Proxy.GetLicenseKeysFromPool().Where(l => l.Server && l.Allocated);
                    foreach (var service in services)
                    {
                        var item = _serviceLicenseAllocationList.FirstOrDefault(s => s.ServiceId == service.Id);
                        var allocatedTo = users.FirstOrDefault(l => l.LicenseKey == service.LicenseKey);
                        var matchingLicense = serverLicenses.FirstOrDefault(l => l.License.LicenseKey == service.LicenseKey);

                        // True only when the service reports Activated and some user holds the
                        // same license key, otherwise null, never false: an activated service
                        // whose key no user holds shows null.
                        bool? isActivated = service.Activated && allocatedTo != null ? true : (bool?)null;
                        // Without a matching allocated server license, both license type and
                        // capability text are null.
                        var licenseType = matchingLicense?.License.LicenseType.ToString();
                        var serviceTypeDescription = matchingLicense == null
                            ? null
                            : Utils.Helpers.GetLicenseCapabilitiesString(matchingLicense.License.LicenseCapabilities);

                        if (item != null)
                        {
                            item.DataPlatform = service.DataPlatform;
                            item.ServiceName = service.Name;
                            item.LicenseKey = service.LicenseKey;
                            item.ServiceTypeDescription = serviceTypeDescription;
                            item.LicenseType = licenseType;
                            item.IsActivated = isActivated;
                        }
                        else
                        {
                            _serviceLicenseAllocationList.Add(new ServerLicenseAllocationViewModel
                            {
                                ServiceId = service.Id,
                                DataPlatform = service.DataPlatform,
                                ServiceName = service.Name,
                                LicenseKey = service.LicenseKey,
                                ServiceTypeDescription = serviceTypeDescription,
                                LicenseType = licenseType,
                                IsActivated = isActivated
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and raised as an Error notification; rows updated before
                    // the failure keep their new values.
                    AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ManagementStudio);
                    MessengerInstance.Send(new NotificationMessage<Exception>(ex, "Unexpected exception"), Constants.MessageToken.Error);
                }
            }
        }

        /// <summary>
        /// allocationList maps a user name (key) to its allocated license key (value); users and
        /// groups are fetched fresh from the proxy on each call.
        /// </summary>
        private void RefreshAllocatedUsersLicenses(IList<LicensePoolLicense> licensePool)
        {
            var allocationList = Proxy.GetAllocatedLicenseKeys();
            var allUsers = Proxy.GetAllUsers();
            var userGroups = Proxy.GetUserGroups();

            _concurrentLicenseAllocationList.Clear();
            _namedLicenseAllocationList.Clear();

            var concurrentLicenses = GetLicensedUsers(true, licensePool, allUsers, allocationList, userGroups);
            foreach (var cp in concurrentLicenses)
                _concurrentLicenseAllocationList.Add(cp);

            var namedLicenses = GetLicensedUsers(false, licensePool, allUsers, allocationList, userGroups);
            foreach (var np in namedLicenses)
                _namedLicenseAllocationList.Add(np);
        }

        /// <summary>
        /// Builds one row per allocation entry whose key matches a non-server pool license with the
        /// requested Concurrent flag, skipping the rest; called with true and then false to fill
        /// the two lists.
        /// </summary>
        private IList<UserLicenseAllocationViewModel> GetLicensedUsers(bool concurrent, IList<LicensePoolLicense> licensePool, IList<User> allUsers, IDictionary<string, string> allocationList, IList<UserGroup> userGroups)
        {
            var licenseList = new List<UserLicenseAllocationViewModel>();

            var sb = new StringBuilder();
            var usersLicenses = licensePool.Where(license => license.Concurrent == concurrent && !license.Server);
            foreach (var licAlloc in allocationList)
            {
                var lic = usersLicenses.FirstOrDefault(l => l.License.LicenseKey == licAlloc.Value);
                if (lic != null)
                {
                    var licenseVm = new UserLicenseAllocationViewModel
                    {
                        AllocatedTo = licAlloc.Key,
                        LicenseKey = lic.License.LicenseKey,
                        IsConcurrent = lic.Concurrent,
                        LicenseCapabilities = lic.Designer ? "Designer" : "Standard",
                        LicenseType = lic.License.LicenseType.ToString(),
                    };

                    if (concurrent)
                    {
                        // Concurrent rows find the user by the allocation's name, ignoring case,
                        // and are activated when that user's current key equals the allocated key.
                        var user = allUsers.FirstOrDefault(u => string.Compare(u.UserNameWithDomain, licAlloc.Key, true) == 0);
                        if (user != null && licAlloc.Value == user.LicenseKey)
                        {
                            licenseVm.IsActivated = true;
                        }
                    }
                    else
                    {
                        // Named rows look the user up by the pool license's own AllocatedTo name
                        // rather than the allocation key; IsActivated is set only on a match.
                        var user = allUsers.FirstOrDefault(u => string.Compare(u.UserNameWithDomain, lic.AllocatedTo, StringComparison.OrdinalIgnoreCase) == 0);
                        if (user != null && user.LicenseKey == lic.License.LicenseKey)
                        {
                            licenseVm.IsActivated = true;
                        }
                    }

                    // The builder is reused per row, so it is emptied first; groups containing the
                    // user are joined as "Admins; Sales", and a user in no group gets an empty
                    // string.
                    sb.Length = 0;
                    foreach (var ug in userGroups.Where(g => g.Users.Any(u => string.Compare(u.UserNameWithDomain, licenseVm.AllocatedTo, StringComparison.OrdinalIgnoreCase) == 0)))
                    {
                        if (sb.Length > 0)
                            sb.Append("; ");
                        sb.Append(ug.Name);
                    }
                    licenseVm.UserGroups = sb.ToString();
                    licenseList.Add(licenseVm);
                }
            }

            return licenseList;
        }

        /// <summary>
        /// Read through ViewModelLocator.MainStatic on every access rather than cached.
        /// </summary>
        IManagementService Proxy { get { return ViewModelLocator.MainStatic.Proxy; } }

        public ObservableCollection<ServerLicenseAllocationViewModel> ServiceLicenseAllocationList
        {
            get { return _serviceLicenseAllocationList; }
        }

        public ObservableCollection<UserLicenseAllocationViewModel> ConcurrentLicenseAllocationList
        {
            get { return _concurrentLicenseAllocationList; }
        }

        public ObservableCollection<UserLicenseAllocationViewModel> NamedLicenseAllocationList
        {
            get { return this._namedLicenseAllocationList; }
        }

        public RelayCommand RefreshPageCommand { get; set; }

        private RelayCommand<string> _copyKeyToClipboardCmd;
        public RelayCommand<string> CopyKeyToClipboardCommand
        {
            // Created on first use; it copies the string parameter, such as a license key, to the
            // clipboard.
            get { return _copyKeyToClipboardCmd ?? (_copyKeyToClipboardCmd = new RelayCommand<string>(Clipboard.SetText)); }
        }

        public RelayCommand<object> NavigateToServiceCommand { get; private set; }
    }
}
