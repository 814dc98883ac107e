using System.Collections.Generic;
using System.Text;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX.Resources
{
    /// <summary>
    /// Deploys and removes the AX data service's files (the AX service host's output) on the local
    /// machine, as the other platforms' installers do.
    /// </summary>
    public class Install : CyriRen.Atlas6.ServerServiceLibrary.Resources.Install
    {
        /// <summary>
        /// The binaries are carried Deflate-compressed, the config as text written as ASCII.
        /// </summary>
        public static IList<InstallFile> InstallFiles()
        {
            return new List<InstallFile>
            {
                new InstallFile("CyriRen.Atlas6.ServerServiceLibrary.AX.dll", new InstallFileContent(Properties.Resources.AtlasResourceByteArray("CyriRen_Atlas6_ServerServiceLibrary_AX_dll"), true), null, true, true),
                new InstallFile("CyriRen.Atlas6.ServerWindowsService.AX.exe", new InstallFileContent(Properties.Resources.AtlasResourceByteArray("CyriRen_Atlas6_ServerWindowsService_AX_exe"), true), null, true, true),
                new InstallFile("CyriRen.Atlas6.ServerWindowsService.AX.exe.config", new InstallFileContent(new ASCIIEncoding().GetBytes(Properties.Resources.AtlasResourceString("CyriRen_Atlas6_ServerWindowsService_AX_exe_config")), false), null, true, true),
                new InstallFile("Microsoft.Dynamics.BusinessConnectorNet.dll", new InstallFileContent(Properties.Resources.AtlasResourceByteArray("Microsoft_Dynamics_BusinessConnectorNet_dll"), true), null, true, true),
            };
        }

        public override void InstallService(IServiceConfig serviceConfig, bool serviceStart = true)
        {
            if (IsLocalInstall(serviceConfig.ServerName))
                ServiceInstall(serviceConfig, InstallFiles(), serviceStart);
            else
                ImplementationException(serviceConfig);
        }

        public override int UninstallService(IServiceConfig serviceConfig, bool removeClean = false)
        {
            // Removal uses the install list, so it takes away what install wrote.
            if (IsLocalInstall(serviceConfig.ServerName))
                return ServiceRemove(serviceConfig, InstallFiles(), removeClean);
            ImplementationException(serviceConfig);
            return -1;
        }
    }
}
