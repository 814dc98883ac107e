/*
 * Chooses the installer for a service configuration from the group its DataPlatform belongs to,
 * and removes the Labels folder under a server path. InstallGeneric is the base library installer,
 * used unchanged for the Generic group.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ServerServiceLibrary.AX.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.CRM.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.HubSpot.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.OData.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.OLAP.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using System;
using System.Diagnostics;
using System.IO;

namespace CyriRen.Atlas6.ServerServiceUtils
{
    public class Installer
    {
        /// <summary>
        /// Returns null when the config is null or its DataPlatform string is not a DataPlatform
        /// name, matched case-sensitively. A parsed platform whose group has no case here throws
        /// instead.
        /// </summary>
        public static IInstall ServiceInstaller(IServiceConfig serviceConfig)
        {
            IInstall installer = null;
            DataPlatform dataPlatform;
            if (serviceConfig != null && Enum.TryParse(serviceConfig.DataPlatform, out dataPlatform))
            {
                switch (DataPlatforms.DataPlatformGroup(dataPlatform))
                {
                    case DataPlatformGroup.AX:
                        installer = new ServerServiceLibrary.AX.Resources.Install();
                        break;
                    case DataPlatformGroup.CRM:
                        installer = new ServerServiceLibrary.CRM.Resources.Install();
                        break;
                    case DataPlatformGroup.DB:
                        installer = new ServerServiceLibrary.DB.Resources.Install();
                        break;
                    case DataPlatformGroup.HubSpot:
                        installer = new ServerServiceLibrary.HubSpot.Resources.Install();
                        break;
                    case DataPlatformGroup.OData:
                        installer = new ServerServiceLibrary.OData.Resources.Install();
                        break;
                    case DataPlatformGroup.OLAP:
                        installer = new ServerServiceLibrary.OLAP.Resources.Install();
                        break;
                    case DataPlatformGroup.Generic:
                        installer = new InstallGeneric();
                        break;
                    default:
                        throw new Exception(String.Format("ServiceInstaller: Installer not found for DataPlatform '{0}'", dataPlatform));
                }
            }
            return installer;
        }

        /// <summary>
        /// Deletes the Labels directory and everything in it. Directory.Delete throws if the
        /// directory does not exist, and ServicesRemove catches that and logs it.
        /// </summary>
        public static void LabelsRemove(String serverPath)
        {
            var labelPath = Path.Combine(serverPath, "Labels");
            AtlasEventLog.Write(String.Format("ServerServiceUtils.Installer.LabelsRemove '{0}'", labelPath), EventLogEntryType.Information);
            Directory.Delete(labelPath, true);
        }
    }
    /// <summary>
    /// Adds nothing to the library's base installer; it gives the Generic group its own concrete
    /// type.
    /// </summary>
    public class InstallGeneric : ServerServiceLibrary.Resources.Install
    {
    }
}
