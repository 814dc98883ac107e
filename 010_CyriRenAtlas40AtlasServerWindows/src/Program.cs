/*
 * Entry point of the service process, which hands one AtlasServerWindowsService to ServiceBase.Run
 * and lets the service controller drive it.
 */
using System.ServiceProcess;

namespace CyriRen.Atlas40.AtlasServerWindowsService
{
    internal static class Program
    {
        private static void Main()
        {
            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[]
	                { 
                        new AtlasServerWindowsService() 
	                };

            ServiceBase.Run(ServicesToRun);
        }
    }
}
