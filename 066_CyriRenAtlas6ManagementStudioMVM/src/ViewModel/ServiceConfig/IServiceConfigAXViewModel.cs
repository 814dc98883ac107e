/*
 * View model contract for a service configuration that adds a server name and port, both held as
 * strings.
 */
#region

using CyriRen.Atlas6.Common.ServiceConfig;

#endregion

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
    public interface IServiceConfigAXViewModel : IServiceConfigViewModel
    {
        string AXPortNumber { get; set; }

        string AXServerName { get; set; }

        void AssignFrom(IServiceConfigAXViewModel assignFrom);
    }
}
