using System.ServiceProcess;

namespace CyriRen.Atlas40.AtlasServerLicensingWindowsService
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main()
        {
            ServiceBase[] servicesToRun;
            servicesToRun = new ServiceBase[] {new AtlasServerLicensingWindowsService()};
            // Blocks until the service stops; works only when started by the service control
            // manager.
            ServiceBase.Run(servicesToRun);
        }
    }
}
