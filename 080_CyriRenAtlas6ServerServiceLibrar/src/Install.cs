using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;

namespace CyriRen.Atlas6.ServerServiceLibrary.OLAP.Resources
{
    public class Install : CyriRen.Atlas6.ServerServiceLibrary.Resources.Install
    {
        private static string _windowsServiceBinPath = null;
        public static string WindowsServiceBinPath
        {
            get
            {
                // Cached after the first call, so the first caller's assembly fixes the path. It
                // climbs three folders from that assembly's directory into the service project's
                // bin folder for BuildType, e.g. C:\src\A\B\C\x.dll gives
                // C:\src\CyriRen.Atlas6.ServerWindowsService.OLAP\bin\Debug when the major
                // version is 6. A location with no backslash makes Substring throw.
                return _windowsServiceBinPath ?? (_windowsServiceBinPath =
                    Path.GetFullPath(Assembly.GetCallingAssembly().Location.Substring(0,
                        Assembly.GetCallingAssembly().Location.LastIndexOf('\\')) +
                                     string.Format("\\..\\..\\..\\CyriRen.Atlas{0}.ServerWindowsService.OLAP\\bin\\{1}",
                                         AtlasVersion.MajorVersion, BuildType)));
            }
        }

        /// <summary>
        /// Binary resource names carry the data platform as a prefix, e.g.
        /// "OLAP2012_CyriRen_Atlas6_ServerServiceLibrary_OLAP_dll". The config file is one string
        /// shared by all platforms and is written as ASCII.
        /// </summary>
        public static IList<InstallFile> InstallFiles(DataPlatform dataPlatform)
        {
            return new List<InstallFile>()
            {
                new InstallFile(
                    "CyriRen.Atlas6.ServerServiceLibrary.OLAP.dll",
                    new InstallFileContent(Properties.Resources.AtlasResourceByteArray(dataPlatform + "_CyriRen_Atlas6_ServerServiceLibrary_OLAP_dll"), true), 
                    null, true, true),
                new InstallFile("CyriRen.Atlas6.ServerWindowsService.OLAP.exe",
                    new InstallFileContent(Properties.Resources.AtlasResourceByteArray(dataPlatform + "_CyriRen_Atlas6_ServerWindowsService_OLAP_exe"), true),
                    null, true, true),
                new InstallFile("CyriRen.Atlas6.ServerWindowsService.OLAP.exe.config",
                    new InstallFileContent(new ASCIIEncoding().GetBytes(Properties.Resources.CyriRen_Atlas6_ServerWindowsService_OLAP_exe_config), false),
                    null, true, true),
            };
        }

        public override void InstallService(IServiceConfig serviceConfig, bool serviceStart = true)
        {
            if (IsLocalInstall(serviceConfig.ServerName))
                base.ServiceInstall(serviceConfig, InstallFiles(ConfigDataPlatform(serviceConfig.DataPlatform)),
                    serviceStart);
            else
                ImplementationException(serviceConfig);
        }

        public override int UninstallService(IServiceConfig serviceConfig, bool removeClean = false)
        {
            if (IsLocalInstall(serviceConfig.ServerName))
                return base.ServiceRemove(serviceConfig, InstallFiles(ConfigDataPlatform(serviceConfig.DataPlatform)),
                    removeClean);

            // -1 is returned only if ImplementationException returns normally.
            ImplementationException(serviceConfig);
            return -1;
        }
    }
}
