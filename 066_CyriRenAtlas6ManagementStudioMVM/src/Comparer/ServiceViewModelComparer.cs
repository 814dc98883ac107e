/*
 * Copies settings into Service objects and their typed subclasses, and compares tree-node and user
 * view models for equality. Each AssignFrom overload copies one fixed set of properties, either
 * from another model or from a configuration view model, and leaves every other property of the
 * target as it was. Each comparer decides equality by one wrapped value. The node comparers defer
 * to ServiceComparer and UserGroupComparer on the wrapped model, and users match by user name,
 * ignoring case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Comparer;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig;

using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;

namespace CyriRen.Atlas6.ManagementStudio.MVM.Comparer
{
	internal static class ServiceExtensions
	{
		/// <summary>
		/// Copies the fifteen scalar properties from otherService. server, userGroups and
		/// connectionSettings replace the target's values only when they are non-null, so passing
		/// null keeps what the target already has. The userGroups list is stored by reference, not
		/// copied.
		/// </summary>
		internal static void AssignFrom(this Service thisService, Service otherService, Server server, List<Guid> userGroups, ConnectionSettings connectionSettings)
		{
			thisService.Id = otherService.Id;
			thisService.Name = otherService.Name;
			thisService.InstanceName = otherService.InstanceName;
			thisService.Port = otherService.Port;

			thisService.EnableLogging = otherService.EnableLogging;
			thisService.EnableUpload = otherService.EnableUpload;
			thisService.DataPlatform = otherService.DataPlatform;
			thisService.BackendServerName = otherService.BackendServerName;
			thisService.Domain = otherService.Domain;
			thisService.UserName = otherService.UserName;
			thisService.Password = otherService.Password;
			thisService.Activated = otherService.Activated;
			thisService.LicenseKey = otherService.LicenseKey;
			thisService.LicenseError = otherService.LicenseError;
			thisService.AuthenticationRequired = otherService.AuthenticationRequired;

			if (server != null)
			{
				thisService.Server = server;
			}

			if (userGroups != null)
			{
				thisService.UserGroups = userGroups;
			}
			
			if (connectionSettings != null)
			{
				thisService.ConnectionSettings = connectionSettings;
			}
		}

		/// <summary>
		/// Copies the four general settings edited in the configuration view model. Its
		/// LoggingEnabled value becomes EnableLogging.
		/// </summary>
		internal static void AssignFrom(this Service thisService, ServiceConfigViewModel serviceConfigViewModel)
		{
			thisService.DataPlatform = serviceConfigViewModel.DataPlatform;
			thisService.EnableLogging = serviceConfigViewModel.LoggingEnabled;
			thisService.InstanceName = serviceConfigViewModel.InstanceName;
			thisService.SaveCache = serviceConfigViewModel.SaveCache;
		}

		/// <summary>
		/// Copies only the port, the security flag and the certificate name. No other property of
		/// the target changes.
		/// </summary>
		internal static void AssignFrom(this MobileService thisService, MobileService otherService)
		{
			thisService.MobileServicePort = otherService.MobileServicePort;
			thisService.IsSecure = otherService.IsSecure;
			thisService.CertificateName = otherService.CertificateName;
		}

		internal static void AssignFrom(this AxService thisService, ServiceConfigAXViewModel serviceConfigAXViewModel)
		{
			// The port is text from the view model; a non-numeric or empty value makes int.Parse
			// throw. It is parsed first so that nothing is changed when it throws.
			int port = int.Parse(serviceConfigAXViewModel.AXPortNumber);
			thisService.BackendServerName = serviceConfigAXViewModel.AXServerName;
			thisService.BackendPort = port;
		}

		/// <summary>
		/// Copies the two CRM endpoint addresses. The view model's OrganisationUri feeds
		/// OrganizationUri.
		/// </summary>
		internal static void AssignFrom(this CrmService thisService, ServiceConfigCRMViewModel serviceConfigCRMViewModel)
		{
			thisService.OrganizationUri = serviceConfigCRMViewModel.OrganisationUri;
			thisService.DiscoveryUri = serviceConfigCRMViewModel.DiscoveryUri;
		}

		/// <summary>
		/// Sets the back-end server name, database name and project name from the DB configuration
		/// view model.
		/// </summary>
		internal static void AssignFrom(this DbService thisService, ServiceConfigDBViewModel serviceConfigDBViewModel)
		{
			thisService.BackendServerName = serviceConfigDBViewModel.DBServerName;
			thisService.BackendDatabaseName = serviceConfigDBViewModel.DatabaseName;
			thisService.AtlasProjectName = serviceConfigDBViewModel.AtlasProjectName;
		}

		/// <summary>
		/// Copies all seven HubSpot settings, including the last-refresh values and the
		/// force-refresh flag, so the view model's values replace the service's.
		/// </summary>
		internal static void AssignFrom(this HubSpotService thisService, ServiceConfigHubSpotViewModel serviceConfigHubSpotViewModel)
		{
			thisService.ApiKey = serviceConfigHubSpotViewModel.ApiKey;
			thisService.PortalId = serviceConfigHubSpotViewModel.PortalId;
			thisService.DailyRefreshTime = serviceConfigHubSpotViewModel.DailyRefreshTime;
			thisService.LastRefreshTime = serviceConfigHubSpotViewModel.LastRefreshTime;
			thisService.LastRefreshDuration = serviceConfigHubSpotViewModel.LastRefreshDuration;
			thisService.IncrementalRefreshPeriod = serviceConfigHubSpotViewModel.IncrementalRefreshPeriod;
			thisService.ForceDataRefresh = serviceConfigHubSpotViewModel.ForceDataRefresh;
		}

		/// <summary>
		/// Copies the four OData connection values. The view model is taken through its interface.
		/// </summary>
		internal static void AssignFrom(this ODataService thisService, IServiceConfigODataViewModel serviceConfigODataViewModel)
        {
            thisService.Url = serviceConfigODataViewModel.Url;
            thisService.ClientId = serviceConfigODataViewModel.ClientId;
            thisService.Authority = serviceConfigODataViewModel.Authority;
            thisService.Resource = serviceConfigODataViewModel.Resource;
        }
		
		/// <summary>
		/// Fills the same server and database properties as the DB overload, plus the cube name.
		/// </summary>
		internal static void AssignFrom(this OlapService thisService, IServiceConfigOLAPViewModel serviceConfigOLAPViewModel)
		{
			thisService.BackendServerName = serviceConfigOLAPViewModel.DBServerName;
			thisService.BackendDatabaseName = serviceConfigOLAPViewModel.DatabaseName;
			thisService.BackendCubeName = serviceConfigOLAPViewModel.CubeName;
		}
	}

	public class ServiceViewModelComparer : IEqualityComparer<ServiceTreeNodeViewModel>
	{
		/// <summary>
		/// Two nodes are equal when ServiceComparer finds their wrapped Service objects equal. A
		/// new comparer is created on each call.
		/// </summary>
		public bool Equals(ServiceTreeNodeViewModel x, ServiceTreeNodeViewModel y)
		{
			return new ServiceComparer().Equals(x.Service, y.Service);
		}

		public int GetHashCode(ServiceTreeNodeViewModel obj)
		{
			return new ServiceComparer().GetHashCode(obj.Service);
		}
	}

	public class UserViewModelComparer : IEqualityComparer<UserViewModel>
	{
		public bool Equals(UserViewModel x, UserViewModel y)
		{
			// Matching is ordinal and ignores case, so names that differ only in letter case count
			// as one user. x.UserName must be non-null.
			return x.UserName.Equals(y.UserName, StringComparison.OrdinalIgnoreCase);
		}

		public int GetHashCode(UserViewModel obj)
		{
			// Lowercasing first gives names such as Admin and ADMIN the same hash, which Equals
			// needs because it treats them as equal.
			return obj.UserName.ToLower().GetHashCode();
		}
	}

	public class UserGroupViewModelComparer : IEqualityComparer<UserGroupTreeNodeViewModel>
	{
		/// <summary>
		/// Both equality and the hash defer to UserGroupComparer on the wrapped UserGroup.
		/// </summary>
		public bool Equals(UserGroupTreeNodeViewModel x, UserGroupTreeNodeViewModel y)
		{
			return new UserGroupComparer().Equals(x.UserGroup, y.UserGroup);
		}

		public int GetHashCode(UserGroupTreeNodeViewModel obj)
		{
			return new UserGroupComparer().GetHashCode(obj.UserGroup);
		}
	}
}
