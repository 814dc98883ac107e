/*
 * Exposes an AX-type service configuration to the view. The server name and port are read and
 * written straight through to the wrapped IServiceConfigAX, and each write raises a change
 * notification. The Service getter turns the current values into a fresh AxService.
 * IsServiceDetailsValid needs a non-empty server name and a port that the base helpers accept.
 * AssignFrom copies another instance's values after the base class has copied its own.
 */
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using GalaSoft.MvvmLight;
using ServiceType = CyriRen.Atlas6.Common.PCL.ServiceType.Service;
using AxService = CyriRen.Atlas6.Common.PCL.ServiceType.AxService;


namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
    public class ServiceConfigAXViewModel : CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig.ServiceConfigViewModel, IServiceConfigAXViewModel
    {
        /// <summary>
        /// The same config object goes to the base and is also kept here under its AX interface, so
        /// both levels read and write one shared instance.
        /// </summary>
        public ServiceConfigAXViewModel(IServiceConfigAX serviceConfig, ServiceViewModel serviceViewModel = null)
            : base(serviceConfig, serviceViewModel)
        {
            ServiceConfig = serviceConfig;
        }

        public IServiceConfigAX ServiceConfig { get; private set; }
        public override ServiceType Service
        {
            get
            {
                // A new AxService is built on every read, so changes made to the returned object
                // do not flow back into the configuration.
                var service = new AxService();
                service.BackendServerName = this.AXServerName ?? string.Empty;
                // A stored port that is missing or not numeric gives 0. The setter below keeps only
                // parseable text, but the config can be filled from elsewhere.
                int port;
                service.BackendPort = int.TryParse(this.AXPortNumber, out port) ? port : 0;
                return service;
            }
        }

        public void AssignFrom(IServiceConfigAXViewModel assignFrom)
        {
            base.AssignFrom(assignFrom);
            // Both values go through the setters after the base copy, so a source port that
            // int.TryParse rejects is dropped and the current port stays.
            AXPortNumber = assignFrom.AXPortNumber;
            AXServerName = assignFrom.AXServerName;
        }

        public override bool IsServiceDetailsValid
        {
            get
            {
                return !string.IsNullOrEmpty(ServiceConfig.AXServerName) && ServiceConfigViewModel.ValidPortNumber(SafeInt(AXPortNumber));
            }
        }

        public string AXServerName
        {
            get { return ServiceConfig.AXServerName; }
            set
            {
                ServiceConfig.AXServerName = value;
                RaisePropertyChanged(() => AXServerName);
            }
        }

        public string AXPortNumber
        {
            get { return ServiceConfig.AXServerPort; }
            set
            {
                int temp;
                // Text that int.TryParse rejects, such as "abc" or an empty string, is ignored and
                // raises no change. Text it accepts, including "-1" or " 80 ", is stored exactly
                // as given.
                if (int.TryParse(value, out temp))
                {
                    ServiceConfig.AXServerPort = value;
                    RaisePropertyChanged(()=>AXPortNumber);
                }
            }
        }
    }
}
