/*
 * Keeps an observable list of AtlasServiceViewModel for one server in step with messenger
 * notifications. Construction and every reconnection rebuild the list from Server.Services,
 * keeping displayable platforms sorted by name. Added services trigger a full rebuild that merges
 * the new non-trial services with those already listed. Refresh and license messages update
 * entries in place by Id or append them, and removals drop them by Id. Every change takes a lock
 * on the collection. Rebuilds and in-place updates run through the application dispatcher.
 * Remove-server and install-service commands forward to the tree node and are disabled without
 * one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class ServerViewModel : PropertiesPageViewModelBase
    {
        private ObservableCollection<AtlasServiceViewModel> _atlasServices = new ObservableCollection<AtlasServiceViewModel>();
        private readonly ServerTreeNodeViewModel _serverTreeNodeViewModel;
        private readonly Server _server;

        public override string ToString()
        {
            return Server.ToString();
        }

        public ServerViewModel(Server server, ServerTreeNodeViewModel serverTreeNodeViewModel = null)
        {
            _server = server;
            _serverTreeNodeViewModel = serverTreeNodeViewModel;

            // The proxy payload is ignored; each connection simply reloads from the Server object
            // held here.
            MessengerInstance.Register<IManagementService>(this, Constants.MessageToken.ConnectedToManagementService,
                proxy => LoadServices());
            MessengerInstance.Register<Service>(this, Constants.MessageToken.ServiceRemoved, OnServiceRemoved);
            MessengerInstance.Register<Service>(this, Constants.MessageToken.ServiceRefreshed, OnServiceRefreshed);
            MessengerInstance.Register<List<Service>>(this, Constants.MessageToken.ServicesAdded, OnServicesAdded);
            MessengerInstance.Register<List<Server>>(this, Constants.MessageToken.ServicesLicenseUpdated, OnServicesLicenseUpdated);

            LoadServices();

            // Both commands are enabled only when a tree node was passed; the page can be built
            // without one because the parameter defaults to null.
            RemoveServerCommand = new RelayCommand(OnRemoveServer, () => _serverTreeNodeViewModel != null);
            InstallNewServiceCommand = new RelayCommand(OnInstallNewService, () => _serverTreeNodeViewModel != null);
        }

        /// <summary>
        /// Runs on the thread that sent the message rather than through the dispatcher, and matches
        /// by Id only; an unknown Id is ignored.
        /// </summary>
        private void OnServiceRemoved(Service service)
        {
            lock (_atlasServices)
            {
                var matchingService = _atlasServices.FirstOrDefault(s => s.Id == service.Id);
                if (matchingService != null)
                    _atlasServices.Remove(matchingService);
            }
        }

        private void OnServiceRefreshed(Service service)
        {
            OnServicesRefreshed(new List<Service> { service });
        }

        private void OnServicesAdded(IList<Service> newServicesList)
        {
            // Only trial services are filtered out of the new list, and existing entries are
            // appended without filtering. For example, new [C, A] plus existing [B] become [A, B,
            // C] after the name sort below.
            var allServices = new List<Service>(from s in newServicesList where s.DataPlatform != DataPlatform.Trial select s);

            lock (_atlasServices)
            {
                if (_atlasServices.Count > 0)
                    allServices.AddRange(from service in _atlasServices
                                         select service.Service);
            }

            // Deferred query; it is enumerated inside LoadAtlasServices on the dispatcher, after
            // the lock above has been released.
            var orderedServices = from s in allServices orderby s.Name select s;
            LoadAtlasServices(orderedServices);
        }

        private void OnServicesLicenseUpdated(IList<Server> servers)
        {
            // Flattens every service of every server in the message; OnServicesRefreshed keeps
            // only those on this server.
            var newMatchingServices = from s in servers from service in s.Services select service;
            OnServicesRefreshed(newMatchingServices);
        }

        /// <summary>
        /// Services on other servers are skipped by a case-insensitive name comparison. A matching
        /// Id copies the new view model's state into the existing object through AssignFrom, so
        /// bindings to that object remain. Otherwise the new entry is appended at the end, outside
        /// name order.
        /// </summary>
        private void OnServicesRefreshed(IEnumerable<Service> services)
        {
            MainViewModel.ApplicationDispatcher.Invoke(() =>
            {
                lock (_atlasServices)
                {
                    foreach (Service service in services)
                    {
                        if (service.Server.ServerName.Equals(this.Server.ServerName, StringComparison.OrdinalIgnoreCase))
                        {
                            var newVm = new AtlasServiceViewModel(service);
                            var matchingService =
                                _atlasServices.FirstOrDefault(s => s.Id == service.Id);
                            if (matchingService != null)
                                matchingService.AssignFrom(newVm);
                            else
                                _atlasServices.Add(newVm);
                        }
                    }
                }
            });
        }

        private void LoadServices()
        {
            // When Services is null the current list is left as it is, not cleared.
            if (Server.Services != null)
            {
                var allServices = from s in Server.Services
                                  where DataPlatforms.DataPlatformDisplay.Contains(s.DataPlatform)
                                  orderby s.Name
                                  select s;
                LoadAtlasServices(allServices);
            }
        }

        private void LoadAtlasServices(IEnumerable<Service> allServices)
        {
            MainViewModel.ApplicationDispatcher.Invoke(() =>
            {
                lock (_atlasServices)
                {
                    // Cleared first, so an empty input leaves the list empty.
                    _atlasServices.Clear();
                    // Materialises a deferred query once; input that is already an IList is used
                    // as it is.
                    var servicesList = allServices as IList<Service> ?? allServices.ToList();
                    if (allServices != null && servicesList.Any())
                    {
                        foreach (var serviceSettings in servicesList)
                        {
                            var atlasServiceViewModel = new AtlasServiceViewModel(serviceSettings);
                            _atlasServices.Add(atlasServiceViewModel);
                        }
                    }
                }
            });
        }

        public Server Server
        {
            get { return _server; }
        }

        public ObservableCollection<AtlasServiceViewModel> AtlasServices
        {
            get { return _atlasServices; }
            private set
            {
                _atlasServices = value;
                RaisePropertyChanged(() => AtlasServices);
            }
        }

        public string ServerName
        {
            get { return Server.ServerName; }

            // Setting only raises a change notification; the name always comes from Server.
            set
            {
                RaisePropertyChanged(() => ServerName);
            }
        }

        public RelayCommand RemoveServerCommand { get; private set; }
        /// <summary>
        /// The null check repeats the CanExecute guard for callers that invoke this directly; the
        /// work is done by the tree node's own command.
        /// </summary>
        private void OnRemoveServer()
        {
            if (_serverTreeNodeViewModel != null)
                _serverTreeNodeViewModel.RemoveServerCommand.Execute(null);
        }

        public RelayCommand InstallNewServiceCommand { get; private set; }
        private void OnInstallNewService()
        {
            if (_serverTreeNodeViewModel != null)
                _serverTreeNodeViewModel.InstallServiceCommand.Execute(null);
        }
    }
}
