/*
 * Holds the connection and configuration settings of one service entry, raising change
 * notifications for the connection fields. Setting ServiceStatus picks a status icon URI, which
 * the view reads through ImageSource. EnableUpload falls back to a rule based on DataPlatform
 * until it is set explicitly. ServiceWrapperViewModel2Comparer treats two entries as the same
 * service when they share a server name, ignoring case, and a port.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using ServiceType = CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
	public class ServiceWrapperViewModel : ViewModelBase
	{
		private string _serverName;
		private int _port;
		private string _domain;
		private string _userName;
		private string _password;
		private string _serviceName;
		private string _imageSource;
		private ServiceStatusEnum _serviceStatus;
		private bool _isChecked;
		/// <summary>
		/// Null means EnableUpload has not been set, so its getter falls back to AllowUpload.
		/// </summary>
		private bool? _enableUpload;

		public ServiceWrapperViewModel()
		{
			// Going through the setter also sets ImageSource to the question-mark icon.
			ServiceStatus = ServiceStatusEnum.Untested;
		}

		/// <summary>
		/// Copies only server name and port; ServiceStatus is not assigned, so ImageSource stays
		/// null until a status is set.
		/// </summary>
		public ServiceWrapperViewModel(ServiceType.Service service)
		{
			ServerName = service.Server.ServerName;
			Port = service.Port;
		}

		public string ServerName
		{
			get { return _serverName; }
			set
			{
				if (_serverName != value)
				{
					_serverName = value;
					RaisePropertyChanged(() => ServerName);
				}
			}
		}

		public int Port
		{
			get { return _port; }
			set
			{
				if (_port != value)
				{
					_port = value;
					RaisePropertyChanged(() => Port);
				}
			}
		}

		public string Domain
		{
			get { return _domain; }
			set
			{
				if (_domain != value)
				{
					_domain = value;
					RaisePropertyChanged(() => Domain);
				}
			}
		}

		public string UserName
		{
			get { return _userName; }
			set
			{
				if (_userName != value)
				{
					_userName = value;
					RaisePropertyChanged(() => UserName);
				}
			}
		}

		public string Password
		{
			get { return _password; }
			set
			{
				if (_password != value)
				{
					_password = value;
					RaisePropertyChanged(() => Password);
				}
			}
		}

		public string ServiceName
		{
			get { return _serviceName; }
			set
			{
				if (_serviceName != value)
				{
					_serviceName = value;
					RaisePropertyChanged(() => ServiceName);
				}
			}
		}

		public string ImageSource
		{
			get { return _imageSource; }
			// Assigned only by the ServiceStatus setter.
			private set
			{
				if (_imageSource != value)
				{
					_imageSource = value;
					RaisePropertyChanged(() => ImageSource);
				}
			}
		}

		public ServiceStatusEnum ServiceStatus
		{
			get { return _serviceStatus; }
			set
			{
				// Assigns and re-picks the icon even when the value is unchanged; a status outside
				// these three cases keeps the previous icon.
				_serviceStatus = value;
				switch (_serviceStatus)
				{
					case ServiceStatusEnum.Online:
						ImageSource = "pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/images/Online.png";
						break;
					case ServiceStatusEnum.Unreachable:
						ImageSource ="pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/images/Warning_16.png";
						break;
					case ServiceStatusEnum.Untested:
						ImageSource = "pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/images/Question_32.png";
						break;
				}
			}
		}

		public bool IsChecked
		{
			get { return _isChecked; }
			set
			{
				if (_isChecked != value)
				{
					_isChecked = value;
					RaisePropertyChanged(() => IsChecked);
				}
			}
		}

		internal string FailureMsg { get; set; }

		public string InstanceName { get; set; }

		public Guid Id { get; set; }

		public bool EnableLogging { get; set; }

		public bool EnableUpload
		{
			// For example, an entry whose DataPlatform is in the AtlasServer display group reports
			// true until EnableUpload = false is assigned, after which it reports false whatever
			// the platform.
			get { return _enableUpload ?? AllowUpload(); }
			set { _enableUpload = value; }
		}

		public DataPlatform DataPlatform { get; set; }

		public string AtlasProjectName { get; set; }

		public string BackendServerName { get; set; }

		public string BackendDatabaseName { get; set; }

		public string BackendCubeName { get; set; }

		public string OrganizationUri { get; set; }

		public string DiscoveryUri { get; set; }

		public string ODataUrl { get; set; }

		public int BackendPort { get; set; }

		public string ApiKey { get; set; }

		public string PortalId { get; set; }

		public string DailyRefreshTime { get; set; }

		public DateTime? LastRefreshTime { get; set; }

		public int? IncrementalRefreshPeriod { get; set; }

		public bool ForceDataRefresh { get; set; }

		public TimeSpan CloseTimeout { get; set; }

		public TimeSpan OpenTimeout { get; set; }

		public TimeSpan ReceiveTimeout { get; set; }

		public TimeSpan SendTimeout { get; set; }

		public int MaxReceivedMessageSize { get; set; }

		/// <summary>
		/// True only when DataPlatform maps to the AtlasServer display group.
		/// </summary>
		public bool AllowUpload()
		{
			return  DataPlatforms.DataPlatformDisplayGroup(DataPlatform) == DataPlatformDisplayGroup.AtlasServer;
		}
	}

	/// <summary>
	/// Equality by server name, ignoring case, and port, for use in sets, dictionaries or Distinct
	/// over service entries.
	/// </summary>
	class ServiceWrapperViewModel2Comparer : IEqualityComparer<ServiceWrapperViewModel>
	{
		public bool Equals(ServiceWrapperViewModel x, ServiceWrapperViewModel y)
		{
			// "SRV01" and "srv01" on the same port are equal; entries on different ports never
			// are.
			if (x.ServerName.Equals(y.ServerName, StringComparison.OrdinalIgnoreCase))
			{
				return x.Port.Equals(y.Port);
			}
			return false;
		}

		public int GetHashCode(ServiceWrapperViewModel obj)
		{
			// Lower-casing the name keeps the hash consistent with the case-insensitive Equals,
			// and XOR with the port combines both keys.
			return (obj.ServerName.ToLower().GetHashCode() ^ obj.Port.GetHashCode());
		}
	}
}
