/*
 * View model contract for a service configuration that holds an API key, a portal id and refresh
 * settings; the last refresh time, last duration and incremental period are nullable, so each can
 * be left without a value.
 */
using System;
using CyriRen.Atlas6.Common.ServiceConfig;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
    public interface IServiceConfigHubSpotViewModel : IServiceConfigViewModel
    {
        string ApiKey { get; set; }

        string PortalId { get; set; }

        string DailyRefreshTime { get; set; }

        DateTime? LastRefreshTime { get; set; }

        int? LastRefreshDuration { get; set; }

        int? IncrementalRefreshPeriod { get; set; }

        bool ForceDataRefresh { get; set; }

        void AssignFrom(IServiceConfigHubSpotViewModel assignFrom);
    }
}
