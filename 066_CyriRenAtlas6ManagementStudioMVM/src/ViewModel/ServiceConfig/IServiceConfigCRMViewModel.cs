/*
 * View model contract for a service configuration that adds an organisation URI and a discovery
 * URI as strings.
 */
#region

using CyriRen.Atlas6.Common.ServiceConfig;

#endregion

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
    public interface IServiceConfigCRMViewModel : IServiceConfigViewModel
    {
        string OrganisationUri { get; set; }

        string DiscoveryUri { get; set; }

        void AssignFrom(IServiceConfigCRMViewModel assignFrom);
    }
}
