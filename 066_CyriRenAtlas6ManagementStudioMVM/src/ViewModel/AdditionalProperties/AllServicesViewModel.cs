/*
 * Keeps a flat, sorted list of service view models in step with messenger notifications about the
 * management service connection, its services and its servers. Connecting loads every service from
 * the proxy, disconnecting clears the list, and the added, refreshed, license-updated and removed
 * notifications patch it. Services whose DataPlatform is VirtualDataPortAdmin are filtered out on
 * load, add and refresh. Rebuilds and refreshes run on the application dispatcher, removals run on
 * the calling thread, and every update locks the collection itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class AllServicesViewModel : PropertiesPageViewModelBase
    {
        /// <summary>
        /// Tree node whose add and install commands the two commands of this page forward to.
        /// </summary>
        private readonly ServersTreeNodeViewModel _treeNodeVm;
        /// <summary>
        /// Starts as an empty collection and is also the lock object for every update to the list.
        /// </summary>
        private ObservableCollection<AtlasServiceViewModel> _atlasServices = new ObservableCollection<AtlasServiceViewModel>();

        public AllServicesViewModel(ServersTreeNodeViewModel treeNodeVm)
        {
            _treeNodeVm = treeNodeVm;
            MessengerInstance.Register<IManagementService>(this, Constants.MessageToken.ConnectedToManagementService, LoadServices);
            MessengerInstance.Register<ConnectionDetailsViewModel>(this, Constants.MessageToken.DisconnectedFromManagementService, (ConnectionDetailsViewModel msg) =>
            {
                // The public setter can replace the collection, so it is checked before clearing.
                if (AtlasServices != null)
                {
                    AtlasServices.Clear();
                }
            });
            
            MessengerInstance.Register<Service>(this, Constants.MessageToken.ServiceRemoved, OnServiceRemoved);
            MessengerInstance.Register<Service>( this, Constants.MessageToken.ServiceRefreshed, OnServiceRefreshed);
            MessengerInstance.Register<List<Service>>(this, Constants.MessageToken.ServicesAdded, OnServicesAdded);
            MessengerInstance.Register<List<Server>>(this, Constants.MessageToken.ServicesLicenseUpdated, OnServicesLicenseUpdated);
            MessengerInstance.Register<Server>(this, Constants.MessageToken.ServerRemoved, OnServerRemoved);
            AddExistingServiceCommand = new RelayCommand(OnAddExistingService);
            InstallNewServiceCommand = new RelayCommand(OnInstallNewService);
        }

        void OnServicesLicenseUpdated(IList<Server> servers)
        {
            // Flattens the services of every updated server and treats them as a refresh, so
            // existing entries are updated in place rather than the whole list being rebuilt.
            var services = servers.SelectMany(s => s.Services);
            OnServicesRefreshed(services);
        }

        void OnServiceRefreshed(Service service)
        {
            OnServicesRefreshed(new List<Service> { service });
        }


        void OnServicesRefreshed(IEnumerable<Service> services)
        {
            MainViewModel.ApplicationDispatcher.Invoke(() =>
            {
                lock (_atlasServices)
                {
                    foreach (Service service in services.Where(s=>s.DataPlatform!=DataPlatform.VirtualDataPortAdmin))
                    {
                        // A fresh view model is built even when an entry exists, because it serves
                        // as the source for AssignFrom and keeps the existing instance in the
                        // collection.
                        AtlasServiceViewModel newServiceVm = new AtlasServiceViewModel(service, null);
                        AtlasServiceViewModel existingServiceVm = _atlasServices.FirstOrDefault(s => s.Id == service.Id);
                        if (existingServiceVm != null)
                        {
                            existingServiceVm.AssignFrom(newServiceVm);
                        }
                        else
                        {
                            // Unknown services are appended at the end, not at their sorted
                            // position.
                            _atlasServices.Add(newServiceVm);
                        }
                    }
                }
            });
        }

        void OnServerRemoved(Server server)
        {
            lock (_atlasServices)
            {
                // Matches are gathered first and removed afterwards, because removing from an
                // ObservableCollection while enumerating it throws.
                List<AtlasServiceViewModel> servicesVmToRemove = new List<AtlasServiceViewModel>(server.Services.Count);
                foreach (AtlasServiceViewModel atlasService in _atlasServices)
                {
                    if (server.Services.Any(s => s.Id == atlasService.Id))
                    {
                        servicesVmToRemove.Add(atlasService);
                    }
                }
                foreach (AtlasServiceViewModel serviceVmToRemove in servicesVmToRemove)
                {
                    _atlasServices.Remove(serviceVmToRemove);
                }
            }
        }

        void OnServiceRemoved(Service service)
        {
            lock (_atlasServices)
            {
                // An id that is not in the list is ignored.
                AtlasServiceViewModel serviceVm = _atlasServices.FirstOrDefault(s => s.Id == service.Id);
                if (serviceVm != null)
                {
                    _atlasServices.Remove(serviceVm);
                }
            }
        }

        void OnServicesAdded(IList<Service> newServicesList)
        {
            // Starts from the newly added services (filtered), then appends the Service of every
            // entry already listed, so the list is rebuilt from the union.
            var oldServices = new List<Service>(newServicesList.Where(s=>s.DataPlatform!=DataPlatform.VirtualDataPortAdmin));
            lock (_atlasServices)
            {
                if (_atlasServices.Count > 0)
                {
                    oldServices.AddRange(_atlasServices.Select(service => service.Service));
                }
            }
            // Sort key is server name, a space, then service name, so "SRV1 Sales" comes before
            // "SRV2 Archive".
            var result = oldServices.OrderBy(s => s.Server.ServerName + " " + s.Name);
            LoadAtlasServices(result);
        }

        void LoadServices(IManagementService proxy)
        {
            // GetServices returns per-server groups; their Services are flattened, filtered and
            // sorted the same way as in OnServicesAdded.
            var result = proxy.GetServices()
                .SelectMany(s => s.Services)
                .Where(s=>s.DataPlatform!=DataPlatform.VirtualDataPortAdmin)
                .OrderBy(s => s.Server.ServerName+" "+s.Name);

            LoadAtlasServices(result);
        }

        private void LoadAtlasServices(IEnumerable<Service> allServices)
        {
            MainViewModel.ApplicationDispatcher.Invoke(() =>
            {
                lock (_atlasServices)
                {
                    // Clearing and refilling happen inside one dispatcher call and one lock, so no
                    // other update can interleave with the rebuild.
                    _atlasServices.Clear();
                    foreach (Service service in allServices)
                    {
                        _atlasServices.Add(new AtlasServiceViewModel(service, null));
                    }
                }
            });
        }

        public ObservableCollection<AtlasServiceViewModel> AtlasServices
        {
            get { return _atlasServices; }
            set
            {
                _atlasServices = value;
                RaisePropertyChanged(() => AtlasServices);
            }
        }

        

        public RelayCommand AddExistingServiceCommand { get; private set; }
        private void OnAddExistingService()
        {
            // Runs the tree node's command with a null parameter, so the dialog it opens is the
            // one used from the tree.
            _treeNodeVm.AddServicesCommand.Execute(null);
        }
        public RelayCommand InstallNewServiceCommand { get; private set; }
        private void OnInstallNewService()
        {
            _treeNodeVm.InstallServiceCommand.Execute(null);
        }
    }
}
