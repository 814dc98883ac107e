using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;

namespace CyriRen.Atlas6.ServerServiceLibrary.Resources
{
  /// <summary>
  /// Lays out, registers and removes a data service instance. Each platform's installer derives
  /// from it and hands over the files it carries; an instance lives in a folder named after the
  /// instance beside the program that installs it (ServiceUtils.ServiceConfigs reads them back).
  /// </summary>
  public class Install : IInstall
  {
#if DEBUG
    public static string BuildType { get { return "Debug"; } }
#else
    public static string BuildType { get { return "Release"; } }
#endif

    public static bool Is64BitOperatingSystem { get { return Environment.Is64BitOperatingSystem; } }

    /// <summary>
    /// Folder of the program that runs (the installer or the management service); the base
    /// directory when there is no entry assembly (a test host).
    /// </summary>
    public static string EntryAssemblyPath
    {
      get
      {
        var entryAssembly = Assembly.GetEntryAssembly();
        return entryAssembly != null ? Path.GetDirectoryName(entryAssembly.Location) : AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
      }
    }

    /// <summary>
    /// Folder of the assembly that calls.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string CurrentPath()
    {
      return Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
    }

    #region Data platform

    /// <summary>
    /// The config's platform name (case ignored); an unknown name throws ArgumentException.
    /// </summary>
    public static DataPlatform ConfigDataPlatform(IServiceConfig config)
    {
      return ConfigDataPlatform(config.DataPlatform);
    }

    public static DataPlatform ConfigDataPlatform(string dataPlatform)
    {
      return (DataPlatform)Enum.Parse(typeof(DataPlatform), dataPlatform, true);
    }

    /// <summary>
    /// The service .exe.config and WCF service of the platform's group. A platform no data service
    /// serves throws NotSupportedException.
    /// </summary>
    public static DataPlatformConfig DataPlatformConfig(DataPlatform dataPlatform)
    {
      switch (DataPlatforms.DataPlatformGroup(dataPlatform))
      {
        case DataPlatformGroup.AX:
          return DataPlatformConfig(dataPlatform, "ServerWindowsService.AX", "ServerServiceLibrary.AX.AtlasServerService");
        case DataPlatformGroup.CRM:
        case DataPlatformGroup.MSDynamicsCRM:
          return DataPlatformConfig(dataPlatform, "ServerWindowsService.CRM", "ServerServiceLibrary.CRM.CrmService");
        case DataPlatformGroup.DB:
          return DataPlatformConfig(dataPlatform, "ServerWindowsService.DB", "ServerServiceLibrary.DB.DbService");
        case DataPlatformGroup.OLAP:
          return DataPlatformConfig(dataPlatform, "ServerWindowsService.OLAP", "ServerServiceLibrary.OLAP.OLAPService");
        case DataPlatformGroup.HubSpot:
          return DataPlatformConfig(dataPlatform, "ServerWindowsService.HubSpot", "ServerServiceLibrary.HubSpot.HubSpotServerService");
        case DataPlatformGroup.OData:
          return DataPlatformConfig(dataPlatform, "ServerWindowsService.OData", "ServerServiceLibrary.OData.ODataService");
        case DataPlatformGroup.Management:
          return DataPlatformConfig(dataPlatform, "ManagementWindowsService", "ManagementServiceLibrary.ManagementService");
        default:
          throw new NotSupportedException(string.Format("Install.DataPlatformConfig: no data service for data platform '{0}'", dataPlatform));
      }
    }

    private static DataPlatformConfig DataPlatformConfig(DataPlatform dataPlatform, string windowsService, string serviceClass)
    {
      return new DataPlatformConfig
      {
        DataPlatform = dataPlatform,
        ConfigFilename = string.Format("CyriRen.Atlas{0}.{1}.exe.config", AtlasVersion.MajorVersion, windowsService),
        ServiceName = string.Format("CyriRen.Atlas{0}.{1}", AtlasVersion.MajorVersion, serviceClass)
      };
    }

    /// <summary>
    /// The service program: the .exe.config name without ".config".
    /// </summary>
    private static string ServiceExeFilename(IServiceConfig serviceConfig)
    {
      return Path.GetFileNameWithoutExtension(DataPlatformConfig(ConfigDataPlatform(serviceConfig)).ConfigFilename);
    }
    #endregion

    #region IInstall

    public virtual void InstallService(IServiceConfig serviceConfig, bool serviceStart = true)
    {
      if (IsLocalInstall(serviceConfig.ServerName))
        ServiceInstall(serviceConfig, new List<InstallFile>(), serviceStart);
      else
        ImplementationException(serviceConfig);
    }

    public virtual int UninstallService(IServiceConfig serviceConfig, bool removeClean = false)
    {
      if (IsLocalInstall(serviceConfig.ServerName))
        return ServiceRemove(serviceConfig, new List<InstallFile>(), removeClean);
      ImplementationException(serviceConfig);
      return -1;
    }

    /// <summary>
    /// Registers the instance folder's service program as an automatic Windows service through
    /// sc.exe (ServiceUtils.ServiceControl); there is no sc.exe off Windows, so this throws there.
    /// </summary>
    public void ServiceRegister(IServiceConfig serviceConfig)
    {
      ServicePathSet(serviceConfig);
      var exe = Path.Combine(serviceConfig.ServicePath, ServiceExeFilename(serviceConfig));
      AtlasEventLog.Write(string.Format("Install.ServiceRegister: '{0}' -> '{1}'", ServiceUtils.DataServiceName(serviceConfig.InstanceName, serviceConfig.DataPlatform), exe), EventLogEntryType.Information);
      ServiceUtils.ServiceControl(serviceConfig, "create", string.Format("binPath= \"\\\"{0}\\\"\" DisplayName= \"{1}\" start= auto",
        exe, ServiceUtils.DataServiceDisplayName(serviceConfig.InstanceName, serviceConfig.DataPlatform)));
      ServiceUtils.ServiceControl(serviceConfig, "description", string.Format("\"{0}\"",
        ServiceUtils.DataServiceDescription(serviceConfig.InstanceName, serviceConfig.DataPlatform)));
    }

    /// <summary>
    /// Stops and deletes the Windows service, then deletes the files of the list that are marked
    /// for removal. removeClean also deletes the files kept on uninstall and the whole instance
    /// folder (config.xml, logs). Returns the number of listed files deleted.
    /// </summary>
    public int ServiceRemove(IServiceConfig serverConfig, IList<InstallFile> serviceFiles, bool removeClean = false)
    {
      ServicePathSet(serverConfig);
      AtlasEventLog.Write(string.Format("Install.ServiceRemove: '{0}' in '{1}' clean -> {2}", serverConfig.InstanceName, serverConfig.ServicePath, removeClean), EventLogEntryType.Information);

      ServiceUtils.ServiceStop(serverConfig);
      ServiceUtils.ServiceControl(serverConfig, "delete");

      int removed = 0;
      foreach (var installFile in serviceFiles.Where(f => f.Remove || removeClean))
      {
        var filename = installFile.FullFilename(serverConfig.ServicePath);
        if (File.Exists(filename))
        {
          File.Delete(filename);
          removed++;
        }
      }

      if (removeClean && Directory.Exists(serverConfig.ServicePath))
        Directory.Delete(serverConfig.ServicePath, true);

      return removed;
    }
    #endregion

    #region Install

    /// <summary>
    /// Only this machine is installed on.
    /// </summary>
    protected static bool IsLocalInstall(string serverName)
    {
      return string.IsNullOrEmpty(serverName) || serverName.Equals(".") || serverName.Equals("localhost", StringComparison.OrdinalIgnoreCase)
             || serverName.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase);
    }

    protected static void ImplementationException(IServiceConfig serviceConfig)
    {
      throw new NotImplementedException(string.Format("Install: installing instance '{0}' on the remote server '{1}' is not implemented", serviceConfig.InstanceName, serviceConfig.ServerName));
    }

    /// <summary>
    /// Writes the files into the instance folder, puts instance name, platform and Id into the
    /// service .exe.config, saves the settings (Config.Save), registers the Windows service and,
    /// when asked, starts it.
    /// </summary>
    protected void ServiceInstall(IServiceConfig serviceConfig, IList<InstallFile> installFiles, bool serviceStart)
    {
      ServicePathSet(serviceConfig);
      AtlasEventLog.Write(string.Format("Install.ServiceInstall: '{0}' ({1}) in '{2}', {3} files", serviceConfig.InstanceName, serviceConfig.DataPlatform, serviceConfig.ServicePath, installFiles.Count), EventLogEntryType.Information);

      Directory.CreateDirectory(serviceConfig.ServicePath);
      foreach (var installFile in SharedFiles().Concat(installFiles))
      {
        InstallFileWrite(serviceConfig.ServicePath, installFile);
      }

      AppSettingsWrite(serviceConfig);
      Config.Save(serviceConfig);

      ServiceRegister(serviceConfig);
      if (serviceStart)
        ServiceUtils.ServiceStart(serviceConfig);
    }

    /// <summary>
    /// The files every data service host loads besides its own (this part's resources "Common_*"),
    /// carried Deflate-compressed by the platform installer (build/InstallerPayload.targets).
    /// </summary>
    private static readonly string[] SharedFilenames =
    {
      "CyriRen.Atlas6.Common.dll", "CyriRen.Atlas6.Common.PCL.dll", "CyriRen.Atlas6.CommonServer.dll", "CyriRen.Atlas6.Contracts.dll",
      "CyriRen.Atlas6.LicensingProxy.dll", "CyriRen.Atlas6.ManagementServiceLibrary.Shared.dll", "CyriRen.Atlas6.ServerServiceLibrary.Resources.dll",
      "Perceiveit.Data.dll", "System.Data.SQLite.dll", "Unity.Abstractions.dll", "Unity.Container.dll", "System.Runtime.CompilerServices.Unsafe.dll"
    };

    private IEnumerable<InstallFile> SharedFiles()
    {
      var resources = new ResourceManager(GetType().Namespace + ".Properties.Resources", GetType().Assembly);
      return SharedFilenames.Select(f => new InstallFile(f, new InstallFileContent((byte[])resources.GetObject("Common_" + f.Replace('.', '_')), true)));
    }

    /// <summary>
    /// Writes one file below the path (see InstallFile.Path); a file marked not to overwrite is
    /// left as it is. A file whose content the installer does not carry throws.
    /// </summary>
    public static void InstallFileWrite(string path, InstallFile installFile)
    {
      var filename = installFile.FullFilename(path);
      if (!installFile.Overwrite && File.Exists(filename))
        return;

      var bytes = installFile.Content != null ? installFile.Content.Bytes : null;
      if (bytes == null)
        throw new InvalidOperationException(string.Format("Install.InstallFileWrite: the installer carries no content for '{0}'", installFile.Filename));

      Directory.CreateDirectory(installFile.Folder(path));
      File.WriteAllBytes(filename, bytes);
    }

    /// <summary>
    /// An instance without a folder goes into a folder of its name beside the running program.
    /// </summary>
    private static void ServicePathSet(IServiceConfig serviceConfig)
    {
      if (string.IsNullOrEmpty(serviceConfig.ServicePath))
        serviceConfig.ServicePath = Path.Combine(EntryAssemblyPath, serviceConfig.InstanceName);
    }

    /// <summary>
    /// appSettings InstanceName, DataPlatform and Id of the service .exe.config, which the service
    /// host and Config.Load read; Config.Save writes the rest.
    /// </summary>
    private static void AppSettingsWrite(IServiceConfig serviceConfig)
    {
      var filename = Path.Combine(serviceConfig.ServicePath, DataPlatformConfig(ConfigDataPlatform(serviceConfig)).ConfigFilename);
      if (!File.Exists(filename))
        return;

      var doc = XDocument.Load(filename);
      var appSettings = doc.Element("configuration").Element("appSettings");
      if (appSettings == null)
      {
        appSettings = new XElement("appSettings");
        doc.Element("configuration").Add(appSettings);
      }
      AppSettingWrite(appSettings, "InstanceName", serviceConfig.InstanceName);
      AppSettingWrite(appSettings, "DataPlatform", serviceConfig.DataPlatform);
      AppSettingWrite(appSettings, "Id", serviceConfig.Id.ToString());
      doc.Save(filename);
    }

    private static void AppSettingWrite(XElement appSettings, string key, string value)
    {
      var add = appSettings.Elements("add").FirstOrDefault(e => (string)e.Attribute("key") == key);
      if (add == null)
      {
        add = new XElement("add", new XAttribute("key", key));
        appSettings.Add(add);
      }
      add.SetAttributeValue("value", value);
    }
    #endregion
  }
}
