/*
 * Builds and drives the Server Manager tree: a fixed set of root nodes whose server and user-group
 * containers are filled when a connection to the management service is made, and emptied when it
 * is lost. Almost all work arrives through messenger registrations made in the constructor,
 * covering connection events, navigation requests and online-user queries. A cached list of online
 * users is shared between those handlers under one lock, and it is filled lazily from the proxy.
 * After connecting, the service nodes are refreshed in parallel on a background task while a
 * progress dialog and a wait cursor are shown. A continuation on the UI thread then closes them
 * and signals EventCompleted.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.Shared;
using System;
using System.Threading;
using System.Threading.Tasks;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager
{
	public class ServerManagerTreeViewModel : ViewModelBase
	{
		public ObservableCollection<BaseTreeNodeViewModel> RootNodeList
		{
			get { return _rootNodeList; }
		}

		public EnterpriseTreeNodeViewModel EnterpriseOverviewViewModel { get; set; }

		public ManagementServiceTreeNodeViewModel ManagementServiceViewModel { get; set; }

		public ServersTreeNodeViewModel ServerContainerViewModel { get; set; }

		public UserGroupsTreeNodeViewModel UserGroupContainerViewmodel { get; set; }

		public LicensingManagementTreeNodeViewModel LicensingManagementContainerViewModel { get; set; }

		private readonly ObservableCollection<BaseTreeNodeViewModel> _rootNodeList =
			new ObservableCollection<BaseTreeNodeViewModel>();

		/// <summary>
		/// Cached online users. Null means the list has not been fetched yet, or was cleared on
		/// disconnect, so the next GetOnlineUsers call fetches it from the proxy. Guarded by
		/// _onlineUsersListLock.
		/// </summary>
		private List<User> _onlineUsersList;

		public RelayCommand LoadedCommand { get; set; }

		/// <summary>
		/// InitRootNodeList must run first, because it assigns the node properties that the
		/// selection below and every message handler dereference.
		/// </summary>
		public ServerManagerTreeViewModel()
		{
			InitRootNodeList();

			ViewModelLocator.CreateAdditionalPropertiesViewModel();

			EnterpriseOverviewViewModel.IsSelected = true;

			LoadedCommand = new RelayCommand(OnLoaded);

			// Answers a request for online users by passing a copy of the cached list to the
			// sender's callback, fetching the list first if it is not cached.
			MessengerInstance.Register<NotificationMessageAction<List<User>>>(
				this,
				Constants.MessageToken.GetOnlineUsers,
				callback => { callback.Execute(GetOnlineUsers()); });

			MessengerInstance.Register<List<User>>(
				this,
				Constants.MessageToken.OnOnlineUserListChanged,
				OnlineUserListChanged);

			MessengerInstance.Register<IManagementService>(
				this,
				Constants.MessageToken.ConnectedToManagementService,
					OnConnectedToManagementService);

			// Setting the cache to null on disconnect forces a fresh fetch from the proxy on the
			// first request after reconnecting.
			MessengerInstance.Register<ConnectionDetailsViewModel>(
				this,
				Constants.MessageToken.DisconnectedFromManagementService,
				msg =>
				{
					lock (_onlineUsersListLock)
					{
						_onlineUsersList = null;
					}
				});

			// A second handler on the same message and token clears the server and user-group
			// nodes and disables the containers that need a live connection.
			// OnConnectedToManagementService enables them again.
			MessengerInstance.Register<ConnectionDetailsViewModel>(
				this,
				Constants.MessageToken.DisconnectedFromManagementService,
				msg =>
				{
					ServerContainerViewModel.ServerViewModelList.Clear();
					UserGroupContainerViewmodel.UserGroupViewModelList.Clear();

					ServerContainerViewModel.IsEnabled = false;
					UserGroupContainerViewmodel.IsEnabled = false;
					LicensingManagementContainerViewModel.IsEnabled = false;
				});

			MessengerInstance.Register<AtlasNotificationMessage<string>>(
				this,
				Constants.MessageToken.NavigateToServer,
				OnNavigateToServer);

			MessengerInstance.Register<string>(
				this,
				Constants.MessageToken.NavigateToService,
				OnNavigateToService);
		}

		/// <summary>
		/// Selects the server node whose name equals the message content and expands its ancestors
		/// so the node is visible. Messages tagged DataPlatform.DB are ignored, and Tag must hold a
		/// DataPlatform value for the cast to succeed.
		/// </summary>
		private void OnNavigateToServer(AtlasNotificationMessage<string> msg)
		{
			if ((DataPlatform)msg.Tag != DataPlatform.DB)
			{
				var serverVm = ServerContainerViewModel.ServerViewModelList.FirstOrDefault(s => s.ServerName == msg.Content);

				if (serverVm != null)
				{
					BaseTreeNodeViewModel.ExpandToRoot(serverVm.ParentViewModel);

					serverVm.IsSelected = true;
				}
			}
		}

		private void OnNavigateToService(string serviceId)
		{
			// Searches every server's service nodes for the first one whose Id, in string form,
			// equals serviceId. If no node matches, nothing is selected.
			var service = ServerContainerViewModel.ServerViewModelList.SelectMany(s => s.ServiceViewModelList.Where(s2 => s2.Service.Id.ToString() == serviceId)).FirstOrDefault();

			if (service != null)
			{
				BaseTreeNodeViewModel.ExpandToRoot(service.ParentViewModel);

				service.IsSelected = true;
			}
		}

		private void OnlineUserListChanged(List<User> userList)
		{
			RefreshOnlineUsersList(userList);
		}

		/// <summary>
		/// Fetches the current online users synchronously from the main view model's proxy and
		/// stores them in the cache.
		/// </summary>
		private void RefreshOnlineUsersList()
		{
			RefreshOnlineUsersList(ViewModelLocator.MainStatic.Proxy.GetOnlineUsers());
		}

		private object _onlineUsersListLock = new object();
		/// <summary>
		/// Reuses the cached list instance when one exists and replaces its contents, so the cache
		/// is non-null once this method has run.
		/// </summary>
		private void RefreshOnlineUsersList(IList<User> userList)
		{
			lock (_onlineUsersListLock)
			{
				if (_onlineUsersList == null)
				{
					_onlineUsersList = new List<User>();
				}
				else
				{
					_onlineUsersList.Clear();
				}

				// This line runs while the lock is still held.
				_onlineUsersList.AddRange(userList);
			}
		}

		/// <summary>
		/// Returns a copy so callers can read or change it outside the lock. The nested
		/// RefreshOnlineUsersList call takes the same lock again, which works because a C# lock is
		/// re-entrant on the thread that holds it.
		/// </summary>
		private List<User> GetOnlineUsers()
		{
			lock (_onlineUsersListLock)
			{
				if (_onlineUsersList == null)
				{
					RefreshOnlineUsersList();
				}

				return _onlineUsersList.ToList();
			}
		}

		/// <summary>
		/// On view load, restores the saved connection details and connects if they allow it,
		/// otherwise requests the configuration wizard. Messenger Send runs handlers synchronously,
		/// so the IsConnected check after the wizard message sees the wizard's result, and the app
		/// is told to close if it is still unconnected.
		/// </summary>
		private void OnLoaded()
		{
			ManagementServiceViewModel.LoadConnectionDetails();

			if (!ManagementServiceViewModel.ConnectionDetailsVm.IsConnected)
			{
				if (ManagementServiceViewModel.ConnectionDetailsVm.CanConnect())
				{
					ManagementServiceViewModel.ConnectionDetailsVm.Connect(ViewModelLocator.MainStatic);
				}
				else
				{
					MessengerInstance.Send(string.Empty, Constants.MessageToken.ShowSvcMgrConfigWizard);

					if (!ManagementServiceViewModel.ConnectionDetailsVm.IsConnected)
					{
						MessengerInstance.Send(string.Empty, Constants.MessageToken.CloseApp);
					}
				}
			}
		}

		/// <summary>
		/// Fills the user groups and servers from the proxy, then refreshes the service nodes on a
		/// background task when at least one service exists across all servers. The containers are
		/// expanded and enabled at the end without waiting for that task.
		/// </summary>
		private void OnConnectedToManagementService(IManagementService proxy)
		{
			UserGroupContainerViewmodel.LoadUserGroups(ViewModelLocator.MainStatic.Proxy.GetUserGroups());

			var serverList = ViewModelLocator.MainStatic.Proxy.GetServices();

			ServerContainerViewModel.LoadServices(serverList);

			if (serverList.SelectMany(s => s.Services).Count() > 0)
			{
				ProgressDialogViewModel progressDialogVm = null;
				var cursor = new WaitCursor(ViewModelLocator.MainStatic);
				// EventCompleted is reset here and set again only by the UI-thread continuation,
				// so anything waiting on it blocks until every service refresh has finished.
				EventCompleted.Reset();

				Task.Factory.StartNew(() =>
				{
					progressDialogVm = ViewModelLocator.ProgressDialogViewModelStatic;

					// The dialog text counts only non-DB service nodes. For example, three servers
					// holding 2, 1 and 0 such nodes give "Attempting to connect to 3 Atlas
					// services...".
					var serviceCount =
						ServerContainerViewModel.ServerViewModelList.SelectMany(s => s.ServiceViewModelList)
							.Where(s => s.Service.DataPlatform != DataPlatform.DB)
							.Count();
					progressDialogVm.Init(
						"Connecting to Services...",
						null,
						$"Attempting to connect to {serviceCount} Atlas services...",
						false, null);
					progressDialogVm.IsInDeterminate = true;

					progressDialogVm.ShowDialog(true);

					// Nested Parallel.ForEach over servers and their services. Each refresh
					// increments the dialog's Progress, and the outer call returns only after
					// every inner loop has completed.
					Parallel.ForEach(
						ServerContainerViewModel.ServerViewModelList,
						serverViewModel =>
					{
						Parallel.ForEach(
							serverViewModel.ServiceViewModelList,
							serviceViewModel =>
						{
							serviceViewModel.RefreshServiceCommand.Execute(null);

							progressDialogVm.Progress++;
						});
					});
				},
					CancellationToken.None,
					TaskCreationOptions.AttachedToParent,
					TaskScheduler.Default)
						.ContinueWith(t =>
						{
							// Runs on the main view model's task scheduler however the background
							// task ended. progressDialogVm is still null if the task failed before
							// assigning it.
							if (progressDialogVm != null)
							{
								progressDialogVm.Close();
							}

							cursor.Dispose();

							EventCompleted.Set();
						}, CancellationToken.None, TaskContinuationOptions.AttachedToParent, ViewModelLocator.MainStatic.TaskScheduler);
			}

			UserGroupContainerViewmodel.IsExpanded = true;
			ServerContainerViewModel.IsExpanded = true;
			ServerContainerViewModel.IsEnabled = true;
			UserGroupContainerViewmodel.IsEnabled = true;
			LicensingManagementContainerViewModel.IsExpanded = true;
			LicensingManagementContainerViewModel.IsEnabled = true;
		}

		/// <summary>
		/// Adds the six root nodes in display order and assigns the named container properties
		/// along the way. The configuration node is kept only in the collection.
		/// </summary>
		private void InitRootNodeList()
		{
			RootNodeList.Add(EnterpriseOverviewViewModel = new EnterpriseTreeNodeViewModel());
			RootNodeList.Add(ManagementServiceViewModel = new ManagementServiceTreeNodeViewModel(ViewModelLocator.ConnectionDetailsViewModelStatic));
			RootNodeList.Add(ServerContainerViewModel = new ServersTreeNodeViewModel());
			RootNodeList.Add(UserGroupContainerViewmodel = new UserGroupsTreeNodeViewModel());
			RootNodeList.Add(LicensingManagementContainerViewModel = new LicensingManagementTreeNodeViewModel());
			RootNodeList.Add(new ConfigurationTreeNodeViewModel());
		}
	}
}
