/*
 * Builds the settings view model that matches a service's data platform. The platform is mapped to
 * one of six groups, and the matching view model wraps either a config it is given or a default
 * one made for that platform. CreateServiceConfigViewModel fills that view model from a Service
 * record. It always copies the common fields. It copies the backend-specific fields only when no
 * existing config was found on the passed ServiceViewModel. The private helper does the null check
 * on that chain of four links, so both branches agree on when an existing config counts as
 * present.
 */
using System;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using System.DirectoryServices;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
	public static class ServiceConfigFactory
	{
		/// <summary>
		/// Enum.Parse needs the exact name of a DataPlatform member and throws ArgumentException
		/// for any other string, so a config whose DataPlatform text does not match fails here,
		/// before any view model is built.
		/// </summary>
		public static IServiceConfigViewModel Create(IServiceConfig serviceConfig, ServiceViewModel serviceViewModel = null)
		{
			var dataPlatform = (DataPlatform)Enum.Parse(typeof(DataPlatform), serviceConfig.DataPlatform);

			return Create(dataPlatform, serviceViewModel, serviceConfig);
		}

		/// <summary>
		/// When serviceConfig is null, a default config is made by ServiceConfig.Create for this
		/// platform. A config that is passed in must implement the group's interface, or the cast
		/// throws InvalidCastException.
		/// </summary>
		public static IServiceConfigViewModel Create(DataPlatform dataPlatform, ServiceViewModel serviceViewModel = null, IServiceConfig serviceConfig = null)
		{
            switch (DataPlatforms.DataPlatformGroup(dataPlatform))
            {
                case DataPlatformGroup.AX:
                    return new ServiceConfigAXViewModel((IServiceConfigAX)(serviceConfig ?? CyriRen.Atlas6.Common.ServiceConfig.ServiceConfig.Create(dataPlatform)), serviceViewModel);

                case DataPlatformGroup.CRM:
                    return new ServiceConfigCRMViewModel((IServiceConfigCRM)(serviceConfig ?? CyriRen.Atlas6.Common.ServiceConfig.ServiceConfig.Create(dataPlatform)), serviceViewModel);

                case DataPlatformGroup.DB:
                    return new ServiceConfigDBViewModel((IServiceConfigDB)(serviceConfig ?? CyriRen.Atlas6.Common.ServiceConfig.ServiceConfig.Create(dataPlatform)), serviceViewModel);

                case DataPlatformGroup.HubSpot:
                    return new ServiceConfigHubSpotViewModel((IServiceConfigHubSpot)(serviceConfig ?? CyriRen.Atlas6.Common.ServiceConfig.ServiceConfig.Create(dataPlatform)), serviceViewModel);

                case DataPlatformGroup.OData:
                    return new ServiceConfigODataViewModel((IServiceConfigOData)(serviceConfig ?? CyriRen.Atlas6.Common.ServiceConfig.ServiceConfig.Create(dataPlatform)), serviceViewModel);

                case DataPlatformGroup.OLAP:
                    return new ServiceConfigOLAPViewModel((IServiceConfigOLAP)(serviceConfig ?? CyriRen.Atlas6.Common.ServiceConfig.ServiceConfig.Create(dataPlatform)), serviceViewModel);

                // Reached for any group outside the six cases, so every platform needs a group
                // with a case here.
                default:
                    throw new Exception("CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.ServiceInstallWizard.ServiceConfig.ServiceConfigFactory Exception: DataPlatformGroup not found for dataplatform '" + dataPlatform + "'. ");
            }
        }

		/// <summary>
		/// Returns a view model that is ready to edit or to turn back into a Service through its
		/// Service property.
		/// </summary>
		public static IServiceConfigViewModel CreateServiceConfigViewModel(CyriRen.Atlas6.Common.PCL.ServiceType.Service service, ServiceViewModel serviceViewModel = null)
		{
			// The existing config is reused only when the whole chain is non-null, so edits then
			// go to that same config object rather than a new one.
			var serviceConfigViewModel = Create(service.DataPlatform, serviceViewModel, !ServiceViewModelServiceSettingsServiceConfigIsNull(serviceViewModel) ? serviceViewModel.ServiceSettings.ServiceConfig.ServiceConfig : null);

			// These common fields are copied in both branches, so they overwrite the matching
			// values in a reused config.
			serviceConfigViewModel.AuthenticationRequired = service.AuthenticationRequired;
			serviceConfigViewModel.SaveCache = service.SaveCache;
			serviceConfigViewModel.InstanceName = service.InstanceName;

			serviceConfigViewModel.ServerName = service.Server?.ServerName;
			// For example, port 8080 becomes "8080". ServerName is null when the service has no
			// Server.
			serviceConfigViewModel.ServicePort = service.Port.ToString();
			serviceConfigViewModel.UploadEnabled = service.EnableUpload;
			serviceConfigViewModel.LoggingEnabled = service.EnableLogging;

			// If the ServiceViewModel is not null, it indicates the serviceConfigViewModel was taken from a an Existing ServiceViewModel
			// This would be true when updating/moving an existing service, therefore, do not override it's fields
			if (ServiceViewModelServiceSettingsServiceConfigIsNull(serviceViewModel))
			{
				// The service is cast to the subtype for its group, so a Service whose runtime
				// type does not match its DataPlatform throws InvalidCastException.
				switch (DataPlatforms.DataPlatformGroup(service.DataPlatform))
				{
					case DataPlatformGroup.AX:
						((ServiceConfigAXViewModel)serviceConfigViewModel).AXServerName = ((AxService)service).BackendServerName;
                        ((ServiceConfigAXViewModel)serviceConfigViewModel).AXPortNumber = ((AxService)service).BackendPort.ToString();
						break;

					case DataPlatformGroup.CRM:
						((ServiceConfigCRMViewModel)serviceConfigViewModel).DiscoveryUri = ((CrmService)service).DiscoveryUri;
						((ServiceConfigCRMViewModel)serviceConfigViewModel).OrganisationUri = ((CrmService)service).OrganizationUri;
						break;

					case DataPlatformGroup.DB:
						((ServiceConfigDBViewModel)serviceConfigViewModel).DBServerName = ((DbService)service).BackendServerName;
                        ((ServiceConfigDBViewModel)serviceConfigViewModel).DatabaseName = ((DbService)service).BackendDatabaseName;
                        ((ServiceConfigDBViewModel)serviceConfigViewModel).AtlasProjectName = ((DbService)service).AtlasProjectName;
						break;

					case DataPlatformGroup.OLAP:
						((ServiceConfigOLAPViewModel)serviceConfigViewModel).DBServerName = ((OlapService)service).BackendServerName;
						((ServiceConfigOLAPViewModel)serviceConfigViewModel).DatabaseName = ((OlapService)service).BackendDatabaseName;
						((ServiceConfigOLAPViewModel)serviceConfigViewModel).CubeName = ((OlapService)service).BackendCubeName;
						break;

					// DailyRefreshTime goes through the view model's setter, which drops any
					// cached hour and minute that do not make up the new time.
					case DataPlatformGroup.HubSpot:
                        ((ServiceConfigHubSpotViewModel)serviceConfigViewModel).ApiKey = ((HubSpotService)service).ApiKey;
                        ((ServiceConfigHubSpotViewModel)serviceConfigViewModel).PortalId = ((HubSpotService)service).PortalId;
                        ((ServiceConfigHubSpotViewModel)serviceConfigViewModel).DailyRefreshTime = ((HubSpotService)service).DailyRefreshTime;
                        ((ServiceConfigHubSpotViewModel)serviceConfigViewModel).LastRefreshTime = ((HubSpotService)service).LastRefreshTime;
                        ((ServiceConfigHubSpotViewModel)serviceConfigViewModel).LastRefreshDuration = ((HubSpotService)service).LastRefreshDuration;
                        ((ServiceConfigHubSpotViewModel)serviceConfigViewModel).IncrementalRefreshPeriod = ((HubSpotService)service).IncrementalRefreshPeriod;
						break;

					case DataPlatformGroup.OData:
						((ServiceConfigODataViewModel)serviceConfigViewModel).Url = ((ODataService)service).Url;
						((ServiceConfigODataViewModel)serviceConfigViewModel).ClientId = ((ODataService)service).ClientId;
						((ServiceConfigODataViewModel)serviceConfigViewModel).Authority = ((ODataService)service).Authority;
						((ServiceConfigODataViewModel)serviceConfigViewModel).Resource = ((ODataService)service).Resource;
						break;

					default:
						throw new Exception("CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.ServiceInstallWizard.ServiceConfig.ServiceConfigFactory Exception: DataPlatformGroup not found for dataplatform '" + service.DataPlatform + "'. ");
				}
			}

			return serviceConfigViewModel;
		}

		/// <summary>
		/// Returns true when any link from serviceViewModel down to the inner ServiceConfig is
		/// null.
		/// </summary>
		private static bool ServiceViewModelServiceSettingsServiceConfigIsNull(ServiceViewModel serviceViewModel)
		{
			return serviceViewModel == null || serviceViewModel.ServiceSettings == null || serviceViewModel.ServiceSettings.ServiceConfig == null || serviceViewModel.ServiceSettings.ServiceConfig.ServiceConfig == null;
		}
	}
}
