/*
 * Installs and removes the HubSpot Windows service on the local server, and builds the list of
 * files the service needs. Both entry points first check that the configured server is local. If
 * it is, they pass a fresh file list for the instance to the base class's ServiceInstall or
 * ServiceRemove. If not, they call ImplementationException. Each call to InstallFiles returns a
 * new list: text resources are ASCII-encoded and binaries are read by resource name. A
 * per-instance cache file goes under the common application data folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.HubSpot.Resources.Properties;

namespace CyriRen.Atlas6.ServerServiceLibrary.HubSpot.Resources
{
    public class Install : CyriRen.Atlas6.ServerServiceLibrary.Resources.Install
    {
        /// <summary>
        /// Filled on the first read of WindowsServiceBinPath and reused for every later read.
        /// </summary>
        private static string _windowsServiceBinPath;

        public override void InstallService(IServiceConfig serviceConfig, bool serviceStart = true)
        {
            // Only a server that IsLocalInstall accepts gets the install; any other server is
            // passed to ImplementationException.
            if (IsLocalInstall(serviceConfig.ServerName))
            {
                ServiceInstall(serviceConfig, InstallFiles(serviceConfig.InstanceName), serviceStart);
            }
            else
            {
                ImplementationException(serviceConfig);
            }
        }

        public override int UninstallService(IServiceConfig serviceConfig, bool removeClean = false)
        {
            if (IsLocalInstall(serviceConfig.ServerName))
            {
                // Passes ServiceRemove's return value through; a non-local server returns -1 if
                // ImplementationException returns.
                return ServiceRemove(serviceConfig, InstallFiles(serviceConfig.InstanceName), removeClean);
            }
            ImplementationException(serviceConfig);
            return -1;
        }

        public static string WindowsServiceBinPath
        {
            get
            {
                // Takes the folder of the calling assembly's file, goes up three levels, and
                // enters the HubSpot service's bin folder for BuildType. For example, a location
                // of C:\a\b\c\d\x.dll resolves to
                // C:\a\CyriRen.Atlas{MajorVersion}.ServerWindowsService.HubSpot\bin\{BuildType}.
                // The first caller fixes the value for the whole process.
                return _windowsServiceBinPath ?? (_windowsServiceBinPath =
                           Path.GetFullPath(
                               Assembly.GetCallingAssembly().Location.Substring(0,
                                   Assembly.GetCallingAssembly().Location.LastIndexOf('\\')) +
                               $"\\..\\..\\..\\CyriRen.Atlas{AtlasVersion.MajorVersion}.ServerWindowsService.HubSpot\\bin\\" +
                               BuildType));
            }
        }

        public static IList<InstallFile> InstallFiles(string instanceName)
        {
            // Text resources go through ASCIIEncoding, so any non-ASCII character becomes '?'.
            // They are marked false, while resources loaded with AtlasResourceByteArray are marked
            // true. Every entry except the cache passes null as its path and true, true as its
            // flags.
            return new List<InstallFile>
            {
                new InstallFile("excluded_entities.txt", new InstallFileContent((new ASCIIEncoding()).GetBytes(Atlas6.ServerServiceLibrary.HubSpot.Resources.Properties.Resources.excluded_entities), false), null, true, true),
                new InstallFile("excluded_fields.txt", new InstallFileContent((new ASCIIEncoding()).GetBytes(Atlas6.ServerServiceLibrary.HubSpot.Resources.Properties.Resources.excluded_fields), false), null, true, true),
                new InstallFile("entity_names.txt", new InstallFileContent((new ASCIIEncoding()).GetBytes(Atlas6.ServerServiceLibrary.HubSpot.Resources.Properties.Resources.entity_names_txt), false), null, true, true),
                new InstallFile("field_names.txt", new InstallFileContent((new ASCIIEncoding()).GetBytes(Atlas6.ServerServiceLibrary.HubSpot.Resources.Properties.Resources.field_names_txt), false), null, true, true),
                new InstallFile("field_types.txt", new InstallFileContent((new ASCIIEncoding()).GetBytes(Atlas6.ServerServiceLibrary.HubSpot.Resources.Properties.Resources.field_types_txt), false), null, true, true),
                new InstallFile("CyriRen.Atlas6.CacheManager.dll", new InstallFileContent(Atlas6.ServerServiceLibrary.HubSpot.Resources.Properties.Resources.AtlasResourceByteArray(@"CyriRen_Atlas6_CacheManager_dll"), true), null, true, true),
                new InstallFile("CyriRen.Atlas6.ServerServiceLibrary.HubSpot.dll", new InstallFileContent(Atlas6.ServerServiceLibrary.HubSpot.Resources.Properties.Resources.AtlasResourceByteArray(@"CyriRen_Atlas6_ServerServiceLibrary_HubSpot_dll"), true), null, true, true),
                new InstallFile("CyriRen.Atlas6.ServerWindowsService.HubSpot.exe", new InstallFileContent(Atlas6.ServerServiceLibrary.HubSpot.Resources.Properties.Resources.AtlasResourceByteArray(@"CyriRen_Atlas6_ServerWindowsService_HubSpot_exe"), true), null, true, true),
                new InstallFile("CyriRen.Atlas6.ServerWindowsService.HubSpot.exe.config", new InstallFileContent((new ASCIIEncoding()).GetBytes(Atlas6.ServerServiceLibrary.HubSpot.Resources.Properties.Resources.CyriRen_Atlas6_ServerWindowsService_HubSpot_exe_config), false), null, true, true),
                new InstallFile("Newtonsoft.Json.dll", new InstallFileContent(Atlas6.ServerServiceLibrary.HubSpot.Resources.Properties.Resources.AtlasResourceByteArray(@"Newtonsoft_Json_dll"), true), null, true, true),
                new InstallFile(CacheFilename(instanceName), new InstallFileContent(Atlas6.ServerServiceLibrary.HubSpot.Resources.Properties.Resources.AtlasResourceByteArray(@"Atlas__0__HUBSPOT__1__Service_cache"), true),
                    CommonApplicationDataPath, false, false)
            };
        }

        /// <summary>
        /// Recomputed on each access, for example C:\ProgramData\CyriRen\Atlas{MajorVersion}.
        /// </summary>
        public static string CommonApplicationDataPath => $"{System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)}\\CyriRen\\Atlas{AtlasVersion.MajorVersion}";

        /// <summary>
        /// Adds ".cache" to the service description that ServiceUtils builds from the instance name
        /// and the enum name "HubSpot", so each instance gets its own cache file.
        /// </summary>
        public static string CacheFilename(string instanceName) => $"{ServiceUtils.DataServiceDescription(instanceName, DataPlatform.HubSpot.ToString())}.cache";
    }
}
