/*
 * Process entry point that registers one CRMService instance with the Windows service controller
 * and blocks in ServiceBase.Run until the service stops.
 */
using System.ServiceProcess;

namespace CyriRen.Atlas6.ServerWindowsService.CRM
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Thread principals then reflect the Windows identity of the process.
            System.AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new CyriRen.Atlas6.ServerWindowsService.CRM.CRMService() 
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
