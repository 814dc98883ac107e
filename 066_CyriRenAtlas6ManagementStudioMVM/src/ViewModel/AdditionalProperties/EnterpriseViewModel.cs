/*
 * Lists the services reported by the management service proxy on a properties page, grouped by
 * data platform display group, by server or by user group. Messenger handlers registered in the
 * constructor refresh the page when connections, services or user groups change. RefreshPage may
 * drop the cached grouping, then assigns AtlasServiceGroups, whose private setter rebuilds the
 * cache only when a proxy exists and the cache is empty or was built for another grouping type.
 * GroupingType and the three IsGroupedBy flags are one selection: setting a flag to true changes
 * GroupingType, which refreshes while keeping the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ioc = CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ViewModelLocator;

using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;

using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class EnterpriseViewModel : PropertiesPageViewModelBase
    {
        #region Fields
        private EnterpriseTreeNodeViewModel _treeNodeVm;
        /// <summary>
        /// Checked before the lock, so a call that finds a refresh already under way returns
        /// instead of waiting for it.
        /// </summary>
        private bool _isRefreshingPage = false;
        private readonly object _refreshingPageLockObj = new object();
        private AtlasServiceGroupingEnum _groupingType = AtlasServiceGroupingEnum.ByService;
        /// <summary>
        /// Records which grouping the cache was built for; a mismatch with _groupingType forces a
        /// rebuild even when the cache is kept.
        /// </summary>
        private AtlasServiceGroupingEnum _svcGroupsCacheGroupingType = AtlasServiceGroupingEnum.ByService;
        // Cache services before page refresh
        private IList<ServiceGroupingViewModel> _svcGroupsCache = null;
        #endregion

        #region Constructors
        public EnterpriseViewModel(EnterpriseTreeNodeViewModel treeNodeVm)
        {
            _treeNodeVm = treeNodeVm;
            // Connection, disconnection and service or server change messages all refresh with
            // deleteCache true, so the groups are rebuilt from the proxy.
            MessengerInstance.Register<IManagementService>(this, Constants.MessageToken.ConnectedToManagementService, (proxy) => 
            {
                RefreshPage(true);
            });
            MessengerInstance.Register<ConnectionDetailsViewModel>(this, Constants.MessageToken.DisconnectedFromManagementService, (msg) => 
            {
                RefreshPage(true);
            });
            MessengerInstance.Register<CyriRen.Atlas6.Common.PCL.ServiceType.Service>(this, Constants.MessageToken.ServiceRemoved, (svc) =>
            {
                RefreshPage(true);
            });
            MessengerInstance.Register<CyriRen.Atlas6.Common.PCL.ServiceType.Service>(this, Constants.MessageToken.ServicesAdded, (svc) =>
            {
                RefreshPage(true);
            });
            MessengerInstance.Register<CyriRen.Atlas6.Common.PCL.ServiceType.Service>(this, Constants.MessageToken.ServiceRefreshed, (svc) =>
            {
                RefreshPage(true);
            });
            MessengerInstance.Register<CyriRen.Atlas6.Common.PCL.ServiceType.Service>(this, Constants.MessageToken.ServerRemoved, (svc) =>
            {
                RefreshPage(true);
            });
            MessengerInstance.Register<CyriRen.Atlas6.Common.PCL.ServiceType.Service>(this, Constants.MessageToken.ServiceUserGroupListChanged, OnServiceUserGroupListChanged);
            MessengerInstance.Register<EditUserGroupSettingsViewModel>(this, Constants.MessageToken.UserGroupSettingsChanged, OnUserGroupSettingsChanged);
        }

        private void OnServiceUserGroupListChanged(CyriRen.Atlas6.Common.PCL.ServiceType.Service svc)
        {
            // Only the user group grouping depends on group membership, so other groupings skip
            // the refresh; the parameterless overload deletes the cache.
            if (GroupingType == AtlasServiceGroupingEnum.ByUserGroup) { RefreshPage(); }
        }

        private void OnUserGroupSettingsChanged(EditUserGroupSettingsViewModel obj)
        {
            if (GroupingType == AtlasServiceGroupingEnum.ByUserGroup) { RefreshPage(); }
        }
        #endregion

        #region Methods
        public override void PageActivated()
        {
            // Keeps the cache, so reactivating the page queries the proxy only if the cache is
            // empty or built for another grouping type.
            RefreshPage(false);
        }

        public override void RefreshPage()
        {
            RefreshPage(true);
        }

        public void RefreshPage(bool deleteCache)
        {
            if (_isRefreshingPage) { return; }

            lock (_refreshingPageLockObj)
            {
                _isRefreshingPage = true;
                try
                {
                    // The assigned value is ignored; the assignment only runs the setter, which
                    // rebuilds or clears the cache and raises the change notification.
                    if (deleteCache) { _svcGroupsCache = null; }
                    AtlasServiceGroups = null;
                }
                finally
                {
                    _isRefreshingPage = false;
                }
            }
        }

        private IList<ServiceGroupingViewModel> CreateServiceGroupsByType()
        {
            // One group is created for every DataPlatformDisplayGroup value up front, so empty
            // platform groups are still listed.
            Dictionary<DataPlatformDisplayGroup, ServiceGroupingViewModel> serviceGroups = new Dictionary<DataPlatformDisplayGroup, ServiceGroupingViewModel>();

            foreach (var g in Enum.GetValues(typeof(DataPlatformDisplayGroup)).Cast<DataPlatformDisplayGroup>())
            {
                serviceGroups[g] = new ServiceGroupingViewModel { GroupName = DataPlatforms.DataPlatformDisplayGroupTitle[g] };
            }
            // Create grouping for every service
            if (Ioc.MainStatic.Proxy != null)
            {
                // Keeps only services whose mapped display group has an entry, so the dictionary
                // indexer below cannot throw KeyNotFoundException.
                var services = Ioc.MainStatic.Proxy.GetServices().SelectMany(s => s.Services).Where(s => serviceGroups.ContainsKey(DataPlatforms.DataPlatformDisplayGroup(s.DataPlatform)));
                {
                    foreach (var svc in services)
                    {
                        var avm = new AtlasServiceViewModel(svc, null);
                        // A platform group mixes servers, so the column shows server and port
                        // together, e.g. server "host1" with port 8080 gives "host1:8080".
                        avm.ServerPort = string.Format("{0}:{1}", avm.ServerName, avm.Port);
                        serviceGroups[DataPlatforms.DataPlatformDisplayGroup(svc.DataPlatform)].Services.Add(avm);
                    }
                }
            }
            // Groups holding the most services come first and empty groups sink to the end.
            return serviceGroups.Values.OrderByDescending(g => g.Services.Count).ToList<ServiceGroupingViewModel>();
        }

        private IList<ServiceGroupingViewModel> CreateServiceGroupsByServer()
        {
            List<ServiceGroupingViewModel> serviceGroups = new List<ServiceGroupingViewModel>(12);

            // Create grouping for every server
            if (Ioc.MainStatic.Proxy != null)
            {
                var servers = Ioc.MainStatic.Proxy.GetServices();
                foreach (var s in servers)
                {
                    ServiceGroupingViewModel viewModel = new ServiceGroupingViewModel { GroupName = s.ServerName };
                    foreach (var svc in s.Services)
                    {
                        var avm = new AtlasServiceViewModel(svc, null);
                        // The group name already is the server, so only the port is shown.
                        avm.ServerPort = avm.Port.ToString();
                        // AuthenticationRequired is copied onto the view model only in this
                        // grouping.
                        avm.AuthenticationRequired = svc.AuthenticationRequired;
                        viewModel.Services.Add(avm);
                    }
                    serviceGroups.Add(viewModel);
                }
            }
            return serviceGroups;
        }

        private IList<ServiceGroupingViewModel> CreateServiceGroupsByUserGroup()
        {
            List<ServiceGroupingViewModel> serviceGroups = new List<ServiceGroupingViewModel>(12);

            // Create grouping for every user group
            if (Ioc.MainStatic.Proxy != null)
            {
                // User groups are listed alphabetically by name; GetServices is called once and
                // its flattened services are reused for every user group.
                var userGroups = Ioc.MainStatic.Proxy.GetUserGroups().OrderBy(ug => ug.Name);
                var servers = Ioc.MainStatic.Proxy.GetServices().SelectMany(s => s.Services);
                foreach (var userGroup in userGroups)
                {
                    ServiceGroupingViewModel viewModel = new ServiceGroupingViewModel { GroupName = userGroup.Name };
                    // Pairs each service with each user group id it lists and keeps matching
                    // pairs; a service with UserGroups {1, 3} appears under both groups 1 and 3,
                    // and a group with no services is still added, empty.
                    var services = servers.SelectMany(s => s.UserGroups, (s, ug) => new { s, ug }).
                                    Where(a => a.ug == userGroup.Id).Select(a => a.s).ToList();
                    foreach (var svc in services)
                    {
                        var avm = new AtlasServiceViewModel(svc, null);
                        avm.ServerPort = avm.Port.ToString();
                        viewModel.Services.Add(avm);
                    }
                    serviceGroups.Add(viewModel);
                }
            }
            return serviceGroups;
        }
        #endregion

        #region Properties
        public string PageTitle
        {
            get
            {
                string svcType = null;
                // Any grouping other than by service or by server gets the user group title.
                if (GroupingType == AtlasServiceGroupingEnum.ByService) { svcType = "SERVICES BY SERVICE TYPE"; }
                else if (GroupingType == AtlasServiceGroupingEnum.ByServer) { svcType = "SERVICES BY MACHINE"; }
                else { svcType = "SERVICES BY USERGROUP"; }
                return svcType;
            }
        }

        public IList<ServiceGroupingViewModel> AtlasServiceGroups
        {
            // Returns the cache itself, which is null before the first refresh and while no proxy
            // is connected.
            get { return _svcGroupsCache; }
            private set
            {
                if (Ioc.MainStatic.Proxy != null)
                {
                    // Rebuilds only when the cache was deleted or the grouping changed; otherwise
                    // the existing list is kept and just notified again.
                    if (_svcGroupsCache == null || _groupingType != _svcGroupsCacheGroupingType)
                    {
                        if (GroupingType == AtlasServiceGroupingEnum.ByService) { _svcGroupsCache = CreateServiceGroupsByType(); }
                        else if (GroupingType == AtlasServiceGroupingEnum.ByServer) { _svcGroupsCache = CreateServiceGroupsByServer(); }
                        else { _svcGroupsCache = CreateServiceGroupsByUserGroup(); }
                        _svcGroupsCacheGroupingType = _groupingType;
                    }
                }
                else
                {
                    // With no proxy the cache is cleared and the type recorded, so the next
                    // refresh after reconnecting rebuilds because the cache is null.
                    if (_svcGroupsCache != null) { _svcGroupsCache = null; }
                    _svcGroupsCacheGroupingType = _groupingType;
                }
                // Raised on every assignment, even when the cache was left unchanged.
                RaisePropertyChanged(() => this.AtlasServiceGroups);
            }
        }

        public AtlasServiceGroupingEnum GroupingType
        {
            get { return _groupingType; }
            set
            {
                // PageTitle and the three flags derive from the grouping type, so all are
                // notified; RefreshPage(false) keeps the cache, but the type mismatch makes the
                // setter rebuild, e.g. switching from ByService to ByServer leaves the cache typed
                // ByService and triggers CreateServiceGroupsByServer.
                if (_groupingType != value)
                {
                    _groupingType = value;
                    RaisePropertyChanged(() => this.GroupingType);
                    RaisePropertyChanged(() => this.PageTitle);
                    RaisePropertyChanged(() => this.IsGroupedByServer);
                    RaisePropertyChanged(() => this.IsGroupedByService);
                    RaisePropertyChanged(() => this.IsGroupedByUserGroup);
                    RefreshPage(false);
                }
            }
        }

        public bool IsGroupedByServer
        {
            get { return _groupingType == AtlasServiceGroupingEnum.ByServer; }
            set
            {
                // Setting false never changes GroupingType; the notification makes a binding
                // reread the getter, which still reports true, so a control that tried to clear
                // itself goes back to checked.
                if (value != IsGroupedByServer)
                {
                    if (value) { GroupingType = AtlasServiceGroupingEnum.ByServer; }
                    RaisePropertyChanged(() => this.IsGroupedByServer);
                }
            }
        }

        public bool IsGroupedByService
        {
            get { return _groupingType == AtlasServiceGroupingEnum.ByService; }
            set
            {
                // Same rule as IsGroupedByServer: only true selects this grouping, and false is
                // answered by renotifying the unchanged value.
                if (value != IsGroupedByService)
                {
                    if (value) { GroupingType = AtlasServiceGroupingEnum.ByService; }
                    RaisePropertyChanged(() => this.IsGroupedByService);
                }
            }
        }

        public bool IsGroupedByUserGroup
        {
            get { return _groupingType == AtlasServiceGroupingEnum.ByUserGroup; }
            set
            {
                // Same rule as the other flags; selecting this grouping also enables the user
                // group message handlers to refresh.
                if (value != IsGroupedByUserGroup)
                {
                    if (value) { GroupingType = AtlasServiceGroupingEnum.ByUserGroup; }
                    RaisePropertyChanged(() => this.IsGroupedByUserGroup);
                }
            }
        }
        #endregion
    }
}
