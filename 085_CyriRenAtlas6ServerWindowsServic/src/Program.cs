/*
 * Entry point that hands one HubSpotService to the Windows service runtime.
 */
using System.ServiceProcess;

namespace CyriRen.Atlas6.ServerWindowsService.HubSpot
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[]{ new HubSpotService()});        
        }
    }
}
