/*
 * Backs a page listing each service with its license key, license type and activation state,
 * beside the server licenses in the pool that are still unallocated. The constructor wires the
 * commands and messenger subscriptions, then fills the rows from the proxy's server list. Each
 * change action (auto-assign one or all, assign from a picker dialog, activate, clear) calls the
 * management proxy and then broadcasts the new server list on the ServicesLicenseUpdated token,
 * which this class itself receives to rebuild its rows. Row-list work is wrapped in a lock on the
 * row collection, while the available-license list is rebuilt through the application dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.Common.LicensingUtilities;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
	public class ServerLicensesViewModel : LicensesViewModelBase
	{
		private ServerLicensesTreeNodeViewModel _treeNodeVm;

		/// <summary>
		/// The constructor calls the proxy synchronously, once for the initial rows, so the main
		/// view model's proxy is used during construction.
		/// </summary>
		public ServerLicensesViewModel(ServerLicensesTreeNodeViewModel treeNodeVm = null)
		{
			_availableLicenses = new ObservableCollection<LicenseWrapper>();
			_serviceLicenseAllocationList = new ObservableCollection<ServerLicenseAllocationViewModel>();

			_treeNodeVm = treeNodeVm;

			RefreshServicesCommand = new RelayCommand(RefreshPage);

			// The lambda reads Proxy when the command runs, not when it is built, so it uses
			// whatever proxy the main view model holds at that moment.
			RetrieveLicensesCommand = new RelayCommand(() => RetrieveLicenses(Proxy));

			AutoAssignAllServiceKeysCommand = new RelayCommand(AutoAssignAllServiceKeys, CanAutoAssignAllServiceKeys);
			// The command parameter must be a row view model; it is cast directly, and the service
			// id is sent as a string on the NavigateToService token.
			NavigateToServiceCommand = new RelayCommand<object>(
				obj =>
				MessengerInstance.Send(((ServerLicenseAllocationViewModel)obj).ServiceId.ToString(), Constants.MessageToken.NavigateToService));
			AutoAssignServiceKeyCommand = new RelayCommand<object>(
				obj =>
                AutoAssignServiceKey((ServerLicenseAllocationViewModel)obj),
				obj =>
                CanAssignServiceLicenseKey((ServerLicenseAllocationViewModel)obj));

			AssignServiceKeyFromListCommand = new RelayCommand<object>(
				obj =>
				AssignServiceKeyFromList((ServerLicenseAllocationViewModel)obj),
				obj =>
				CanAssignServiceLicenseKey((ServerLicenseAllocationViewModel)obj));
			ActivateServiceCommand = new RelayCommand<object>(
				obj =>
				ActivateService((ServerLicenseAllocationViewModel)obj),
				obj =>
				CanActivateService((ServerLicenseAllocationViewModel)obj));
			ClearServiceLicenseKeyCommand = new RelayCommand<object>(
				obj =>
				ClearServiceLicenseKey((ServerLicenseAllocationViewModel)obj),
				obj => CanClearServiceLicenseKey((ServerLicenseAllocationViewModel)obj));

			// The rows are filled before any message handlers are registered, so the first
			// population comes only from this call.
			RefreshAllocatedServiceLicenses(Proxy.GetServices());

			MessengerInstance.Register<Service>(this, Constants.MessageToken.ServiceRemoved, OnServiceRemoved);
			MessengerInstance.Register<Service>(this, Constants.MessageToken.ServiceRefreshed, OnServiceRefreshed);
			MessengerInstance.Register<List<Service>>(this, Constants.MessageToken.ServicesAdded, OnServicesAdded);
			MessengerInstance.Register<Server>(this, Constants.MessageToken.ServerRemoved, OnServerRemoved);

			// Mobile services and servers share the same handlers as regular ones, so both kinds
			// appear in one row list.
			MessengerInstance.Register<Service>(this, Constants.MessageToken.MobileServiceRemoved, OnServiceRemoved);
			MessengerInstance.Register<Service>(this, Constants.MessageToken.MobileServiceRefreshed, OnServiceRefreshed);
			MessengerInstance.Register<List<Service>>(this, Constants.MessageToken.MobileServicesAdded, OnServicesAdded);
			MessengerInstance.Register<Server>(this, Constants.MessageToken.MobileServerRemoved, OnServerRemoved);

			// Every assign, activate and clear action broadcasts on this token, so this
			// registration is what updates the rows after those actions.
			MessengerInstance.Register<List<Server>>(this, Constants.MessageToken.ServicesLicenseUpdated, RefreshAllocatedServiceLicenses);
			
			MessengerInstance.Register<List<LicensePoolLicense>>(this, Constants.MessageToken.OnLicensePoolChange, OnLicensePoolChange);
		}

		/// <summary>
		/// Holds only pool entries flagged as server licenses that are not allocated; it is cleared
		/// and rebuilt as a whole on each refresh.
		/// </summary>
		private readonly ObservableCollection<LicenseWrapper> _availableLicenses;
		private readonly ObservableCollection<ServerLicenseAllocationViewModel> _serviceLicenseAllocationList;

		public override void RefreshPage()
		{
			RefreshAllocatedServiceLicenses(Proxy.GetServices());
		}

		//to refresh available licenses as services are added and removed
		private void OnLicensePoolChange(IList<LicensePoolLicense> licensePool)
		{
			RefreshAvailableLicenses(licensePool);
		}

		/// <summary>
		/// Runs on the application dispatcher because the collection is bound to the UI; clearing
		/// before adding keeps earlier refreshes from leaving duplicates.
		/// </summary>
		private void RefreshAvailableLicenses(IList<LicensePoolLicense> licensePool)
		{
			MainViewModel.ApplicationDispatcher.Invoke(
				() =>
				{
					_availableLicenses.Clear();
					licensePool.Where(l => l.Server && !l.Allocated).ToList().ForEach(
						license =>
						{
							_availableLicenses.Add(new LicenseWrapper(license));
						});
				});
		}

		/// <summary>
		/// Matching rows are collected first and removed afterwards, because removing from the
		/// collection while enumerating it would throw.
		/// </summary>
		private void OnServerRemoved(Server server)
		{
			lock (_serviceLicenseAllocationList)
			{
				var svcVmsToRemove = new List<ServerLicenseAllocationViewModel>(server.Services.Count);
				foreach (var serviceVm in _serviceLicenseAllocationList)
				{
					if (server.Services.Any(s => s.Id == serviceVm.ServiceId))
						svcVmsToRemove.Add(serviceVm);
				}
				foreach (var serviceVm in svcVmsToRemove)
				{
					_serviceLicenseAllocationList.Remove(serviceVm);
				}
			}
		}

		/// <summary>
		/// Wraps the single service in a one-element list so the removal matches rows by that
		/// service's id.
		/// </summary>
		private void OnServiceRemoved(Service service)
		{
			RemoveAllocatedServiceLicenses(
				new List<Service> { service });
		}

		private void OnServiceRefreshed(Service service)
		{
			RefreshAllocatedServiceLicenses(new List<Service> { service });
		}

		/// <summary>
		/// The services in the message are not used directly; the full list is fetched again from
		/// the proxy, and the rows are rebuilt from it.
		/// </summary>
		private void OnServicesAdded(IList<Service> newList)
		{
            MainViewModel.ApplicationDispatcher.Invoke(() =>
            {
                //invoke back to owner UI thread to avoid collection change not allowed in the non-owner thread
                lock (_serviceLicenseAllocationList)
                {
                    //User may have clicked refresh, which calls RefreshAllocatedServiceLicenses first; 
                    //that would also add these services.  Clear the list first to add them only once.
                    if (_serviceLicenseAllocationList.Count > 0)
                        _serviceLicenseAllocationList.Clear();

                    RefreshAllocatedServiceLicenses(Proxy.GetServices());
                }
			});
		}

		/// <summary>
		/// Flattens all servers' services and sorts by server name, a space, then service name;
		/// e.g. "SRV1 Alpha", "SRV1 Beta", "SRV2 Alpha". Rows are only added or updated here, so a
		/// row for a service missing from the list stays until a removal message arrives.
		/// </summary>
		public void RefreshAllocatedServiceLicenses(IList<Server> serverList)
		{
			var serviceList =
				serverList.SelectMany(server => server.Services)
					.OrderBy(s => s.Server.ServerName + " " + s.Name)
					.ToList();
			RefreshAllocatedServiceLicenses(serviceList);
		}

		/// <summary>
		/// The where-list is copied with ToList before removal so the collection is not changed
		/// during enumeration; with the one-element list from OnServiceRemoved this removes the row
		/// whose id equals that service's id.
		/// </summary>
		private void RemoveAllocatedServiceLicenses(IEnumerable<Service> services)
		{
			
				lock (_serviceLicenseAllocationList)
				{
					if (_serviceLicenseAllocationList.Count > 0)
					{
						foreach (var vm in
							_serviceLicenseAllocationList.Where(vm => services.All(s => s.Id == vm.ServiceId)).ToList()
							)
							_serviceLicenseAllocationList.Remove(vm);
					}
				}
		}

		/// <summary>
		/// Fetches the pool once and uses it both for each row's license type and, at the end, for
		/// the available list. Rows are matched by ServiceId: an existing row is updated in place,
		/// otherwise a new row is appended.
		/// </summary>
		private void RefreshAllocatedServiceLicenses(IEnumerable<Service> services)
		{
			var available = Proxy.GetLicenseKeysFromPool();
			
			lock (_serviceLicenseAllocationList)
			{
				var users = Proxy.GetAllUsers();
				
				var allocated = available.Where(l => l.Server && l.Allocated);
				foreach (var service in services)
				{
					var vm = _serviceLicenseAllocationList.FirstOrDefault(s => s.ServiceId == service.Id);
					var atlasUser = users.FirstOrDefault(l => l.LicenseKey == service.LicenseKey);
					// IsActivated is true only when the service says Activated and some user holds
					// the same license key; otherwise it is null, not false. Example: Activated
					// true but no user with that key gives null.
					bool? isActivated = service.Activated && atlasUser != null ? true : (bool?)null;
					// License type comes from an allocated server entry in the pool with the same
					// key; with no match it stays null.
					var lic = allocated.FirstOrDefault(l => l.License.LicenseKey == service.LicenseKey);
					string licenseType = lic != null ? lic.License.LicenseType.ToString() : null;
					string dataPlatformDesc = DataPlatforms.DataPlatformTitle[service.DataPlatform];
					if (vm != null)
					{
						vm.DataPlatform = service.DataPlatform;
						vm.ServiceName = service.Name;
						vm.LicenseKey = service.LicenseKey;
						vm.ServiceTypeDescription = dataPlatformDesc;
						vm.LicenseType = licenseType;
						vm.IsActivated = isActivated;
					}
					else
					{
						_serviceLicenseAllocationList.Add(new ServerLicenseAllocationViewModel
						{
							ServiceId = service.Id,
							DataPlatform = service.DataPlatform,
							ServiceName = service.Name,
							LicenseKey = service.LicenseKey,
							ServiceTypeDescription = dataPlatformDesc,
							LicenseType = licenseType,
							IsActivated = isActivated
						});
					}
				}
			}

			// Called after the lock is released; it blocks on the dispatcher while it rebuilds the
			// available list from the same pool snapshot.
			RefreshAvailableLicenses(available);
		}

		private bool CanActivateService(ServerLicenseAllocationViewModel serverLicenseAllocationVm)
		{
			return serverLicenseAllocationVm != null && serverLicenseAllocationVm.CanActivate;
		}
		/// <summary>
		/// The wait cursor stays up until the continuation, scheduled on the main view model's
		/// scheduler, disposes it. EventCompleted is reset here and set on each path: an error
		/// result, an exception, or after the services are fetched again.
		/// </summary>
		private void ActivateService(ServerLicenseAllocationViewModel srvrAllocVm)
		{
			var showWaitCursor = new WaitCursor(ViewModelLocator.MainStatic);

			bool hadException = false;
			EventCompleted.Reset();

			var task = Task.Factory.StartNew(() =>
			{
				try
				{
					// Activation passes the credentials held by the connection details view model.
					var result = Proxy.ActivateServerService(srvrAllocVm.ServiceId, 
						ViewModelLocator.ConnectionDetailsViewModelStatic.UserName, 
						ViewModelLocator.ConnectionDetailsViewModelStatic.Domain,
						ViewModelLocator.ConnectionDetailsViewModelStatic.Password);
					
					if (result.ErrorMsg != null)
					{
						EventCompleted.Set();
						MessengerInstance.Send(new NotificationMessage<string>(result.ErrorMsg, srvrAllocVm.ServiceName), Constants.MessageToken.Error);
					}
					else
					{
						// On success the row is marked activated at once and the command
						// re-evaluated, before the server list is fetched again.
						srvrAllocVm.IsActivated = true;
						ActivateServiceCommand.RaiseCanExecuteChanged();
					}
				}
				catch (Exception e)
				{
					hadException = true;
					EventCompleted.Set();
					AtlasEventLog.Write(e);
					MessengerInstance.Send(new NotificationMessage<Exception>(e, "Failed to activate license"), Constants.MessageToken.Error);
				}
			});

			// hadException is shared with the first task; the continuation runs after that task
			// finishes, so it sees the final value. An error result does not set hadException, so
			// services are still fetched again and broadcast in that case.
			task.ContinueWith(t =>
			{
				List<Server> serverList = null;
				if (!hadException)
				{
					try
					{
						serverList = Proxy.GetServices();
						EventCompleted.Set();
					}
					catch (Exception e)
					{
						hadException = true;
						EventCompleted.Set();
						AtlasEventLog.Write(e);
						MessengerInstance.Send(new NotificationMessage<Exception>(e, "Failed to activate license"), Constants.MessageToken.Error);
					}
				}
				if (serverList != null)
				{
					MessengerInstance.Send(serverList, Constants.MessageToken.ServicesLicenseUpdated);
				}

				showWaitCursor.Dispose();
			}, ViewModelLocator.MainStatic.TaskScheduler);			
		}

		/// <summary>
		/// True only for a row without a license when at least one available license has
		/// capabilities equal to the row's data platform.
		/// </summary>
		private bool CanAssignServiceLicenseKey(ServerLicenseAllocationViewModel serverLicenseAllocationVm)
		{
			return serverLicenseAllocationVm != null
			       && !serverLicenseAllocationVm.HasLicense
			       && _availableLicenses.Any(lic => IsLicenseCapMatch(serverLicenseAllocationVm, lic.License));
		}

		/// <summary>
		/// The pool chooses the key; the activation flag is refreshed on the returned list before
		/// it is broadcast, so rows show the current state.
		/// </summary>
		private void AutoAssignServiceKey(ServerLicenseAllocationViewModel srvcAllocVm)
		{
			try
			{
				using (new OverrideWaitCursor())
				{
					List<Server> serverList = Proxy.AllocateServiceLicenseKeyFromPool(new List<Guid> { srvcAllocVm.ServiceId });
					UpdateIsActivatedOnService(serverList, srvcAllocVm.ServiceId);
					MessengerInstance.Send(serverList, Constants.MessageToken.ServicesLicenseUpdated);
				}				 
			}
			catch (Exception e)
			{
				AtlasEventLog.Write(e);
				MessengerInstance.Send(new NotificationMessage<Exception>(e, "Failed to allocate license"), Constants.MessageToken.Error);
			}
		}

		/// <summary>
		/// True when any unlicensed row has at least one capability-matched available license;
		/// returns false straight away when the available list is empty.
		/// </summary>
		private bool CanAutoAssignAllServiceKeys()
		{
			lock (_serviceLicenseAllocationList)
			{
				var bCan = false;
				if (_availableLicenses.Any())
				{
					//CanAutoAssignAllServiceKeys doesn't have be 100% accurate: service added since last refresh - auto assign should just be left disabled until refresh
					List<ServerLicenseAllocationViewModel> noLicSvcs =
						_serviceLicenseAllocationList.Where(i => !i.HasLicense).ToList();
					if (noLicSvcs.Any())
					{
						foreach (ServerLicenseAllocationViewModel svcAllocVm in noLicSvcs)
						{
							if (_availableLicenses.Any(lic => IsLicenseCapMatch(svcAllocVm, lic.License)))
							{
								bCan = true;
								break;
							}
						}
					}
				}
				return bCan;
			}
		}

		/// <summary>
		/// Service ids are copied under the lock, and the lock is released before the remote call.
		/// Every unlicensed id is sent, whether or not a matching license is listed, and nothing is
		/// sent when there are none.
		/// </summary>
		private void AutoAssignAllServiceKeys()
		{
			try
			{
				using (new OverrideWaitCursor())
				{
					List<Guid> serviceIds = null;

					lock (_serviceLicenseAllocationList)
					{
						serviceIds = _serviceLicenseAllocationList.Where(i => !i.HasLicense).Select(i => i.ServiceId).ToList();
					}
					if (serviceIds.Count > 0)
					{
						var serverList = Proxy.AllocateServiceLicenseKeyFromPool(serviceIds);
						foreach (var serviceId in serviceIds)
						{
							UpdateIsActivatedOnService(serverList, serviceId);
						}
						MessengerInstance.Send(serverList, Constants.MessageToken.ServicesLicenseUpdated);
					}
				}	
			}
			catch (Exception e)
			{
				AtlasEventLog.Write(e);
				MessengerInstance.Send(new NotificationMessage<Exception>(e, "Failed to allocate license"), Constants.MessageToken.Error);
			}
		}

		/// <summary>
		/// Reads the pool fresh from the proxy instead of using the cached available list, keeps
		/// only capability matches, and opens a picker dialog through a message; the dialog hands
		/// the chosen license back to AssignServiceKeyCallback with this row as context.
		/// </summary>
		private void AssignServiceKeyFromList(ServerLicenseAllocationViewModel serverLicenseAllocation)
		{
			var available = Proxy.GetLicenseKeysFromPool().Where(l => l.Server && !l.Allocated);

			var licensesForService = new List<LicenseWrapper>();
			foreach (var license in available)
			{
				if (IsLicenseCapMatch(serverLicenseAllocation, license))
					licensesForService.Add(new LicenseWrapper(license));
			}

			var vm = new UnassignedServicesViewModel(licensesForService, AssignServiceKeyCallback,
				serverLicenseAllocation);
			MessengerInstance.Send(new ShowDialogWindowMsg<UnassignedServicesViewModel>(vm),
				Constants.MessageToken.ShowSelectServiceLicenseKeyWindow);
		}

		/// <summary>
		/// Capabilities are compared with Equals against the set the data platform requires, so a
		/// license must match exactly.
		/// </summary>
		private static bool IsLicenseCapMatch(ServerLicenseAllocationViewModel svcAllocVm, LicensePoolLicense license)
		{
			return license.License.LicenseCapabilities.Equals(DataPlatforms.DataPlatformLicenseCapabilities(svcAllocVm.DataPlatform));
		}

		/// <summary>
		/// Returns true only when the allocation, the new fetch of services and the broadcast all
		/// complete; any exception is logged, reported, and yields false.
		/// </summary>
		private bool AssignServiceKeyCallback(LicenseWrapper license, object contextObj)
		{
			bool bSucceeded = false;
			try
			{
				var serverLicenseAllocation = (ServerLicenseAllocationViewModel)contextObj;
				Proxy.AllocateServiceLicenseKey(serverLicenseAllocation.ServiceId, license.License.License.LicenseKey);
				var serverList = Proxy.GetServices();
				UpdateIsActivatedOnService(serverList, serverLicenseAllocation.ServiceId);
				MessengerInstance.Send(serverList, Constants.MessageToken.ServicesLicenseUpdated);
				bSucceeded = true;
			}
			catch (Exception e)
			{
				AtlasEventLog.Write(e);
				MessengerInstance.Send(new NotificationMessage<Exception>(e, "Failed to clear license"), Constants.MessageToken.Error);
			}
			return bSucceeded;
		}

		/// <summary>
		/// Finds the service in the returned list by id, asks the proxy for a fresh copy, and
		/// writes its Activated value into the list entry so the broadcast carries it. Any
		/// exception is discarded, including the one raised when the id is absent and the lookup
		/// gives null, leaving the flag as returned.
		/// </summary>
		private void UpdateIsActivatedOnService(List<Server> serverList, Guid serviceId)
		{
			try
			{
				//don't call refresh services on server...want to use existing context to avoid another context refresh against impersonation
				var svcFromList =
				serverList.SelectMany(s => s.Services.Where(svc => svc.Id == serviceId)).FirstOrDefault();
				var freshSvc = ViewModelLocator.MainStatic.Proxy.ConnectToAtlasServerService(svcFromList.Id);
				svcFromList.Activated = freshSvc.Activated;
			}
			catch
			{
			}
		}

		private bool CanClearServiceLicenseKey(ServerLicenseAllocationViewModel serverLicenseAllocationVm)
		{
			return serverLicenseAllocationVm != null && serverLicenseAllocationVm.CanClear;
		}
		/// <summary>
		/// The proxy clears the key and returns the updated server list, which is broadcast so this
		/// view model and any other listener rebuild from it.
		/// </summary>
		private void ClearServiceLicenseKey(ServerLicenseAllocationViewModel srvcAllocVm)
		{
			try
			{
				using (new WaitCursor(ViewModelLocator.MainStatic))
				{
					List<Server> serverList = Proxy.ClearServiceLicenseKey(new List<Guid> { srvcAllocVm.ServiceId });
					MessengerInstance.Send(serverList, Constants.MessageToken.ServicesLicenseUpdated);
				}
			}
			catch (Exception e)
			{
				AtlasEventLog.Write(e);
				MessengerInstance.Send(new NotificationMessage<Exception>(e, "Failed to clear license"), Constants.MessageToken.Error);
			}
		}
		/// <summary>
		/// Read through the main view model on every access, so a replaced proxy is picked up
		/// without rebuilding this view model.
		/// </summary>
		private IManagementService Proxy
		{
			get { return ViewModelLocator.MainStatic.Proxy; }
		}

		#region Properties to be bound

		public ObservableCollection<LicenseWrapper> AvailableLicenses { get { return _availableLicenses; } }
		public ObservableCollection<ServerLicenseAllocationViewModel> ServiceLicenseAllocationList { get { return _serviceLicenseAllocationList; } }

		#endregion

		#region Commands

		public RelayCommand RetrieveLicensesCommand { get; set; }
		public RelayCommand<object> NavigateToServiceCommand { get; private set; }
		public RelayCommand<object> AutoAssignServiceKeyCommand { get; private set; }
		public RelayCommand<object> AssignServiceKeyFromListCommand { get; private set; }
		public RelayCommand<object> ActivateServiceCommand { get; private set; }
		public RelayCommand<object> ClearServiceLicenseKeyCommand { get; private set; }
		public RelayCommand RefreshServicesCommand { get; set; }

		private RelayCommand<string> copyKeyToClipboardCmd;
		/// <summary>
		/// Created on first access and reused afterwards; the command parameter text is placed on
		/// the system clipboard.
		/// </summary>
		public RelayCommand<string> CopyKeyToClipboardCommand {
			get {
				return copyKeyToClipboardCmd ?? (copyKeyToClipboardCmd = new RelayCommand<string>(Clipboard.SetText)); 
			} 
		}
		public RelayCommand AutoAssignAllServiceKeysCommand { get; set; }

		#endregion
	}
}
