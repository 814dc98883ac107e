/*
 * Installs or removes the OData Windows service on the local machine by building the list of files
 * to deploy from embedded resources and passing it to the base class's ServiceInstall or
 * ServiceRemove. The service config's data platform selects which embedded service library and exe
 * go into that list. Shared dependencies and per-locale satellite resource assemblies are added to
 * it as well. Server names that IsLocalInstall rejects go to ImplementationException instead.
 * WindowsServiceBinPath separately resolves a bin folder relative to the calling assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ServerServiceLibrary.OData.Resources.Properties;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;

namespace CyriRen.Atlas6.ServerServiceLibrary.OData.Resources
{
    /// <summary>
    /// Overrides the install and uninstall entry points of the base Install class. The file list is
    /// shared by both so that removal targets the same names that installation wrote.
    /// </summary>
    public class Install : ServerServiceLibrary.Resources.Install
    {
        /// <summary>
        /// Null means the path has not been computed yet; once it is set, it is never reset.
        /// </summary>
        private static string _windowsServiceBinPath = null;
        public static string WindowsServiceBinPath
        {
            get
            {
                // Cached on first read, so the first caller's assembly fixes the path for the
                // process. The caller's Location must contain a backslash, or Substring throws.
                // Example: from C:\src\X\bin\Debug\X.dll with major version 6 and BuildType
                // "Debug", the result is
                // C:\src\CyriRen.Atlas6.ServerWindowsService.OData\bin\Debug.
                return _windowsServiceBinPath ?? (_windowsServiceBinPath =
                    Path.GetFullPath(Assembly.GetCallingAssembly().Location.Substring(0, Assembly.GetCallingAssembly().Location.LastIndexOf('\\')) +
                        $@"\..\..\..\CyriRen.Atlas{AtlasVersion.MajorVersion}.ServerWindowsService.OData\bin\{BuildType}"));
            }
        }


        /// <summary>
        /// Nine culture names. Each one adds a copy of six satellite resource assemblies, so these
        /// add 54 entries to the file list.
        /// </summary>
        private static readonly List<string> Locales = new List<string>
        {
            @"de", @"es", @"fr", @"it", @"ja", @"ko", @"ru", @"zh-Hans", @"zh-Hant"
        };

        /// <summary>
        /// InstallFiles runs fully, loading every resource, before ServiceInstall is called. A
        /// missing resource therefore throws before any install step begins.
        /// </summary>
        public override void InstallService(IServiceConfig serviceConfig, bool serviceStart = true)
        {
            if (IsLocalInstall(serviceConfig.ServerName))
            {
                ServiceInstall(serviceConfig,
                    InstallFiles(ConfigDataPlatform(serviceConfig.DataPlatform)), serviceStart);
            }
            else
            {
                // Reached for any server name that IsLocalInstall does not accept.
                ImplementationException(serviceConfig);
            }
        }

        /// <summary>
        /// Returns ServiceRemove's result. The file list is rebuilt from the same data platform so
        /// removal matches what InstallService deployed.
        /// </summary>
        public override int UninstallService(IServiceConfig serviceConfig, bool removeClean = false)
        {
            if (IsLocalInstall(serviceConfig.ServerName))
            {
                return ServiceRemove(serviceConfig,
                    InstallFiles(ConfigDataPlatform(serviceConfig.DataPlatform)), removeClean);
            }
            // The -1 below is returned only if ImplementationException returns normally.
            ImplementationException(serviceConfig);
            return -1;
        }

        /// <summary>
        /// Builds 15 fixed entries plus 6 × 9 = 54 locale entries, 69 in all. Fixed entries pass
        /// null where satellite entries pass their locale. Because AddRange enumerates each Select
        /// immediately, every resource byte array is read during this call.
        /// </summary>
        public static IList<InstallFile> InstallFiles(DataPlatform dataPlatform)
        {
            // The data platform name prefixes the resource names for the service library and exe,
            // so "Ax7" picks Ax7_CyriRen_Atlas6_ServerWindowsService_OData_exe. A platform with
            // no embedded pair throws from AtlasResourceByteArray. The config text is
            // ASCII-encoded, so any non-ASCII character becomes '?'.
            var installFiles = new List<InstallFile> {
                new InstallFile(@"CyriRen.Atlas6.CacheManager.dll", new InstallFileContent(Properties.Resources.CyriRen_Atlas6_CacheManager_dll, true), null, true, true),

                new InstallFile(@"CyriRen.Atlas6.ServerServiceLibrary.OData.dll", new InstallFileContent(Properties.Resources.AtlasResourceByteArray(dataPlatform + "_CyriRen_Atlas6_ServerServiceLibrary_OData_dll"), true), null, true, true),
                new InstallFile(@"CyriRen.Atlas6.ServerWindowsService.OData.exe", new InstallFileContent(Properties.Resources.AtlasResourceByteArray(dataPlatform + "_CyriRen_Atlas6_ServerWindowsService_OData_exe"), true), null, true, true),
                new InstallFile(@"CyriRen.Atlas6.ServerWindowsService.OData.exe.config", new InstallFileContent(new ASCIIEncoding().GetBytes(Properties.Resources.CyriRen_Atlas6_ServerWindowsService_OData_exe_config), false), null, true, true),


                new InstallFile(@"Microsoft.Data.Edm.dll", new InstallFileContent(Properties.Resources.Microsoft_Data_Edm_dll, true), null, true, true),
                new InstallFile(@"Microsoft.Data.OData.dll", new InstallFileContent(Properties.Resources.Microsoft_Data_OData_dll, true), null, true, true),
                new InstallFile(@"Microsoft.IdentityModel.Clients.ActiveDirectory.dll", new InstallFileContent(Properties.Resources.Microsoft_IdentityModel_Clients_ActiveDirectory_dll, true), null, true, true),
                new InstallFile(@"Microsoft.OData.Core.dll", new InstallFileContent(Properties.Resources.Microsoft_OData_Core_dll, true), null, true, true),
                new InstallFile(@"Microsoft.OData.Edm.dll", new InstallFileContent(Properties.Resources.Microsoft_OData_Edm_dll, true), null, true, true),
                new InstallFile(@"Microsoft.Spatial.dll", new InstallFileContent(Properties.Resources.Microsoft_Spatial_dll, true), null, true, true),
                new InstallFile(@"Microsoft.Threading.Tasks.dll", new InstallFileContent(Properties.Resources.Microsoft_Threading_Tasks_dll, true), null, true, true),
                new InstallFile(@"Newtonsoft.Json.dll", new InstallFileContent(Properties.Resources.Newtonsoft_Json_dll, true), null, true, true),
                new InstallFile(@"Simple.OData.Client.Net40.dll", new InstallFileContent(Properties.Resources.Simple_OData_Client_Net40_dll, true), null, true, true),
                new InstallFile(@"System.Net.Http.Extensions.dll", new InstallFileContent(Properties.Resources.System_Net_Http_Extensions_dll, true), null, true, true),
                new InstallFile(@"System.Spatial.dll", new InstallFileContent(Properties.Resources.System_Spatial_dll, true), null, true, true),
            };

            // The same file name repeats once per locale, and the entries differ only in the
            // locale argument. For "zh-Hans" the resource looked up is
            // zh_Hans_Microsoft_Data_Edm_resources_dll.
            installFiles.AddRange(Locales.Select(locale =>
                new InstallFile(@"Microsoft.Data.Edm.resources.dll",
                    new InstallFileContent(Properties.Resources.AtlasResourceByteArray(ResourceNameFormat(locale) + @"_Microsoft_Data_Edm_resources_dll"), true), locale, true, true)));

            // Same per-locale pattern, for the Microsoft.Data.OData satellites.
            installFiles.AddRange(Locales.Select(locale =>
                new InstallFile(@"Microsoft.Data.OData.resources.dll",
                    new InstallFileContent(Properties.Resources.AtlasResourceByteArray(ResourceNameFormat(locale) + @"_Microsoft_Data_OData_resources_dll"), true), locale, true, true)));

            // Same per-locale pattern, for the Microsoft.OData.Core satellites.
            installFiles.AddRange(Locales.Select(locale =>
                new InstallFile(@"Microsoft.OData.Core.resources.dll",
                    new InstallFileContent(Properties.Resources.AtlasResourceByteArray(ResourceNameFormat(locale) + @"_Microsoft_OData_Core_resources_dll"), true), locale, true, true)));

            // Same per-locale pattern, for the Microsoft.OData.Edm satellites.
            installFiles.AddRange(Locales.Select(locale =>
                new InstallFile(@"Microsoft.OData.Edm.resources.dll",
                    new InstallFileContent(Properties.Resources.AtlasResourceByteArray(ResourceNameFormat(locale) + @"_Microsoft_OData_Edm_resources_dll"), true), locale, true, true)));

            // Same per-locale pattern, for the Microsoft.Spatial satellites.
            installFiles.AddRange(Locales.Select(locale =>
                new InstallFile(@"Microsoft.Spatial.resources.dll",
                    new InstallFileContent(Properties.Resources.AtlasResourceByteArray(ResourceNameFormat(locale) + @"_Microsoft_Spatial_resources_dll"), true), locale, true, true)));

            // Same per-locale pattern, for the System.Spatial satellites.
            installFiles.AddRange(Locales.Select(locale =>
                new InstallFile(@"System.Spatial.resources.dll",
                    new InstallFileContent(Properties.Resources.AtlasResourceByteArray(ResourceNameFormat(locale) + @"_System_Spatial_resources_dll"), true), locale, true, true)));


            // A new list is returned on each call, so callers can change it without affecting
            // later calls.
            return installFiles;
        }

        /// <summary>
        /// Maps a culture name to the prefix used in embedded resource names. Only hyphens change,
        /// so "de" stays "de" and "zh-Hant" becomes "zh_Hant".
        /// </summary>
        private static string ResourceNameFormat(string locale)
        {
            return locale.Replace('-', '_');
        }
    }
}
