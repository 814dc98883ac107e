/*
 * Installs and removes the CRM variant of the server Windows service on the local machine. Both
 * entry points take the data platform from the service configuration and pass it through
 * ConfigDataPlatform. They then build the same five-file list with InstallFiles and hand it to
 * ServiceInstall or ServiceRemove. A server name that is not local goes to ImplementationException
 * instead. Separately, WindowsServiceBinPath works out the service project's build output folder
 * and caches it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Text;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ServerServiceLibrary.CRM.Resources.Properties;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;

// ReSharper disable once CheckNamespace

namespace CyriRen.Atlas6.ServerServiceLibrary.CRM.Resources
{
    /// <summary>
    /// Overrides the shared Install entry points so that they use the CRM file set.
    /// </summary>
    public class Install : ServerServiceLibrary.Resources.Install
    {
        [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse"),
         SuppressMessage("ReSharper", "InconsistentNaming"),
         SuppressMessage("ReSharper", "FunctionNeverReturns")]
        public override void InstallService(IServiceConfig serviceConfig, bool serviceStart = true)
        {
            // The file list is built before ServiceInstall runs, so every embedded resource for
            // the chosen platform is read first. serviceStart is passed through unchanged.
            if (IsLocalInstall(serviceConfig.ServerName)) ServiceInstall(serviceConfig, InstallFiles(ConfigDataPlatform(serviceConfig.DataPlatform)), serviceStart);
            else ImplementationException(serviceConfig);
        }

        [SuppressMessage("ReSharper", "RedundantArgumentDefaultValue")]
        public override int UninstallService(IServiceConfig serviceConfig, bool removeClean = false)
        {
            // Removal builds the same list as install, so ServiceRemove works on the same five
            // file names. removeClean is passed through unchanged.
            if (IsLocalInstall(serviceConfig.ServerName)) return ServiceRemove(serviceConfig, InstallFiles(ConfigDataPlatform(serviceConfig.DataPlatform)), removeClean);
            ImplementationException(serviceConfig);
            // -1 is the result for a server that is not local, whenever ImplementationException
            // returns normally.
            return -1;
        }

        /// <summary>
        /// Holds the cached value of WindowsServiceBinPath and is set only by its getter.
        /// </summary>
        private static string _windowsServiceBinPath;

        public static string WindowsServiceBinPath
        {
            get
            {
                // Cached on first use, so the first caller's assembly fixes the path. The file
                // name is cut at the last backslash, then three levels up into the service
                // project's bin. Example: C:\s\A\B\C\x.dll with major version 6 gives
                // C:\s\CyriRen.Atlas6.ServerWindowsService.CRM\bin\{BuildType}. A location
                // without a backslash makes Substring throw.
                return _windowsServiceBinPath ?? (_windowsServiceBinPath =
                        System.IO.Path.GetFullPath(Assembly.GetCallingAssembly().Location.Substring(0, Assembly.GetCallingAssembly().Location.LastIndexOf('\\')) +
                                                    String.Format("\\..\\..\\..\\CyriRen.Atlas{0}.ServerWindowsService.CRM\\bin\\{1}", AtlasVersion.MajorVersion, BuildType)));
            }
        }

        /// <summary>
        /// Each resource key joins the platform's name with a fixed suffix. For example, a platform
        /// named P with major version 6 reads P_CyriRen_Atlas6_ServerServiceLibrary_CRM_dll. The
        /// four binaries pass true to InstallFileContent. The exe.config instead comes from one
        /// string resource that does not depend on the platform, is ASCII-encoded, and passes
        /// false.
        /// </summary>
        public static IList<InstallFile> InstallFiles(DataPlatform dataPlatform)
        {
            // Order: service library, service exe and its config, then the two CRM SDK assemblies.
            return new List<InstallFile>
            {
                new InstallFile(
                    "CyriRen.Atlas6.ServerServiceLibrary.CRM.dll",
                    new InstallFileContent(Properties.Resources.AtlasResourceByteArray(dataPlatform + String.Format("_CyriRen_Atlas{0}_ServerServiceLibrary_CRM_dll", AtlasVersion.MajorVersion)), true),
                    null,
                    true,
                    true),

                new InstallFile(
                    "CyriRen.Atlas6.ServerWindowsService.CRM.exe",
                    new InstallFileContent(Properties.Resources.AtlasResourceByteArray(dataPlatform + String.Format("_CyriRen_Atlas{0}_ServerWindowsService_CRM_exe", AtlasVersion.MajorVersion)), true),
                    null,
                    true,
                    true),

                new InstallFile(
                    "CyriRen.Atlas6.ServerWindowsService.CRM.exe.config",
                    new InstallFileContent(new ASCIIEncoding().GetBytes(Properties.Resources.CyriRen_Atlas6_ServerWindowsService_CRM_exe_config), false),
                    null,
                    true,
                    true),

                new InstallFile(
                    "Microsoft.Crm.Sdk.Proxy.dll",
                    new InstallFileContent(Properties.Resources.AtlasResourceByteArray(dataPlatform + "_Microsoft_Crm_Sdk_Proxy_dll"), true),
                    null,
                    true,
                    true),

                new InstallFile(
                    "Microsoft.Xrm.Sdk.dll",
                    new InstallFileContent(Properties.Resources.AtlasResourceByteArray(dataPlatform + "_Microsoft_Xrm_Sdk_dll"), true),
                    null,
                    true,
                    true),
            };
        }
    }
}
