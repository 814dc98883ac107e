/*
 * Entry point that hands the service to the service control manager.
 */
using System.ServiceProcess;

namespace CyriRen.Atlas6.ManagementWindowsService {
    internal static class Program {
        private static void Main() {

            ServiceBase.Run(new ServiceBase[] { new ManagementWindowsService() });
        }
    }
}
