/*
 * View model contract for a service configuration that adds a URL plus client id, authority and
 * resource strings.
 */
using CyriRen.Atlas6.Common.ServiceConfig;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
    public interface IServiceConfigODataViewModel : IServiceConfigViewModel
    {
        string Url { get; set; }

        string ClientId { get; set; }

        string Authority { get; set; }

        string Resource { get; set; }

        void AssignFrom(IServiceConfigODataViewModel assignFrom);
    }
}
