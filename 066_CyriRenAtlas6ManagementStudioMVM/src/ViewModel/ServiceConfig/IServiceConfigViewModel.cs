/*
 * Base view model contract shared by every service configuration contract: connection details and
 * flags can be edited, while the platform, service, configuration and validity are read-only.
 */
#region

using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Common.ServiceConfig;

#endregion

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
    public interface IServiceConfigViewModel
    {
        bool AuthenticationRequired { get; set; }

        bool SaveCache { get; set; }

        DataPlatform DataPlatform { get; }

        IServiceConfig ServiceConfig { get; }

        string InstanceName { get; set; }

        bool IsServiceDetailsValid { get; }

        string ServerName { get; set; }

        string ServicePort { get; set; }

        bool UploadEnabled { get; set; }

        bool LoggingEnabled { get; set; }

        ConnectionSettings ConnectionSettings { get; set; }

        Service Service { get; }

        /// <summary>
        /// Each derived contract adds its own AssignFrom overload, so the overload that runs is
        /// chosen at compile time by the argument's declared type.
        /// </summary>
        void AssignFrom(IServiceConfigViewModel serviceConfigViewModel);
    }
}
