using System.ServiceProcess;

namespace CyriRen.Atlas6.ServerWindowsService.AX
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main()
        {
            // Blocks until the service controller stops the service.
            ServiceBase.Run(new ServiceBase[] { new AXService() });
        }
    }
}
