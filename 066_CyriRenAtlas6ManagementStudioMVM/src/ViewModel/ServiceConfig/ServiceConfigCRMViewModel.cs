/*
 * Presents a CRM-type service configuration for editing. The organisation and discovery URIs are
 * read and written straight through to the wrapped IServiceConfigCRM, with a change notification
 * on each write. The Service getter packages them into a new CrmService, and the details count as
 * valid once both URIs are non-empty. AssignFrom copies another instance's values after the base
 * copy.
 */
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using ServiceType = CyriRen.Atlas6.Common.PCL.ServiceType.Service;
using CrmService = CyriRen.Atlas6.Common.PCL.ServiceType.CrmService;


namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
    public class ServiceConfigCRMViewModel : CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig.ServiceConfigViewModel, IServiceConfigCRMViewModel
    {
        /// <summary>
        /// Keeps the config under its CRM interface; the base receives the same instance.
        /// </summary>
        public ServiceConfigCRMViewModel(IServiceConfigCRM serviceConfig, ServiceViewModel serviceViewModel = null)
            : base(serviceConfig, serviceViewModel)
        {
            ServiceConfig = serviceConfig;
        }

        public IServiceConfigCRM ServiceConfig { get; private set; }
        public override ServiceType Service
        {
            get
            {
                // The URIs are passed on as stored, so null or empty values reach the CrmService
                // unchanged. A new object is built on every read.
                return new CrmService { OrganizationUri = OrganisationUri, DiscoveryUri = DiscoveryUri };
            }
        }

        public void AssignFrom(IServiceConfigCRMViewModel assignFrom)
        {
            base.AssignFrom(assignFrom);
            // The copies go through the setters, so each raises its own change notification.
            OrganisationUri = assignFrom.OrganisationUri;
            DiscoveryUri = assignFrom.DiscoveryUri;
        }

        public override bool IsServiceDetailsValid
        {
            get
            {
                // Only presence is checked. Any non-empty text passes, even text that is not a
                // well-formed URI.
                return !string.IsNullOrEmpty(OrganisationUri) && !string.IsNullOrEmpty(DiscoveryUri);
            }
        }

        public string OrganisationUri
        {
            get { return ServiceConfig.OrganisationUri; }
            set
            {
                ServiceConfig.OrganisationUri = value;
                RaisePropertyChanged(() => OrganisationUri);
            }
        }

        public string DiscoveryUri
        {
            get { return ServiceConfig.DiscoveryUri; }
            set
            {
                ServiceConfig.DiscoveryUri = value;
                RaisePropertyChanged(() => DiscoveryUri);
            }
        }
    }
}
