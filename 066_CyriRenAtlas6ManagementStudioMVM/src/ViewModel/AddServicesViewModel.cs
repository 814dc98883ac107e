/*
 * Gathers Atlas administrative services into a dialog, either found on the network by UDP
 * WS-Discovery or typed in as a server and port, tests them, and registers the reachable ones.
 * Discovered endpoints land in DiscoveredServicesList, and the user moves checked entries between
 * that list and ServicesToAddList with two commands. A manual entry goes straight into
 * ServicesToAddList. Every connection test opens one proxy per service in parallel, copies the
 * server's configuration onto the wrapper and marks it Online or Unreachable. OkCommand builds
 * Service objects from the Online wrappers only, groups them under one server node per server
 * name, sends the nodes through the messenger and then asks for the modal window to close.
 */
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel.Discovery;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
    public class AddServicesViewModel : ViewModelBase
    {
        /// <summary>
        /// Bridges the event-based DiscoveryClient.FindAsync to a Task. It is created on each
        /// DiscoverServicesAsync call and set back to null in FindCompleted, so FindProgressChanged
        /// can use a null check to drop events that arrive late.
        /// </summary>
        TaskCompletionSource<FindResponse> _tcs;
        /// <summary>
        /// Holds the client of the search in flight. It is nulled when the search completes, so the
        /// cancellation callback does nothing if Stop is pressed after the search has finished.
        /// </summary>
        DiscoveryClient _discoveryClient;

        /// <summary>
        /// Kept as text so the binding can hold input that isn't a number. It is parsed only after
        /// AddSingleServiceCommand's CanExecute has accepted it.
        /// </summary>
        string _manualAddPort;
        readonly ObservableCollection<ServiceWrapperViewModel> _discoveredServicesList = new ObservableCollection<ServiceWrapperViewModel>();
        readonly ObservableCollection<ServiceWrapperViewModel> _servicesToAddList = new ObservableCollection<ServiceWrapperViewModel>();
        /// <summary>
        /// Starts empty while _manualAddPort starts null. The CanExecute check treats both alike
        /// through ?. and IsNullOrEmpty.
        /// </summary>
        string _manualAddServerName = string.Empty;

        public AddServicesViewModel()
            : base()
        {
            DiscoverServicesCommand = new RelayCommand(DiscoverServices);

            AddDiscoveredServicesCommand = new RelayCommand(() =>
            {
                // Takes the checked discovered entries and drops any already in _servicesToAddList
                // as judged by ServiceWrapperViewModel2Comparer. ToList materialises the result so
                // the loop can remove items from _discoveredServicesList without breaking the
                // enumeration.
                var selectedItems = _discoveredServicesList.Where(service => service.IsChecked).Except(_servicesToAddList, new ServiceWrapperViewModel2Comparer()).ToList();
                if (selectedItems.Count > 0)
                {
                    foreach (ServiceWrapperViewModel item in selectedItems)
                    {
                        // Unchecks the item before moving it, so it doesn't arrive selected in the
                        // other list and get moved straight back by the opposite command.
                        item.IsChecked = false;
                        _servicesToAddList.Add(item);
                        _discoveredServicesList.Remove(item);
                    }
                }
            });

            RemoveServicesToAddCommand = new RelayCommand(() =>
            {
                // Mirror of the add command, but it runs no duplicate check against the discovered
                // list.
                var selectedItems = _servicesToAddList.Where(service => service.IsChecked).ToList();
                if (selectedItems.Count > 0)
                {
                    foreach (ServiceWrapperViewModel item in selectedItems)
                    {
                        item.IsChecked = false;
                        _discoveredServicesList.Add(item);
                        _servicesToAddList.Remove(item);
                    }
                }
            });

            // Enabled only when both trimmed fields are non-empty and Port parses as an int.
            // "8080" and " 80 " enable it, because int.TryParse allows surrounding white space.
            // "80a" and "99999999999" (overflow) leave it disabled.
            AddSingleServiceCommand = new RelayCommand(AddSingleService, () =>
            {
                if (!string.IsNullOrEmpty(ServerName?.Trim()) && !string.IsNullOrEmpty(Port?.Trim()))
                {
                    int port;
                    return int.TryParse(Port, out port);
                }
                return false;
            });

            // The window closes only when AddServices returns true. CanExecute disables OK when
            // the list is empty or every entry is Unreachable. Entries with any other status keep
            // OK enabled, and AddServices then filters for Online.
            OkCommand = new RelayCommand(() =>
            {
                var success = AddServices();
                if (success)
                {
                    MessengerInstance.Send(true, Constants.MessageToken.CloseModalWindow);
                }
            }, () => (_servicesToAddList.Count > 0 && !_servicesToAddList.All(s => s.ServiceStatus == ServerManager.ServiceStatusEnum.Unreachable)));

            TestConnectionsCommand = new RelayCommand(TestConnections);
            ShowHelpCommand = new RelayCommand(() => { ManagementStudio.MVM.Utils.Help.ShowHelp("AddExistingService.html"); });
        }

        void DiscoverServices()
        {
            // Runs on a pool task so the dialog setup and the start of discovery happen off the
            // calling thread. The continuation below is scheduled on MainStatic.TaskScheduler so
            // that it can change the bound collections.
            Task.Factory.StartNew(() =>
            {
                ProgressDialogViewModel progressDialogVm = ViewModelLocator.ProgressDialogViewModelStatic;

                // Each run gets its own CancellationTokenSource. The dialog's Stop button cancels
                // it, and its token drives the CancelAsync registration in DiscoverServicesAsync.
                progressDialogVm.Init("Services Discovery", null, "Finding services on network.....", true, new CancellationTokenSource());
                progressDialogVm.CancelBtnText = "Stop";
                progressDialogVm.ShowDialog(true);

                // Filled by FindProgressChanged as endpoints arrive and read by the continuation.
                // ContinueWith without options runs after faulted or cancelled tasks too, so
                // endpoints found before Stop was pressed are still listed.
                var atlasServerServices = new System.Collections.ObjectModel.Collection<EndpointDiscoveryMetadata>();
                var token = progressDialogVm.TokenSource.Token;

                // Released in the continuation's finally rather than by a using block, because
                // discovery ends long after this lambda returns.
                var cursor = new WaitCursor(this);
                Task<FindResponse> discoveryTask = DiscoverServicesAsync(token, progressDialogVm, atlasServerServices);
                discoveryTask.ContinueWith(t =>
                {
                    try
                    {
                        // Both lists are cleared on every discovery, so services the user had
                        // already queued, manual ones included, are dropped.
                        _discoveredServicesList.Clear();
                        _servicesToAddList.Clear();
                        var serviceWrapperList = new List<ServiceWrapperViewModel>();
                        foreach (var service in atlasServerServices)
                        {
                            Uri serviceUri = service.Address.Uri;
                            // The wrapper starts with only host and port. The connection test
                            // below fills in its Id, name and configuration.
                            serviceWrapperList.Add(new ServiceWrapperViewModel { ServerName = serviceUri.Host, Port = serviceUri.Port });
                        }

                        //test connections
                        TestConnections(serviceWrapperList, progressDialogVm);

                        // Loads the services already registered through the main proxy. The
                        // discovered list is filtered against them by Id.
                        IOrderedEnumerable<Service> alServiceOffered = ViewModelLocator.MainStatic.Proxy.GetServices().SelectMany(s => s.Services).OrderBy(s => s.Server.ServerName + " " + s.Name);
                        foreach (ServiceWrapperViewModel wrapper in serviceWrapperList)
                        {
                            // A wrapper is listed only if the test set its Id (it stays Guid.Empty
                            // when the connection failed before that point) and no registered
                            // service has that Id. Unreachable endpoints and services already
                            // registered therefore never appear.
                            if (!wrapper.Id.Equals(Guid.Empty) && !alServiceOffered.Any(s => s.Id == wrapper.Id))
                            {
                                _discoveredServicesList.Add(wrapper);
                            }
                        }
                    }
                    finally
                    {
                        // The progress dialog and the wait cursor are released here, even if the
                        // continuation throws.
                        progressDialogVm.Close();
                        cursor.Dispose();
                    }
                }, ViewModelLocator.MainStatic.TaskScheduler);
            });
        }

        /// <summary>
        /// Starts a UDP probe for endpoints offering IAdministrativeService and returns a task that
        /// FindCompleted settles. Found endpoints are appended to atlasServerServices as they
        /// arrive, which is why the caller reads that collection rather than the FindResponse.
        /// </summary>
        Task<FindResponse> DiscoverServicesAsync(CancellationToken token, ProgressDialogViewModel progressDialogVm, Collection<EndpointDiscoveryMetadata> atlasServerServices)
        {
            _tcs = new TaskCompletionSource<FindResponse>();
            _discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());

            Guid taskId = new Guid();
            // Pressing Stop cancels the search under the same taskId that FindAsync was given,
            // which makes FindCompleted fire with Cancelled set.
            token.Register(() =>
            {
                if (_discoveryClient != null)
                {
                    _discoveryClient.CancelAsync(taskId);
                }
            });

            // Settles the task once, as a fault, a cancellation or a result, and then clears both
            // fields so that later progress events and cancel requests are ignored.
            _discoveryClient.FindCompleted += (object sender, FindCompletedEventArgs args) =>
            {
                try
                {
                    if (args.Error != null)
                    {
                        _tcs.SetException(args.Error);
                    }
                    else if (args.Cancelled)
                    {
                        _tcs.SetCanceled();
                        // The client is closed here only on the cancelled path.
                        _discoveryClient.Close();

                    }
                    else
                    {
                        _tcs.SetResult(args.Result);
                    }
                }
                catch (Exception ex)
                {
                    _tcs.SetException(ex);
                    string msg = "Unexpected exception";
                    // Failures while settling the task are reported to the user through the Error
                    // message token and also written to the event log.
                    MessengerInstance.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage<Exception>(ex, msg), Constants.MessageToken.Error);
                    AtlasEventLog.Write(msg, ex, EventLogEntryType.Error);
                }
                _tcs = null;
                _discoveryClient = null;
            };

            _discoveryClient.FindProgressChanged +=
                (object sender, FindProgressChangedEventArgs args) =>
                {
                    // Ignores progress that arrives after completion or cancellation, so the count
                    // shown stays fixed once the search ends.
                    if (_tcs != null && !_tcs.Task.IsCanceled)
                    {
                        atlasServerServices.Add(args.EndpointDiscoveryMetadata);
                        // After the third endpoint the dialog reads "Found 3 services...".
                        progressDialogVm.ProgressMessage = String.Format("Found {0} services...", atlasServerServices.Count);
                    }
                };

            // Passes taskId as the user state so the CancelAsync call registered above refers to
            // this same search.
            _discoveryClient.FindAsync(new FindCriteria(typeof(IAdministrativeService)), taskId);
            return _tcs.Task;
        }

        /// <summary>
        /// Command handler that tests the queued list on a pool task, because the tests block on
        /// network calls and show their own progress dialog.
        /// </summary>
        void TestConnections()
        {
            Task.Factory.StartNew(() =>
            {
                TestConnections(_servicesToAddList);
            });
        }

        /// <summary>
        /// Shows a progress dialog and runs the tests. It always closes the dialog and sets
        /// EventCompleted in finally. It then reports all failures in one error message, one
        /// "server: port" line per service. For example, two failures give the caption "Failed to
        /// connect to 2 services..." and lines such as "srv1: 8000".
        /// </summary>
        void TestConnections(IEnumerable<ServiceWrapperViewModel> servicesToTest)
        {
            ProgressDialogViewModel progressDialogVm = ViewModelLocator.ProgressDialogViewModelStatic;

            progressDialogVm.Init("Testing connections...", _servicesToAddList.Count, String.Format("Attempting to connect to {0} Atlas services...", _servicesToAddList.Count), true, new CancellationTokenSource());
            progressDialogVm.ShowDialog(true);
            IList<ServiceWrapperViewModel> failedConnections = new List<ServiceWrapperViewModel>();
            try
            {
                failedConnections = TestConnections(servicesToTest, progressDialogVm);
            }
            finally
            {
                progressDialogVm.Close();
                EventCompleted.Set();
            }

            if (failedConnections.Any())
            {
                var caption = String.Format("Failed to connect to {0} services. \r\nPlease check that the service(s) are running or check the 'Atlas {1} Event Log' for exception details.", failedConnections.Count, AtlasVersion.MajorVersion);
                var text = new StringBuilder();
                foreach (var serviceWrapperVM in failedConnections)
                {
                    text.AppendLine(String.Format("{0}: {1}", serviceWrapperVM.ServerName, serviceWrapperVM.Port));
                }

                MessengerInstance.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage<string>(text.ToString(), caption), Constants.MessageToken.Error);
            }
        }//method end

        /// <summary>
        /// Tests every service concurrently with Parallel.ForEach. Each iteration opens a proxy,
        /// reads the service name, server configuration and data platform, copies them onto the
        /// wrapper and marks it Online. On any other exception it marks the wrapper Unreachable and
        /// records it. Returns the failed wrappers once every iteration has finished.
        /// </summary>
        IList<ServiceWrapperViewModel> TestConnections(IEnumerable<ServiceWrapperViewModel> servicesToTest, ProgressDialogViewModel progressDialogVm)
        {
            using (new WaitCursor(this))
            {
                TaskScheduler taskScheduler = ViewModelLocator.MainStatic.TaskScheduler;
                // Shared by all parallel iterations, so each Add below is made under a lock on the
                // list.
                IList<ServiceWrapperViewModel> failedConnections = new List<ServiceWrapperViewModel>();

                // Default options, so no cancellation token and no limit on parallelism.
                ParallelOptions options = new ParallelOptions();
                try
                {
                    Parallel.ForEach(servicesToTest, options, (service) =>
                    {
                        // A placeholder that a successful call overwrites. After a failure, a
                        // wrapper that had no name keeps the placeholder.
                        if (string.IsNullOrEmpty(service.ServiceName))
                        {
                            service.ServiceName = "<unable to connect>";
                        }

                        IAdministrativeService proxy = null;
                        try
                        {
                            proxy = ViewModelLocator.MainStatic.CreateServerServiceProxy(service.ServerName, service.Port, service.Domain, service.UserName, service.Password);
                            var serviceName = proxy.GetServiceName();
                            var serverConfig = proxy.GetServerConfig();

                            service.ServiceName = serviceName;
                            service.InstanceName = serverConfig.InstanceName;
                            service.Id = serverConfig.Id;
                            service.EnableLogging = serverConfig.LoggingEnabled;

                            service.DataPlatform = proxy.GetDataPlatform();
                            // The platform group decides which config subtype serverConfig is cast
                            // to. If the config isn't that subtype, the cast throws and the catch
                            // below marks the service Unreachable. A group with no case leaves the
                            // platform fields untouched.
                            DataPlatformGroup dataPlatformGroup = DataPlatforms.DataPlatformGroup(service.DataPlatform);

                            switch (dataPlatformGroup)
                            {
                                case DataPlatformGroup.AX:
                                    {
                                        service.BackendServerName = ((ServiceConfigAX)serverConfig).AXServerName;
                                        int backendport;
                                        // The parse result is ignored, so an AX port that isn't
                                        // numeric is stored as 0.
                                        int.TryParse(((ServiceConfigAX)serverConfig).AXServerPort, out backendport);
                                        service.BackendPort = backendport;
                                    }
                                    break;

                                case DataPlatformGroup.CRM:
                                    {
                                        service.OrganizationUri = ((ServiceConfigCRM)serverConfig).OrganisationUri;
                                        service.DiscoveryUri = ((ServiceConfigCRM)serverConfig).DiscoveryUri;
                                    }
                                    break;

                                case DataPlatformGroup.DB:
                                    {
                                        service.BackendServerName = ((ServiceConfigDB)serverConfig).DBServerName;
                                        service.BackendDatabaseName = ((ServiceConfigDB)serverConfig).DatabaseName;
                                        service.AtlasProjectName = ((ServiceConfigDB)serverConfig).AtlasProjectName;
                                    }
                                    break;

                                case DataPlatformGroup.OLAP:
                                    {
                                        service.BackendServerName = ((ServiceConfigOLAP)serverConfig).DBServerName;
                                        service.BackendDatabaseName = ((ServiceConfigOLAP)serverConfig).DatabaseName;
                                        service.BackendCubeName = ((ServiceConfigOLAP)serverConfig).CubeName;
                                    }
                                    break;

                                case DataPlatformGroup.HubSpot:
                                    {
                                        service.ApiKey = ((ServiceConfigHubSpot)serverConfig).ApiKey;
                                        service.PortalId = ((ServiceConfigHubSpot)serverConfig).PortalId;
                                        service.DailyRefreshTime = ((ServiceConfigHubSpot)serverConfig).DailyRefreshTime;
                                        service.LastRefreshTime = ((ServiceConfigHubSpot)serverConfig).LastRefreshTime;
                                        service.IncrementalRefreshPeriod = ((ServiceConfigHubSpot)serverConfig).IncrementalRefreshPeriod;
                                        service.ForceDataRefresh = ((ServiceConfigHubSpot)serverConfig).ForceDataRefresh;
                                    }
                                    break;

                                case DataPlatformGroup.OData:
                                    {
                                        service.ODataUrl = ((ServiceConfigOData)serverConfig).Url;
                                    }
                                    break;
                            }

                            service.CloseTimeout = serverConfig.ConnectionSettings.CloseTimeout;
                            service.OpenTimeout = serverConfig.ConnectionSettings.OpenTimeout;
                            service.ReceiveTimeout = serverConfig.ConnectionSettings.ReceiveTimeout;
                            service.SendTimeout = serverConfig.ConnectionSettings.SendTimeout;
                            // A size outside the int range makes Convert.ToInt32 throw, and the
                            // service is then reported as unreachable.
                            service.MaxReceivedMessageSize = Convert.ToInt32(serverConfig.ConnectionSettings.MaxReceivedMessageSize);

                            service.ServiceStatus = ServerManager.ServiceStatusEnum.Online;
                            // Each service advances the progress by one, on success here or on
                            // failure below.
                            progressDialogVm.Progress++;
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation is rethrown so that it isn't counted as a failed
                            // connection.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            service.FailureMsg = ex.Message;
                            lock (failedConnections)
                            {
                                failedConnections.Add(service);
                            }

                            service.ServiceStatus = ServerManager.ServiceStatusEnum.Unreachable;
                            progressDialogVm.Progress++;
                            AtlasEventLog.Write(String.Format("Failed to connect to {0}:{1}", service.ServerName, service.Port), ex, EventLogEntryType.Error);
                            WpfMessageBoxHelper.Show(ex.Message, null, MessageBoxButtonEnum.OK, MessageBoxImageEnum.Error, null, true);//has to be shown in GUI thread
                        }
                        finally
                        {
                            // Closes the proxy only when it implements IResilientProxy. When proxy
                            // creation threw, proxy is null and the as-cast skips the close.
                            IResilientProxy resilientProxy = proxy as IResilientProxy;
                            if (resilientProxy != null)
                                resilientProxy.CloseProxy();
                        }
                    });
                }
                catch (OperationCanceledException)
                {
                    //suppress exception
                }
                return failedConnections;
            }
        }

        /// <summary>
        /// Converts a localhost entry to the machine name, trims both fields and queues the service
        /// unless ServiceWrapperViewModel2Comparer finds an equal entry. It then clears the inputs
        /// and runs the test command.
        /// </summary>
        void AddSingleService()
        {
            ServerName = ServerUtil.LocalhostToMachinename(ServerName);
            var singleServiceVm = new ServiceWrapperViewModel { ServerName = ServerName.Trim(), Port = Int32.Parse(Port.Trim()) };
            if (!_servicesToAddList.Contains(singleServiceVm, new ServiceWrapperViewModel2Comparer()))
            {
                _servicesToAddList.Add(singleServiceVm);
            }


            ServerName = null;
            // Clearing Port makes CanExecute false until the user types a new port.
            Port = null;

            // Runs the test on the whole _servicesToAddList, not only on the new entry.
            TestConnectionsCommand.Execute(null);
        }

        /// <summary>
        /// Add services to UI and CM persistent store
        /// </summary>
        /// <returns></returns>
        bool AddServices()
        {
            // Returns false when the list is empty, when nothing is Online, or when the user
            // answers No. For example, three queued services with one Unreachable trigger the
            // prompt, and Yes sends the two Online ones.
            if (_servicesToAddList.Count > 0)
            {
                //warn if trying to add non-online services
                int offlineServices = _servicesToAddList.Count(serviceWrapperVm => serviceWrapperVm.ServiceStatus != ServerManager.ServiceStatusEnum.Online);
                if (offlineServices > 0)
                {
                    if (offlineServices == _servicesToAddList.Count)
                    {
                        WpfMessageBoxHelper.Show("None of the selected services are online...check that they are started in the Services Control Panel and click the Test Connections link button above and try again", "Info", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Information, null, false);
                        return false;
                    }
                    var messageResult = WpfMessageBoxHelper.ShowResult("Some of the selected services NOT are online...you can check that they are started in the Services Control Panel and click the Test Connections link button above.\r\n\r\nDo you want to continue anyway?", "Info", MessageBoxButtonEnum.YesNo, MessageBoxImageEnum.Question);
                    if (messageResult == MessageBoxResultEnum.No)
                    {
                        return false;
                    }
                }

                // Case-insensitive keys, so "SRV1" and "srv1" share one server node.
                Dictionary<string, ServerManager.ServerTreeNodeViewModel> serverDictionary = new Dictionary<string, ServerManager.ServerTreeNodeViewModel>(StringComparer.OrdinalIgnoreCase);
                foreach (ServiceWrapperViewModel wrapper in _servicesToAddList)
                {
                    //only do it for online services, so I can register them in Server Mgr UI
                    if (wrapper.ServiceStatus == ServerManager.ServiceStatusEnum.Online)
                    {
                        string serverName = wrapper.ServerName;
                        if (!serverDictionary.ContainsKey(serverName))
                        {
                            serverDictionary.Add(serverName, new ServerManager.ServerTreeNodeViewModel(new Server { ServerName = serverName }, null));
                        }

                        Service serviceObj = null;
                        // The platform group picks the concrete Service subtype and sets only the
                        // fields that belong to that platform. The shared fields are copied after
                        // the switch.
                        switch (DataPlatforms.DataPlatformGroup(wrapper.DataPlatform))
                        {
                            case DataPlatformGroup.AX:
                                {
                                    serviceObj = new AxService
                                    {
                                        BackendPort = wrapper.BackendPort,
                                    };
                                }
                                break;

                            case DataPlatformGroup.CRM:
                                {
                                    serviceObj = new CrmService
                                    {
                                        OrganizationUri = wrapper.OrganizationUri,
                                    };
                                }
                                break;

                            case DataPlatformGroup.DB:
                                {
                                    serviceObj = new DbService
                                    {
                                        BackendDatabaseName = wrapper.BackendDatabaseName,
                                        AtlasProjectName = wrapper.AtlasProjectName
                                    };
                                }
                                break;

                            case DataPlatformGroup.HubSpot:
                                {
                                    serviceObj = new HubSpotService
                                    {
                                        ApiKey = wrapper.ApiKey,
                                        PortalId = wrapper.PortalId,
                                        DailyRefreshTime = wrapper.DailyRefreshTime,
                                        LastRefreshTime = wrapper.LastRefreshTime,
                                        IncrementalRefreshPeriod = wrapper.IncrementalRefreshPeriod,
                                        ForceDataRefresh = wrapper.ForceDataRefresh,
                                    };
                                }
                                break;

                            case DataPlatformGroup.OLAP:
                                {
                                    serviceObj = new OlapService
                                    {
                                        BackendDatabaseName = wrapper.BackendDatabaseName,
                                        BackendCubeName = wrapper.BackendCubeName,
                                    };
                                }
                                break;

                            case DataPlatformGroup.OData:
                                {
                                    serviceObj = new ODataService
                                    {
                                        Url = wrapper.ODataUrl
                                    };
                                }
                                break;
                        }

                        serviceObj.AuthenticationRequired = true;
                        serviceObj.BackendServerName = wrapper.BackendServerName;
                        serviceObj.DataPlatform = wrapper.DataPlatform;
                        serviceObj.Domain = wrapper.Domain;
                        serviceObj.EnableUpload = wrapper.EnableUpload;
                        serviceObj.EnableLogging = wrapper.EnableLogging;
                        serviceObj.Id = wrapper.Id;
                        serviceObj.InstanceName = wrapper.InstanceName;
                        serviceObj.Password = wrapper.Password;
                        serviceObj.Port = wrapper.Port;
                        // All services of one server point at the same Server instance, the one
                        // held by its node.
                        serviceObj.Server = serverDictionary[serverName].Server;
                        serviceObj.UserName = wrapper.UserName;
                        // The name is computed last, after every other field of serviceObj has
                        // been set.
                        serviceObj.Name = ServiceUtils.DataServiceName(serviceObj);

                        // The node is created as Online because only Online wrappers reach this
                        // point.
                        serverDictionary[serverName].ServiceViewModelList.Add(new ServerManager.ServiceTreeNodeViewModel(serviceObj, serverDictionary[serverName])
                        {
                            ServiceStatus = ServerManager.ServiceStatusEnum.Online,
                        });
                    }
                }

                if (serverDictionary.Count > 0)
                {
                    // The nodes are sent only when at least one service was Online. The method
                    // still returns true otherwise, so the window closes.
                    MessengerInstance.Send(serverDictionary.Values.ToList(), Constants.MessageToken.AddServices);
                }

                return true;
            }
            return false;
        }

        #region public properties
        /// <summary>
        /// The commands are assigned once in the constructor, and the private setters keep them
        /// fixed after that.
        /// </summary>
        public RelayCommand DiscoverServicesCommand
        {
            get;
            private set;
        }

        public RelayCommand AddDiscoveredServicesCommand
        {
            get;
            private set;
        }

        public RelayCommand RemoveServicesToAddCommand
        {
            get;
            private set;
        }

        public RelayCommand AddSingleServiceCommand
        {
            get;
            private set;
        }

        public RelayCommand OkCommand
        {
            get;
            private set;
        }

        public RelayCommand TestConnectionsCommand
        {
            get;
            private set;
        }

        public RelayCommand InitialLoadCommand
        {
            get;
            private set;
        }

        public RelayCommand ShowHelpCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Always returns the same collection instance, so bindings stay attached while the
        /// commands move items between the two lists.
        /// </summary>
        public ObservableCollection<ServiceWrapperViewModel> DiscoveredServicesList
        {
            get { return _discoveredServicesList; }
        }

        public ObservableCollection<ServiceWrapperViewModel> ServicesToAddList
        {
            get { return _servicesToAddList; }
        }

        #region single add server/port
        /// <summary>
        /// Raises PropertyChanged only on an actual change. AddSingleService writes to this
        /// property too, for the machine-name conversion and for the reset to null.
        /// </summary>
        public string ServerName
        {
            get
            {
                return _manualAddServerName;
            }
            set
            {
                if (_manualAddServerName != value)
                {
                    _manualAddServerName = value;
                    RaisePropertyChanged(() => ServerName);
                }
            }
        }

        /// <summary>
        /// Holds raw text. Int32.Parse in AddSingleService relies on CanExecute having accepted the
        /// value first.
        /// </summary>
        public string Port
        {
            get
            {
                return _manualAddPort;
            }
            set
            {
                if (_manualAddPort != value)
                {
                    _manualAddPort = value;
                    RaisePropertyChanged(() => Port);
                }
            }
        }

        #endregion single add server/port

        #endregion
    }//class end
}
