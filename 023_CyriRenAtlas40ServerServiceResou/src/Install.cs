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
        public static DataPlatformConfig DataPlatformConfig(DataPlatform dataPlatform)
        {
            switch (dataPlatform)
            {
                case DataPlatform.SqlServer2008R2:
                case DataPlatform.SqlServer:
                case DataPlatform.SQL:
                case DataPlatform.AtlasDB:
                    return new DataPlatformConfig
                        {
                            ConfigFilename = "CyriRen.Atlas.DBWindowsService.exe.config",
                            ServiceName = "CyriRen.Atlas.DBServiceLibrary.AtlasDBService",
                            BehaviorConfiguration = "CyriRen.Atlas.DBServiceLibrary.AtlasDBServiceBehavior"
                        };

                case DataPlatform.NAV:
                case DataPlatform.GP:
                case DataPlatform.PROGRESS:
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
        public static DataPlatform ConfigDataPlatform(ServerConfig config)
        {
            string name = config.DataPlatform.Trim().ToUpperInvariant();

            if (name.StartsWith("SQL") || name.Equals("ATLASDB"))
                return DataPlatform.SqlServer2008R2;

            if (name.Equals("AXAPTA50")) return DataPlatform.Axapta50;
            if (name.Equals("AXAPTA50SP1")) return DataPlatform.Axapta50sp1;
            if (name.Equals("AXAPTA50SP2")) return DataPlatform.Axapta50sp2;

            if (name.StartsWith("AX4") || name.Equals("AX41") || name.Equals("DAX41"))
                return DataPlatform.Dax41;

            if (name.StartsWith("AX") || name.StartsWith("DAX"))
                return DataPlatform.Dax2009;

            throw new NotSupportedException(string.Format("Install.ConfigDataPlatform: unknown data platform '{0}'", config.DataPlatform));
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
