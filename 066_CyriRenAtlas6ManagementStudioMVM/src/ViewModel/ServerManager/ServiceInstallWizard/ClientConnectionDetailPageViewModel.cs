/*
 * Backs the wizard page where the new service gets its instance name and client port. Both values
 * live in the wizard's shared service config, which stores the port as a string, so the page
 * converts between string and int. On activation, an empty port is filled from the server's next
 * port. When the node has no container, the server is first looked up among all servers through
 * the messenger. IsValid combines the name rules with the port range and port-in-use checks.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.ServiceConfig;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.ServiceInstallWizard
{
    public class ClientConnectionDetailPageViewModel : ServiceInstallWizardPageViewModelBase
    {
        private const string Icon = "pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/Images/DataPlatformAtlas_48.png";
        public ClientConnectionDetailPageViewModel(ServerTreeNodeViewModel serverViewModel, ServiceInstallWizardViewModel wizardVm)
            : base(serverViewModel, wizardVm)
        {
        }

        public ClientConnectionDetailPageViewModel ViewModel { get { return this; } }
        public ImageSource DataPlatformAtlas
        {
            get { return BitmapFrame.Create(new System.Uri(Icon)); }
        }

        public string ServiceName
        {
            get 
            {
                // ServiceConfig becomes null when the platform selection is cleared, and the
                // binding then shows an empty name.
                if (ServiceConfig == null)
                {
                    return string.Empty;
                }
                return ServiceConfig.InstanceName;
            }
            set
            {
                // IsValidServiceName is derived from InstanceName and has no setter, so it is
                // raised here too. The equality check skips notifications when the binding writes
                // back an unchanged name.
                if (ServiceConfig != null && ServiceConfig.InstanceName != value)
                {
                    ServiceConfig.InstanceName = value;
                    RaisePropertyChanged(() => ServiceName);
                    RaisePropertyChanged(()=>IsValidServiceName);
                }
            }
        }

        public string InvalidCharsMsg { get { return "Only Space, Alphanumeric, '_' and '-' are allowed for service name"; } }

        /// <summary>
        /// Null or empty names fail even though the pattern's * would match an empty string. Any
        /// character other than whitespace, ASCII letters, digits, '-' and '_' fails, so "My Svc_1"
        /// passes and "Svc.1" does not.
        /// </summary>
        public bool IsValidServiceName { get { return ServiceConfig != null && !string.IsNullOrEmpty(ServiceConfig.InstanceName) && Regex.IsMatch(ServiceConfig.InstanceName, @"^[\sa-zA-Z0-9-_]*$");}}

        public int ServicePort
        {
            get 
            {
                // A missing config or empty port string reads as 0. Otherwise int.Parse converts
                // the string, so "8080" gives 8080, and a non-numeric string throws
                // FormatException.
                if (ServiceConfig == null || string.IsNullOrEmpty(ServiceConfig.ServicePort))
                {
                    return 0;
                }
                return int.Parse(ServiceConfig.ServicePort); 
            }
            set
            {
                if (ServiceConfig != null)
                {
                    ServiceConfig.ServicePort = value.ToString();
                    RaisePropertyChanged(() => ServicePort);
                }
            }
        }

        public override string DisplayName
        {
            get { return "Client Connection Detail "; }
        }

        /// <summary>
        /// The port is filled only while it is still empty, so a port the user typed survives
        /// leaving and returning to this page.
        /// </summary>
        internal override void PageActivated()
        {
            if (ServiceConfig != null && string.IsNullOrEmpty(ServiceConfig.ServicePort))
            {
                // With no server node the port stays empty, so ServicePort keeps reading 0.
                if (_serverTreeNodeVm != null)
                {
                    var svrRef = _serverTreeNodeVm.Server;
                    // Without a container, the port comes from the first server-list entry whose
                    // ServerName matches this node's, if the list returns one; otherwise the
                    // node's own Server is kept.
                    if (_serverTreeNodeVm.ServerContainerViewModel == null)
                    {
                        IList<ServerTreeNodeViewModel> allServers = null;
                        // MVVM Light's Send runs synchronously, so by the next line the callback
                        // has set allServers, or left it null if no recipient answered.
                        MessengerInstance.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessageAction<List<ServerTreeNodeViewModel>>(
                                null,
                                (s) => allServers = s
                            ), CyriRen.Atlas6.ManagementStudio.MVM.Constants.MessageToken.GetAllServers);
                        if (allServers != null && allServers.Count > 0)
                        {
                            var refSvr = allServers.FirstOrDefault(s => s.Server.ServerName == _serverTreeNodeVm.ServerName);
                            if(refSvr != null)
                            {
                                svrRef = refSvr.Server;
                            }
                        }
                    }
                    ServiceConfig.ServicePort = svrRef.NextPort.ToString();
                }
            }
        }

        public override bool IsValid()
        {
            // The port checks run on the parsed int, and the in-use check is skipped when the
            // wizard has no server node.
            return !string.IsNullOrEmpty(ServiceName) && IsValidServiceName && CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig.ServiceConfigViewModel.ValidPortNumber(ServicePort) && (Server == null || !Server.Server.PortInUse(ServicePort));
        }
    }
}
