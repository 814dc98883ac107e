/*
 * Entry point that runs OLAPService as the process's only service.
 */
using System.ServiceProcess;

namespace CyriRen.Atlas6.ServerWindowsService.OLAP
{
    internal static class Program
    {
        private static void Main()
        {
            ServiceBase.Run(new ServiceBase[] 
			{ 
				new OLAPService() 
			});
        }
    }
}
