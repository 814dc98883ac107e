#region using

using System;
using System.IO;
using System.Security.Cryptography;
using CyriRen.Atlas40.AtlasCommon;

#endregion

namespace CyriRen.Atlas40.ServerServiceResource
{
    /// <summary>
    /// Maps a server instance's data platform to the Windows service that serves it. The Dynamics AX
    /// platforms are served by the AX service (CyriRen.Atlas40.AtlasServerWindowsService), SQL Server
    /// by the Atlas DB service (CyriRen.Atlas.DBWindowsService).
    /// </summary>
    public static class Install
    {
        /// <summary>
        /// The config names of the service that serves the platform. A platform no service serves
        /// throws NotSupportedException.
        /// </summary>
        public static DataPlatformConfig DataPlatformConfig(AtlasCommon.DataPlatform dataPlatform)
        {
            switch (dataPlatform)
            {
                case AtlasCommon.DataPlatform.SqlServer2008R2:
                case AtlasCommon.DataPlatform.SqlServer:
                case AtlasCommon.DataPlatform.SQL:
                case AtlasCommon.DataPlatform.AtlasDB:
                    return new DataPlatformConfig
                        {
                            ConfigFilename = "CyriRen.Atlas.DBWindowsService.exe.config",
                            ServiceName = "CyriRen.Atlas.DBServiceLibrary.AtlasDBService",
                            BehaviorConfiguration = "CyriRen.Atlas.DBServiceLibrary.AtlasDBServiceBehavior"
                        };

                case AtlasCommon.DataPlatform.NAV:
                case AtlasCommon.DataPlatform.GP:
                case AtlasCommon.DataPlatform.PROGRESS:
                    throw new NotSupportedException(string.Format("Install.DataPlatformConfig: no server service for data platform '{0}'", dataPlatform));

                default:
                    // every other member is a Dynamics AX / Axapta version
                    return new DataPlatformConfig
                        {
                            ConfigFilename = "CyriRen.Atlas40.AtlasServerWindowsService.exe.config",
                            ServiceName = "CyriRen.Atlas40.AtlasServerServiceLibrary.AtlasServerService",
                            BehaviorConfiguration = "CyriRen.Atlas40.AtlasServerServiceLibrary.AtlasServerServiceBehavior"
                        };
            }
        }

        /// <summary>
        /// Reads the instance's data platform setting (free text such as "AX2009", "Ax2009", "AX4",
        /// "AX2012R3", "SqlServer2008R2") into the platform the service code tests for: SQL names give
        /// SqlServer2008R2, AX 4.x names give Dax41, the Axapta 5.0 names stay as they are and every
        /// later AX version (AX5, AX2009, AX2012...) gives Dax2009, the AX service that reads server
        /// name and port from config.xml. Anything else throws NotSupportedException.
        /// </summary>
        public static AtlasCommon.DataPlatform ConfigDataPlatform(ServerConfig config)
        {
            string name = config.DataPlatform.Trim().ToUpperInvariant();

            if (name.StartsWith("SQL") || name.Equals("ATLASDB"))
                return AtlasCommon.DataPlatform.SqlServer2008R2;

            if (name.Equals("AXAPTA50")) return AtlasCommon.DataPlatform.Axapta50;
            if (name.Equals("AXAPTA50SP1")) return AtlasCommon.DataPlatform.Axapta50sp1;
            if (name.Equals("AXAPTA50SP2")) return AtlasCommon.DataPlatform.Axapta50sp2;

            if (name.StartsWith("AX4") || name.Equals("AX41") || name.Equals("DAX41"))
                return AtlasCommon.DataPlatform.Dax41;

            if (name.StartsWith("AX") || name.StartsWith("DAX"))
                return AtlasCommon.DataPlatform.Dax2009;

            throw new NotSupportedException(string.Format("Install.ConfigDataPlatform: unknown data platform '{0}'", config.DataPlatform));
        }

        public static bool Is64BitOperatingSystem { get { return Environment.Is64BitOperatingSystem; } }

        /// <summary>
        /// The data platform name as the DataPlatform member spells it (case ignored), e.g. "ax2009"
        /// gives "Ax2009"; a name that is no data platform throws ArgumentException.
        /// </summary>
        public static string DataPlatform(string dataPlatform)
        {
            return Enum.Parse(typeof(AtlasCommon.DataPlatform), dataPlatform, true).ToString();
        }

        public static void Service(ServerConfig config)
        {
            Service(config, true);
        }

        /// <summary>
        /// Lays the instance out in a folder named after it below ServerPath (the program's folder
        /// when none is given): the service program and library of the platform for this system's
        /// bitness, the service .exe.config and config.xml the installer carries (the caller saves
        /// the settings into them). It then registers the service through the service program's
        /// installer and, when asked, starts it. A file the installer does not carry is reported
        /// (thrown) before anything is written.
        /// </summary>
        public static void Service(ServerConfig config, bool serviceStart)
        {
            if (config.ServicePath.Length.Equals(0))
                config.ServicePath = Path.Combine(config.ServerPath.Length.Equals(0) ? ServiceUtils.CurrentPath() : config.ServerPath, config.InstanceName);
            AtlasEventLog.Write(string.Format("Install.Service: '{0}' ({1}) in '{2}'", config.InstanceName, config.DataPlatform, config.ServicePath));

            DataPlatformConfig dataPlatformConfig = DataPlatformConfig(ConfigDataPlatform(config));
            string serviceExe = Path.GetFileNameWithoutExtension(dataPlatformConfig.ConfigFilename);
            string resourcePlatform = string.Format("{0}_{1}", Is64BitOperatingSystem ? 64 : 32, config.DataPlatform.ToUpper());

            byte[] program = Content("CyriRen_Atlas40_AtlasServerWindowsService_" + resourcePlatform);
            byte[] library = Content("CyriRen_Atlas40_AtlasServerServiceLibrary_" + resourcePlatform);
            // The .exe.config names the instance and platform the service installer and host read.
            string serviceConfig = ContentText("CyriRen_Atlas40_AtlasServerWindowsService_exe").Replace("{INSTANCENAME}", config.InstanceName).Replace("{DATAPLATFORM}", config.DataPlatform);
            string atlasConfig = ContentText("Config");

            Directory.CreateDirectory(config.ServicePath);
            File.WriteAllBytes(Path.Combine(config.ServicePath, serviceExe), program);
            File.WriteAllBytes(Path.Combine(config.ServicePath, "CyriRen.Atlas40.AtlasServerServiceLibrary.dll"), library);
            File.WriteAllText(Path.Combine(config.ServicePath, dataPlatformConfig.ConfigFilename), serviceConfig);
            File.WriteAllText(Path.Combine(config.ServicePath, ServiceUtils.SERVERCONFIG), atlasConfig);

            System.Configuration.Install.ManagedInstallerClass.InstallHelper(new[] { Path.Combine(config.ServicePath, serviceExe) });
            if (serviceStart)
                ServiceUtils.ServiceStart(config);
        }

        /// <summary>
        /// Stops and deletes the instance's Windows service, then deletes its folder.
        /// </summary>
        public static void ServiceRemove(ServerConfig config)
        {
            AtlasEventLog.Write(string.Format("Install.ServiceRemove: '{0}' in '{1}'", config.InstanceName, config.ServicePath));
            ServiceUtils.ServiceStop(config, true);
            ServiceUtils.ServiceControl(config, "delete");
            if (Directory.Exists(config.ServicePath))
                Directory.Delete(config.ServicePath, true);
        }

        /// <summary>
        /// Deletes the Labels folder below the server path; a missing folder throws.
        /// </summary>
        public static void LabelsRemove(string serverPath)
        {
            string labelPath = Path.Combine(serverPath, "Labels");
            AtlasEventLog.Write(string.Format("Install.LabelsRemove '{0}'", labelPath));
            Directory.Delete(labelPath, true);
        }

        private static byte[] Content(string resourceName)
        {
            byte[] content = Properties.Resources.ResourceManager.GetObject(resourceName, Properties.Resources.Culture) as byte[];
            if (content == null)
                throw new InvalidOperationException(string.Format("Install: the installer carries no '{0}'", resourceName));
            return content;
        }

        private static string ContentText(string resourceName)
        {
            string content = Properties.Resources.ResourceManager.GetString(resourceName, Properties.Resources.Culture);
            if (content == null)
                throw new InvalidOperationException(string.Format("Install: the installer carries no '{0}'", resourceName));
            return content;
        }

        /// <summary>
        /// Writes the strong-name key file (.snk) the generated code projects are signed with to the
        /// path given: a new RSA key pair in the key-pair blob form the compiler reads.
        /// </summary>
        public static void AtlasGeneratedCodeSNKFile(string snkFilepath)
        {
            using (var rsa = new RSACryptoServiceProvider(1024) { PersistKeyInCsp = false })
            {
                File.WriteAllBytes(snkFilepath, rsa.ExportCspBlob(true));
            }
        }
    }
}
