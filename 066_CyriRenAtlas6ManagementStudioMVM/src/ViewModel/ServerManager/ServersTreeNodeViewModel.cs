/*
 * Builds the root "Atlas Services" node of the server tree, which holds one child node per server
 * and answers messenger messages to add services, update license state and report the server list.
 * Server nodes from the add-services window reach OnAddServices. It merges them into the existing
 * nodes or adds them as new ones, sends the changed servers to the proxy, broadcasts the added
 * services and refreshes each added service node. LoadServices rebuilds the list from server data
 * and Cleanup empties it. Selecting the node shows the all-services view in the additional
 * properties area.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementStudio.MVM.Comparer;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using DataPlatform = CyriRen.Atlas6.Common.PCL.DataPlatform;
using Server = CyriRen.Atlas6.Common.PCL.Server;
using Service = CyriRen.Atlas6.Common.PCL.ServiceType.Service;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager
{
    public class ServersTreeNodeViewModel : BaseTreeNodeViewModel
    {
        public ServersTreeNodeViewModel()
        {
            _allServicesVm = new AllServicesViewModel(this);

            Name = "Atlas Services";

            AddServicesCommand = new RelayCommand(() => MessengerInstance.Send(string.Empty, Constants.MessageToken.ShowAddServicesWindow));
            MessengerInstance.Register<List<ServerTreeNodeViewModel>>(this, Constants.MessageToken.AddServices, OnAddServices);
            // Servers are matched by exact, case-sensitive name and services by Id. Entries
            // without a matching node are skipped, and only Activated and LicenseError are copied
            // onto the node.
            MessengerInstance.Register<List<Server>>(this, Constants.MessageToken.ServicesLicenseUpdated, serverList =>
            {
                foreach (var server in serverList)
                {
                    var sv = _serverViewModelList.FirstOrDefault(s => s.ServerName == server.ServerName);
                    if (sv == null)
                        continue;

                    foreach (var service in server.Services)
                    {
                        var svm = sv.ServiceViewModelList.FirstOrDefault(s => s.Service.Id == service.Id);
                        if (svm == null)
                            continue;

                        svm.Activated = service.Activated;
                        svm.Service.LicenseError = service.LicenseError;
                    }
                }
            });
            // The callback receives a ToList snapshot, so changes made to that list do not touch
            // the tree's collection.
            MessengerInstance.Register<NotificationMessageAction<List<ServerTreeNodeViewModel>>>(this, Constants.MessageToken.GetAllServers, callback => callback.Execute(ServerViewModelList.ToList()));

            // GetServerViewModel runs each time the command executes, so the target server
            // reflects the list at that moment.
            InstallServiceCommand = new RelayCommand(() => MessengerInstance.Send(GetServerViewModel(), Constants.MessageToken.ShowInstallServiceWizard));
        }

        private void OnAddServices(List<ServerTreeNodeViewModel> list)
        {
            var changedServers = new List<Server>();
            var addedServices = new List<Service>();
            var addedServicesViewModel = new List<ServiceTreeNodeViewModel>();

            foreach (var vm in list)
            {
                var serverName = vm.ServerName;
                var added = false;

                // Unlike the license handler, this lookup ignores case, so "HOST1" and "host1"
                // merge into one node.
                var existingServerVm = ServerViewModelList.FirstOrDefault(viewModel => viewModel.ServerName.Equals(serverName, StringComparison.OrdinalIgnoreCase));

                if (existingServerVm == null)
                {
                    vm.ServerContainerViewModel = this;
                    ServerViewModelList.Add(vm);

                    var svcs = vm.ServiceViewModelList.Select(s => s.Service);
                    addedServices.AddRange(svcs);

                    addedServicesViewModel.AddRange(vm.ServiceViewModelList);

                    added = true;
                }
                else
                {
                    List<ServiceTreeNodeViewModel> addedSvcList;

                    // A different incoming object is diffed against the existing node with
                    // ServiceViewModelComparer. When the incoming node is the one already in the
                    // tree, the proxy's current services for that server are fetched instead, and
                    // any service whose name (ignoring case) is not there counts as new.
                    if (existingServerVm != vm)
                    {
                        addedSvcList = vm.ServiceViewModelList.Except(existingServerVm.ServiceViewModelList, new ServiceViewModelComparer()).ToList();
                    }
                    else
                    {
                        var services = ViewModelLocator.MainStatic.Proxy.GetServices().Where(s => s.ServerName == serverName).SelectMany(server => server.Services).ToList();
                        addedSvcList = vm.ServiceViewModelList.Where(svcVm => !services.Any(s => s.Name.Equals(svcVm.Name, StringComparison.InvariantCultureIgnoreCase))).ToList();
                    }

                    addedServicesViewModel.AddRange(addedSvcList);

                    foreach (var svcVm in addedSvcList)
                    {
                        // When the incoming node is the existing one, its new services are already
                        // in the list, so this check prevents adding them twice.
                        if (!existingServerVm.ServiceViewModelList.Contains(svcVm))
                            existingServerVm.ServiceViewModelList.Add(svcVm);

                        addedServices.Add(svcVm.Service);

                        added = true;
                    }
                }

                if (added)
                {
                    // The incoming node's Server is reported, even when its services were merged
                    // into an existing node.
                    changedServers.Add(vm.Server);
                }
            }

            // If nothing was added, the proxy is not called and EventCompleted is not set.
            if (changedServers.Count > 0)
            {
                var waitCursor = new OverrideWaitCursor();

                try
                {
                    ViewModelLocator.MainStatic.Proxy.AddServices(changedServers);

                    MessengerInstance.Send(addedServices, Constants.MessageToken.ServicesAdded);

                    // Refreshing each service is skipped under unit tests.
                    if (!MainViewModel.IsRunningUnitTest)
                    {
                        foreach (var serviceTreeNodeViewModel in addedServicesViewModel)
                        {
                            serviceTreeNodeViewModel.RefreshServiceCommand.Execute(null);
                        }
                    }
                }
                finally
                {
                    // Because this runs in finally, the wait cursor is restored and EventCompleted
                    // is signalled even when AddServices throws.
                    waitCursor.Dispose();
                    EventCompleted.Set();
                }
            }
        }

        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The early return stops repeated notifications and keeps the view-change message
                // from being sent again for an unchanged value.
                if (value == _isSelected)
                    return;

                _isSelected = value;
                RaisePropertyChanged(IsSelectedPropertyName);

                if (_isSelected)
                {
                    MessengerInstance.Send(new NotificationMessage<ViewModelBase>(this, _allServicesVm, null), Constants.MessageToken.ChangeAdditionalPropertiesView);
                }
            }
        }

        public ObservableCollection<ServerTreeNodeViewModel> ServerViewModelList { get { return _serverViewModelList; } }

        public RelayCommand AddServicesCommand { get; private set; }

        public RelayCommand InstallServiceCommand { get; private set; }

        private readonly AllServicesViewModel _allServicesVm;

        private readonly ObservableCollection<ServerTreeNodeViewModel> _serverViewModelList = new ObservableCollection<ServerTreeNodeViewModel>();

        public void LoadServices(IList<Server> servers)
        {
            ServerViewModelList.Clear();

            // A server is kept only if at least one of its services has a data platform other than
            // AgileDataProvider. A server with no services fails Any and is left out.
            foreach (var s in servers.Where(s => s.Services.Any(svc => svc.DataPlatform != DataPlatform.AgileDataProvider)))
            {
                ServerViewModelList.Add(new ServerTreeNodeViewModel(s, this));
            }
        }

        private ServerTreeNodeViewModel GetServerViewModel()
        {
            // Returns the node whose name matches the local machine name, ignoring case. If the
            // list is empty or nothing matches, it returns a fresh node over an empty Server with
            // a null container, and that node is not added to the list.
            var serverVm = ServerViewModelList.Any() 
                ? (ServerViewModelList.Any(serv => string.Equals(serv.ServerName, System.Environment.MachineName, StringComparison.CurrentCultureIgnoreCase)) 
                    ? ServerViewModelList.FirstOrDefault(serv => string.Equals(serv.ServerName, System.Environment.MachineName, StringComparison.CurrentCultureIgnoreCase)) 
                    : new ServerTreeNodeViewModel(new Server(), null)) 
                : new ServerTreeNodeViewModel(new Server(), null);
            
            return serverVm;
        }

        public override void Cleanup()
        {
            // The child nodes are released here, before the base cleanup runs.
            ServerViewModelList.Clear();
            base.Cleanup();
        }
    }
}
