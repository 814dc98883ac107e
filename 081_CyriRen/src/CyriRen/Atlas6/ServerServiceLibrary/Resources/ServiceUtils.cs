/*
 * Static helpers for Atlas Windows services. They build service names, display names and
 * descriptions from the version, data platform and instance name, with doubled spaces collapsed.
 * They start and stop services through sc.exe or ServerServiceController. They edit MSBuild
 * project and AssemblyInfo sources to set signing and version attributes. They also find instance
 * configs in the subfolders of the entry assembly path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Xml;
using System.Xml.Linq;

using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Common.ServiceConfig;

namespace CyriRen.Atlas6.ServerServiceLibrary.Resources
{
  public static class ServiceUtils
  {
    public static string MSBuildNamespace = "http://schemas.microsoft.com/developer/msbuild/2003";

    /// <summary>
    /// In both patterns {0} is the version, {1} the trimmed platform and {2} the instance name,
    /// which may be dropped.
    /// </summary>
    private const string SERVICE_DESCRIPTION = "CyriRen - Atlas {0} {1} {2} Service";
    private const string SERVICE_NAME = "Atlas {0} {1} {2} Service";
    public const string SERVICECONFIG = "config.xml";

    private const string ManagementServiceInstanceName = "Management";

    /// <summary>
    /// These names reuse the data-service helpers with instance "Management" and no platform; if
    /// MajorVersion is 6, ManagementServiceName is "Atlas 6 Management Service".
    /// </summary>
    public static string ManagementServiceName { get { return DataServiceName(ManagementServiceInstanceName); } }
    public static string ManagementServiceDisplayName {get { return DataServiceDisplayName(ManagementServiceInstanceName); }}
    public static string ManagementServiceDescription {get { return DataServiceDescription(ManagementServiceInstanceName); }}
    public static string ServerDebugPath { get { return $@"C:\Atlas{AtlasVersion.MajorVersion}\Server"; } }  // don't change this without similar changes to code used to install service

    public static string DataServiceName(Service service)
    {
      return DataServiceName(service.InstanceName, service.DataPlatform.ToString());
    }

    public static string DataServiceName(string instanceName, string dataPlatform = null)
    {
      // Example: with MajorVersion 6, platform "Ax2012" and instance "Prod" the result is "Atlas 6
      // Ax2012 Prod Service". With no platform the format gives "Atlas 6  Prod Service" and
      // Replace removes the doubled space. With instance "AX2012" on platform "Ax2012" the
      // instance is dropped, giving "Atlas 6 Ax2012 Service".
      return string.Format(SERVICE_NAME, AtlasVersion.MajorVersion, DataPlatformString(dataPlatform), InstanceName(instanceName, dataPlatform)).Replace("  ", " ");
    }

    public static string DataServiceDisplayName(string instanceName, string dataPlatform = null)
    {
      // Display names and descriptions use VersionNumber(), while DataServiceName and
      // FirewallPortDisplayName use MajorVersion.
      return string.Format(SERVICE_NAME, AtlasVersion.VersionNumber(), DataPlatformString(dataPlatform), InstanceName(instanceName, dataPlatform)).Replace("  ", " ");
    }

    public static string FirewallPortDisplayName(string instanceName, string dataPlatform = null)
    {
      return string.Format(SERVICE_NAME, AtlasVersion.MajorVersion, DataPlatformString(dataPlatform), InstanceName(instanceName, dataPlatform)).Replace("  ", " ");
    }

    public static string DataServiceDescription(string instanceName, string dataPlatform = null)
    {
      return string.Format(SERVICE_DESCRIPTION, AtlasVersion.VersionNumber(), DataPlatformString(dataPlatform), InstanceName(instanceName, dataPlatform)).Replace("  ", " ");
    }

    #region Utils

    /// <summary>
    /// Instance name, returns null if name matches platform type
    /// </summary>
    /// <param name="instanceName"></param>
    /// <param name="dataPlatform"></param>
    /// <returns></returns>
    private static string InstanceName(string instanceName, string dataPlatform)
    {
      // The comparison ignores case. If a platform is given, instanceName must not be null,
      // because ToLower is called on it.
      return (string.IsNullOrEmpty(dataPlatform) == false && instanceName.ToLower().Equals(dataPlatform.ToLower())) ? null : instanceName;
    }

    /// <summary>
    /// Return DataPlatform value trimmed or empty string.
    /// </summary>
    /// <param name="dataPlatform"></param>
    /// <returns></returns>
    private static string DataPlatformString(string dataPlatform)
    {
      return string.IsNullOrEmpty(dataPlatform) ? string.Empty : dataPlatform.Trim();
    }
    #endregion

    public static bool ServiceStart(IServiceConfig serverConfig)
    {
      // The result only tells whether sc.exe was launched, not whether the service actually
      // reached Running.
      AtlasEventLog.Write($"CyriRen.Atlas6.ServerServiceResource.ServiceUtils.ServiceStart: starting service '{serverConfig.InstanceName}'", EventLogEntryType.Information,  AtlasEventLog.EventSource.Atlas6);
      return ServiceControl(serverConfig,"Start");
    }

    public static void ServiceStop(IServiceConfig serverConfig)
    {
      AtlasEventLog.Write($"CyriRen.Atlas6.ServerServiceResource.ServiceUtils.ServiceStop: stopping service '{DataServiceName(serverConfig.InstanceName,serverConfig.DataPlatform)}'", EventLogEntryType.Information,  AtlasEventLog.EventSource.Atlas6);
      // the official way to stop a service, and provides some feedback
      var scStop = new ServerServiceController(serverConfig);
      // The call is made for its Refresh, so that IsStopped below reads the current status rather
      // than the status cached at construction.
      scStop.ServiceStatus();
      if (!scStop.IsStopped())
        scStop.StopService();
      AtlasEventLog.Write(
        $"CyriRen.Atlas6.ServerServiceResource.ServiceUtils.ServiceStop: stopping service '{DataServiceName(serverConfig.InstanceName, serverConfig.DataPlatform)}' IsStopped -> {scStop.IsStopped()}",
        EventLogEntryType.Information, AtlasEventLog.EventSource.Atlas6);
    }
    
    public static bool ServiceControl(IServiceConfig serverConfig, string command, string options = null)
    {
      return ServiceControl(DataServiceName(serverConfig.InstanceName, serverConfig.DataPlatform), command, options);
    }

    public static bool ServiceControl(string serviceName, string command, string options = null)
    {
      var process = new Process();
      process.StartInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\sc.exe";
      // The command line takes the form start "Atlas 6 Ax2012 Prod Service", with any quotes
      // removed from the name so that it stays one quoted argument; options are appended unquoted.
      process.StartInfo.Arguments = string.Format("{0} \"{1}\" {2}", command, (serviceName ?? string.Empty).Replace("\"", string.Empty), options);
      process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
      AtlasEventLog.Write($"ServerServerResources.ServiceUtils.ServiceControl {process.StartInfo.FileName} {process.StartInfo.Arguments}", EventLogEntryType.Information,  AtlasEventLog.EventSource.Atlas6);
      bool started = process.Start();
      // This blocks until sc.exe exits, but its exit code is never read, so true only means the
      // process started.
      process.WaitForExit();
      return started;
    }

    public static bool AxConfig(IServiceConfig config)
    {
      // These are the platforms counted as AX; the config's platform is resolved by
      // Install.ConfigDataPlatform.
      var axPlatforms = new List<DataPlatform> { DataPlatform.Ax2009, DataPlatform.Ax2012R2, DataPlatform.Ax2012, DataPlatform.Ax2012R3 };

      return axPlatforms.Contains(Install.ConfigDataPlatform(config));
    }

    public static void CacheDelete(IServiceConfig serverConfig)
    {
      AtlasEventLog.Write($"CyriRen.Atlas6.ServerServiceResource.ServiceUtils.CacheDelete: cache delete service '{serverConfig.InstanceName}'", EventLogEntryType.Information,  AtlasEventLog.EventSource.Atlas6);
      // The cache file is named after the service name plus ".cache" and is deleted from the
      // common Atlas location.
      AtlasFile.Delete($"{DataServiceName(serverConfig.InstanceName, serverConfig.DataPlatform)}.cache", AtlasFile.AtlasIOLocation.Common);
    }

    public static string CurrentPath()
    {
      // The result has no trailing separator, and a location without any separator would make
      // Substring throw.
      var curPath = System.Reflection.Assembly.GetCallingAssembly().Location;
      // Takes the directory of the calling assembly (a Windows or a Unix path).
      return curPath.Substring(0, curPath.LastIndexOfAny(new[] { '\\', '/' }));
    }

    /// <summary>
    /// Sets SignAssembly to true and AssemblyOriginatorKeyFile to the key file, adding a new
    /// PropertyGroup for each property that is missing. It then appends an ItemGroup with a None
    /// item for the key file and saves over the project. Every call appends another ItemGroup, so
    /// two runs leave two None entries.
    /// </summary>
    public static void StrongNameProject(string projectFilename, string signingFilename)
    {
      XDocument projDef = XDocument.Load(projectFilename);
      XNamespace ns = MSBuildNamespace;
      var root = projDef.Element(ns + "Project");
      // Only the first PropertyGroup is searched, so a property that sits in a later group is not
      // found and gets added again.
      var propertyGroup = root.Element(ns + "PropertyGroup");

      XElement signAssemblyProp = propertyGroup.Element(ns + "SignAssembly");
      if (signAssemblyProp == null)
      {
        var signAssemblyProp1 = new XElement(ns + "PropertyGroup");
        root.Add(signAssemblyProp1);
        var signAssemblyProp2 = new XElement(ns + "SignAssembly");
        signAssemblyProp1.Add(signAssemblyProp2);
        signAssemblyProp = signAssemblyProp2;
      }
      signAssemblyProp.Value = "true";

      XElement assemblyKeyFile = propertyGroup.Element(ns + "AssemblyOriginatorKeyFile");
      if (assemblyKeyFile == null)
      {
        var propertyGroup1 = new XElement(ns + "PropertyGroup");
        root.Add(propertyGroup1);
        var assemblyKeyFile1 = new XElement(ns + "AssemblyOriginatorKeyFile");
        propertyGroup1.Add(assemblyKeyFile1);
        assemblyKeyFile = assemblyKeyFile1;
      }
      assemblyKeyFile.Value = signingFilename;

      var itemGroup = new XElement(ns + "ItemGroup");
      root.Add(itemGroup);
      var noneElement = new XElement(ns + "None");
      itemGroup.Add(noneElement);
      noneElement.SetAttributeValue("Include", signingFilename);

      projDef.Save(projectFilename);
    }

    public static void AssemblyVersionSet(string codeLocation, string projectFilename)
    {
      // The path is codeLocation plus the first folder of the Release|AnyCPU OutputPath; for
      // example, OutputPath bin\Release\ gives codeLocation\bin\AssemblyInfo.cs.
      var assemblyInfoFilename = Path.Combine(codeLocation, OutputPath(Path.Combine(codeLocation, projectFilename)), "AssemblyInfo.cs");
      // Both attributes get MajorVersion.0.0.0, and the text carries the closing quote,
      // parenthesis and bracket because SourceSet rewrites the rest of the matched line.
      var assemblyVersion = $"\"{AtlasVersion.MajorVersion}.0.0.0\")]";
      SourceSet(assemblyInfoFilename, "[assembly: AssemblyVersion(", assemblyVersion);
      SourceSet(assemblyInfoFilename, "[assembly: AssemblyFileVersion(", assemblyVersion);
    }

    private static string OutputPath(string projectFilename) // get OutputPath from a .csproj
    {
      XmlDocument document = new XmlDocument();
      document.Load(projectFilename);

      XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(document.NameTable);
      xmlnsManager.AddNamespace("a", MSBuildNamespace);

      // Only the group whose Condition matches this exact text, spaces included, is read; if the
      // project lacks that group, SelectSingleNode returns null and InnerText throws.
      string outputPath = document.SelectSingleNode(@"/a:Project/a:PropertyGroup[@Condition="" '$(Configuration)|$(Platform)' == 'Release|AnyCPU' ""]/a:OutputPath", xmlnsManager).InnerText;

      // Only the text before the first backslash is kept, and an OutputPath without a backslash
      // makes Substring throw.
      return outputPath.Substring(0, outputPath.IndexOf('\\'));
    }

    private static void SourceSet(string csFilename, string lineStart, string lineEnd)
    {
      string[] lines = File.ReadAllLines(csFilename);
      bool found = false;
      for (int i = 0; i < lines.Length; i++)
      {
        if (!lines[i].IndexOf(lineStart).Equals(-1))
        {
          lines[i] = lines[i].Substring(0, lines[i].IndexOf(lineStart)) + lineStart + lineEnd;
          found = true;
          break;
        }
      }

      if (!found)
        lines = SourceAppendLine(lineStart, lineEnd, lines);

      File.WriteAllLines(csFilename, lines);
    }

    private static string[] SourceAppendLine(string lineStart, string lineEnd, string[] lines)
    {
      // The new array is one element longer, so the added line always ends up as the last line.
      string[] linesNew = new string[lines.Length + 1];
      for (int i = 0; i < lines.Length; i++)
      {
        linesNew[i] = lines[i];
      }
      linesNew[lines.Length] = lineStart + lineEnd;
      lines = linesNew;

      return lines;
    }

    #region New Model of configuration
    /// <summary>
    /// Each direct subfolder of Install.EntryAssemblyPath is loaded with Config.Load. Folders with
    /// no config are skipped, as are configs whose InstanceName differs from the folder name
    /// ignoring case, so folder "Prod" with instance "PROD" is kept. Each kept config gets this
    /// machine's name as ServerName. A new list sorted by instance name is built on every read.
    /// </summary>
    public static IEnumerable<IServiceConfig> ServiceConfigs
    {
      get
      {
        var serviceConfigs = new List<IServiceConfig>();
        AtlasEventLog.Write($"ServerServiceResource.ServiceUtils.ServiceConfigs  Install.EntryAssemblyPath -> {Install.EntryAssemblyPath} ", EventLogEntryType.Information, AtlasEventLog.EventSource.Atlas6);
        foreach (var serviceConfig in Directory.GetDirectories(Install.EntryAssemblyPath).Select(dir => new { dir, serviceConfig = Config.Load(dir)}).Where(e => e.serviceConfig != null && e.serviceConfig.InstanceName.ToLower().Equals(Path.GetFileName(e.dir).ToLower())).Select(e => e.serviceConfig))
        {
          serviceConfig.ServerName = Environment.MachineName;
          serviceConfigs.Add(serviceConfig);
          AtlasEventLog.Write($"ServerServiceResource.ServiceUtils.ServerInstances -> {serviceConfig.InstanceName} platform -> {serviceConfig.DataPlatform}", EventLogEntryType.Information, AtlasEventLog.EventSource.Atlas6);
        }

        return serviceConfigs.OrderBy(sc => sc.InstanceName).ToList();
      }
    }
    #endregion
  }
}
