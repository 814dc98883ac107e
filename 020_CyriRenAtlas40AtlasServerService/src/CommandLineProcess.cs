/*
 * Runs the server service from command-line arguments. It first finds the config path and handles
 * writesetupini, then loads the existing config, or starts a new one when installing. It then goes
 * through the arguments in order: single words run commands at once, and key=value pairs change
 * the config. Once all arguments are processed, it installs the service if asked and saves the
 * config only when a setting changed. The helpers read instance configs from the current path to
 * remove services or to write each instance's settings, including whether its service is running,
 * into the setup INI file.
 */
using System;
using System.Linq;
using System.Threading;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.ServerServiceResource;

namespace CyriRen.Atlas40.AtlasServerServiceApp
{
  public class CommandLineProcess : AtlasCommon.CommandLineProcess
  {
    private const string CommandServiceRemove = "servicesremove";
    private const string SettingAXServerName = "axservername";
    private const string SettingAXPortNumber = "axportnumber";
    private const string SettingDataPlatform = "dataplatform";
    private const string SettingLicensingServerName = "licensingservername";
    private const string SettingLicensingServerPort = "licensingserverport";
    private const string SettingLoggingEnabled = "loggingenabled";
    private const string SettingLogPath = "logpath";
    private const string SettingLabelPath = "labelpath";
    private const string SettingInstanceName = "serverserviceinstance";
    private const string SettingServiceStart = "servicestart";
    private const string SettingServicePort = "serviceport";
    private const string SettingServerPath = "serverpath";
    private const string SettingWebService = "webservice";

    public CommandLineProcess(string[] arguments)
    {
      string server_path = ConfigPath(arguments);
      bool bConfigChanged = false;
      bool bServiceInstall = ContainsCommand(arguments, "installservice");
      bool bServiceStart = true;

      // This runs before the path check, so writesetupini works even when no servicepath argument
      // is given.
      if (ContainsCommand(arguments, "writesetupini")) { WriteSetupIni(); };

      // Without a servicepath, and with no install requested, there is no config to load or
      // change, so the remaining arguments are ignored.
      if (server_path.Length.Equals(0) && !bServiceInstall) { return; }

      ServerConfig config = bServiceInstall ? new ServerConfig() : ServerServiceIO.ConfigLoad(server_path);

      // Arguments are handled in the order given, so cacheclear acts on the config as it stands at
      // that point and does not see settings that appear after it. Inside the inner switches,
      // continue moves on to the next argument.
      foreach (string str in arguments)
      {
        AtlasEventLog.Write(string.Format("ServerServiceApp.CommandLineProcess '{0}'", str));
        // An argument whose value holds '=' splits into more than two parts and matches no case,
        // so it is ignored. The servicepath argument also arrives here and falls through, because
        // no case names it.
        string[] settingSplitter = str.Split('=');
        switch (settingSplitter.Length)
        {
          case 1:
            switch (settingSplitter[0].ToLower())
            {
              case "cacheclear": ServerServiceIO.CacheDelete(config); continue;
              case CommandServiceRemove: ServicesRemove(server_path); continue;
            }
            break;

          case 2:
            switch (settingSplitter[0].ToLower())
            {
              case SettingAXServerName: config.DataServerName = settingSplitter[1]; bConfigChanged = true; continue;
              case SettingAXPortNumber: config.AXPortNumber = settingSplitter[1]; bConfigChanged = true; continue;
              case SettingDataPlatform: config.DataPlatform = Install.DataPlatform(settingSplitter[1]); bConfigChanged = true; continue;
              case SettingLicensingServerName: config.LicensingServerName = settingSplitter[1]; bConfigChanged = true; continue;
              case SettingLicensingServerPort: config.LicensingServerPort = settingSplitter[1]; bConfigChanged = true; continue;
              case SettingLoggingEnabled: config.LoggingEnabled = IsTrue(settingSplitter[1]); bConfigChanged = true; continue;
              case SettingLogPath: config.LogPath = settingSplitter[1]; bConfigChanged = true; continue;
              case SettingLabelPath: config.LabelPath = settingSplitter[1]; bConfigChanged = true; continue;
              case SettingInstanceName: config.InstanceName = settingSplitter[1]; bConfigChanged = true; continue;
              case SettingServicePort: config.ServicePort = settingSplitter[1]; bConfigChanged = true; continue;
              // True when the value is "true" in any case, or empty. For example "servicestart="
              // gives true and "servicestart=no" gives false. This only affects the install call
              // and does not mark the config as changed.
              case SettingServiceStart: bServiceStart = settingSplitter[1].ToLower().Equals(true.ToString().ToLower()) || settingSplitter[1].Length.Equals(0); continue;
              case SettingServerPath: config.ServerPath = settingSplitter[1]; bConfigChanged = true; continue;
              case SettingWebService: config.WebService = IsTrue(settingSplitter[1]); bConfigChanged = true; continue;
            }
            break;
        }
      }

      // Install runs before save, so a newly built config is saved only after the service install
      // returns without throwing.
      if (bServiceInstall)
      {
        Install.Service(config, bServiceStart);
      }

      if (bConfigChanged)
      {
        ServerServiceIO.ConfigSave(config);
      }
    }

    /// <summary>
    /// Returns true if command is present in collection
    /// </summary>
    /// <param name="arguments">Collection of comamnds</param>
    /// <param name="command">Command to look for</param>
    /// <returns>True if the collection contains the command</returns>
    private bool ContainsCommand(string[] arguments, string command) { return !arguments.Where(a => a.ToLower().Equals(command)).Count().Equals(0); }

    #region Remove Services
    /// <summary>
    /// Each instance under the current path gets the given path as its ServerPath before it is
    /// removed. An InvalidOperationException for one instance is logged and the loop goes on to the
    /// next. Labels are removed afterwards whether or not the service removals succeeded.
    /// </summary>
    private static void ServicesRemove(string serverPath)
    {
      foreach (ServerConfig config in ServerServiceIO.ServerInstances(ServerServiceIO.CurrentPath()))
      {
        try
        {
          config.ServerPath = serverPath; // hanlde the custom path
          Install.ServiceRemove(config);
        }
        catch (InvalidOperationException ex) { AtlasEventLog.Write(string.Format("ServerServiceApp.ServicesRemove Error: {0}", ex.Message)); }
      }

      try { Install.LabelsRemove(ServerServiceIO.CurrentPath()); }
      catch (Exception ex) { AtlasEventLog.Write(string.Format("ServerServiceApp.ServicesRemove Error removing labels: {0}", ex.Message)); }
    }
    #endregion

    /// <summary>
    /// Writes all server instances to the project setup.ini for deployment purposes
    /// </summary>
    private static void WriteSetupIni()
    {
      // Instances are written to sections named SectionServer plus a zero-based index. The loop
      // after them blanks the numbered sections that follow for as long as they still hold an
      // instance name.
      AtlasSetupIni setupIni = new AtlasSetupIni();
      setupIni.IniWriteValue(AtlasSetupIni.SectionSetup, AtlasSetupIni.KeyServer, true.ToString());

      int serverIndex = 0;
      string server = string.Empty;
      foreach (ServerConfig config in ServerServiceIO.ServerInstances(ServerServiceIO.CurrentPath()))
      {
        server = AtlasSetupIni.SectionServer + serverIndex;
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyServerServiceInstance, config.InstanceName);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyServicePort, config.ServicePort);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyWebService, config.WebService.ToString());
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyAXServerName, config.DataServerName);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyAXServerPort, config.AXPortNumber);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyDataPlatform, config.DataPlatform);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyLabelPath, config.LabelPath);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyLogPath, config.LogPath);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyLicensingServerEnabled, config.LicensingServerEnabled.ToString());
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyLicensingServerName, config.LicensingServerName);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyLicensingServerPort, config.LicensingServerPort);
        // ServiceIsRunning waits 20 seconds each time it is called, so this step makes the method
        // take at least 20 seconds per instance.
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyServiceIsRunning, ServiceIsRunning(config).ToString());

        serverIndex++;
      }

      // Clean out any cruft that could be left over
      server = AtlasSetupIni.SectionServer + serverIndex;
      // Example: the INI held Server0 to Server2 and there are now two instances. Server0 and
      // Server1 are rewritten, Server2 still has an instance name and is blanked, and Server3 is
      // empty, which ends the loop.
      while (!setupIni.IniReadValue(server, AtlasSetupIni.KeyServerServiceInstance).Length.Equals(0))
      {
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyServerServiceInstance, string.Empty);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyServicePort, string.Empty);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyWebService, string.Empty);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyAXServerName, string.Empty);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyAXServerPort, string.Empty);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyDataPlatform, string.Empty);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyLicensingServerEnabled, string.Empty);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyLicensingServerName, string.Empty);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyLicensingServerPort, string.Empty);
        setupIni.IniWriteValue(server, AtlasSetupIni.KeyServiceIsRunning, string.Empty);
        serverIndex++;
        server = AtlasSetupIni.SectionServer + serverIndex;
      }
    }

    /// <summary>
    /// Checks if the service is running
    /// </summary>
    /// <param name="serviceConfig">ServerConfig object to check against</param>
    private static bool ServiceIsRunning(ServerConfig serviceConfig)
    {
      bool result = false;
      // Waits 20 seconds before the status check. Any failure to reach the service controller is
      // logged and reported as not running.
      Thread.Sleep(20000);
      try
      {
        ServerServiceController ssc = new ServerServiceController(ServiceUtils.DataServiceServiceName(serviceConfig.InstanceName, serviceConfig.DataPlatform));
        result = ssc.IsRunning();
      }
      catch (Exception ex) { AtlasEventLog.Write(string.Format("ServerServiceApp.CommandLineProcess: Error communicating with service '{0}'. /n/r {1} ", ServiceUtils.DataServiceServiceName(serviceConfig.InstanceName, serviceConfig.DataPlatform), ex.Message)); }
      return result;
    }

    /// <summary>
    /// Returns the value of the first servicepath=value argument, with the key matched in any case.
    /// It returns an empty string when there is none, which makes the constructor stop early unless
    /// an install was requested.
    /// </summary>
    private static string ConfigPath(string[] p)
    {
      string result = string.Empty;

      foreach (string str in p)
      {
        string[] stringSplitter = str.Split('=');
        if (stringSplitter.Length.Equals(2) && stringSplitter[0].ToLower().Equals("servicepath"))
        {
          result = stringSplitter[1]; break;
        }
      }

      return result;
    }
  }
}
