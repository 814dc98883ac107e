using System.ServiceProcess;

namespace CyriRen.Atlas40.AtlasClientWindowsService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new AtlasClientWindowsService() });
        }
    }
}
