using System.ServiceProcess;

namespace CyriRen.Atlas.DBWindowsService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Only this one service is hosted by the process.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new AtlasDBWindowsService() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
