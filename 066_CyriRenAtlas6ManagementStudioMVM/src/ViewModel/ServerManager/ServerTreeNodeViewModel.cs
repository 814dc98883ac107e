/*
 * Represents one server in the Server Manager tree by wrapping a Server model. It holds one child
 * node per non-DB service, sorted by name, and a ServerViewModel that serves as the server's
 * properties view. Selecting the node sends a message asking for that properties view to be shown.
 * Removing the server asks the user to confirm, calls the proxy off the UI thread, and then
 * detaches the node and announces the removal on the UI thread. A ServiceRemoved message removes
 * the matching child node.
 */
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.Shared;
using Constants = CyriRen.Atlas6.ManagementStudio.MVM.Constants;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager
{
	public class ServerTreeNodeViewModel : BaseTreeNodeViewModel
	{
		private readonly Server _server;

		private readonly ServerViewModel _serverVm;

		public ServerViewModel ServerVm
		{
			get { return _serverVm; }
		}

		public string ServerName
		{
			get { return _server.ServerName; }
			set { _server.ServerName = value; }
		}

		public string AtlasPath
		{
			get { return _server.AtlasPath; }
			set { _server.AtlasPath = value; }
		}

		public ServersTreeNodeViewModel ServerContainerViewModel { get; set; }

		private readonly ObservableCollection<ServiceTreeNodeViewModel> _serviceViewModelList =
			new ObservableCollection<ServiceTreeNodeViewModel>();

		/// <summary>
		/// Returns an observable collection of ServiceTreeNodeViewModel
		/// </summary>
		public ObservableCollection<ServiceTreeNodeViewModel> ServiceViewModelList
		{
			get { return _serviceViewModelList; }
		}

		/// <summary>
		/// Each read rebuilds _server.Services from the current child nodes, so the returned Server
		/// reflects service nodes that were added or removed. DB services, which never get a node,
		/// are dropped from the list by this rebuild.
		/// </summary>
		public Server Server
		{
			get
			{
				if (_server.Services == null)
				{
					_server.Services = new System.Collections.Generic.List<Service>();
				}
				else
				{
					_server.Services.Clear();
				}

				foreach (var serviceViewModel in ServiceViewModelList)
				{
					_server.Services.Add(serviceViewModel.Service);
				}

				return _server;
			}
		}

		public override bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				// The message is sent only when the value changes to true, so setting an already
				// selected node to selected sends nothing.
				if (value != _isSelected)
				{
					_isSelected = value;
					RaisePropertyChanged(IsSelectedPropertyName);

					if (_isSelected)
					{
						MessengerInstance.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage<GalaSoft.MvvmLight.ViewModelBase>(this, _serverVm, null), Constants.MessageToken.ChangeAdditionalPropertiesView);
					}
				}
			}
		}

        public RelayCommand InstallServiceCommand { get; private set; }

		public RelayCommand RemoveServerCommand { get; private set; }

		/// <summary>
		/// serversTreeNodeViewModel becomes both the parent used for tree expansion and the
		/// container the node removes itself from. Leaving it null disables RemoveServerCommand.
		/// </summary>
		public ServerTreeNodeViewModel(Server server, ServersTreeNodeViewModel serversTreeNodeViewModel = null)
		{
			ParentViewModel = serversTreeNodeViewModel;
			_server = server;
			ServerContainerViewModel = serversTreeNodeViewModel;

			if (_server.Services != null)
			{
				foreach (var service in
					_server.Services.Where(s => s.DataPlatform != DataPlatform.DB).OrderBy(s => s.Name))
				{
					_serviceViewModelList.Add(
						new ServiceTreeNodeViewModel(service, this));
				}
			}
			_serverVm = new ServerViewModel(server, this);

			RemoveServerCommand = new RelayCommand(
				() =>
				{
					if (WpfMessageBoxHelper.ShowResult(
						"Are you sure you want to remove this Server?",
						"Confirm",
						MessageBoxButtonEnum.OKCancel,
						MessageBoxImageEnum.Question) == MessageBoxResultEnum.OK)
					{
						var waitCursor = new WaitCursor(ViewModelLocator.MainStatic);
						// The proxy call runs on a thread-pool task. The continuation runs on the
						// main view model's scheduler once that task ends, however it ends, so it
						// can update the observable collection and dispose the wait cursor.
						System.Threading.Tasks.Task.Factory.StartNew(() =>
						{
							ViewModelLocator.MainStatic.Proxy.RemoveServer(Server);
						}).ContinueWith(t =>
						{
							ServerContainerViewModel.ServerViewModelList.Remove(this);
							// Reading Server here rebuilds its Services list from the child nodes
							// again before the message is sent.
							MessengerInstance.Send(Server, CyriRen.Atlas6.ManagementStudio.MVM.Constants.MessageToken.ServerRemoved);
							waitCursor.Dispose();

							EventCompleted.Set();
						}, System.Threading.CancellationToken.None, System.Threading.Tasks.TaskContinuationOptions.None, ViewModelLocator.MainStatic.TaskScheduler);
					}
				},
				() =>
				{
					return ServerContainerViewModel != null;
				});

			MessengerInstance.Register<Service>(
				this,
				Constants.MessageToken.ServiceRemoved,
				OnServiceRemoved);

			InstallServiceCommand = new RelayCommand(() =>
			{
				MessengerInstance.Send(this, Constants.MessageToken.ShowInstallServiceWizard);
			});
		}

		/// <summary>
		/// Matches by Id, so a service that is not under this server leaves the list unchanged.
		/// Every server node receives the message, and only the node holding the service removes
		/// anything.
		/// </summary>
		private void OnServiceRemoved(Service service)
		{
			if (_serviceViewModelList != null)
			{
				lock (_serviceViewModelList)
				{
					var serviceViewModel = _serviceViewModelList.FirstOrDefault(s => s.Service.Id == service.Id);

					if (serviceViewModel != null)
					{
						_serviceViewModelList.Remove(serviceViewModel);
					}
				}
			}
		}
	}
}
