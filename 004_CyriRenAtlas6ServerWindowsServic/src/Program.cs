/*
 * Entry point that runs a single DBService instance under the service control manager.
 */
using System.ServiceProcess;

namespace CyriRen.Atlas6.ServerWindowsService.DB
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[] 
			{ 
				new DBService() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
