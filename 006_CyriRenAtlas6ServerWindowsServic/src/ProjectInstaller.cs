/*
 * Registers the service with Windows at install time, running as LocalSystem with automatic start.
 * Its name, display name and description come from the InstanceName setting (upper-cased) and the
 * DataPlatform setting. GetConfigurationValue is also called by the service constructor, so both
 * read the same executable configuration.
 */
namespace CyriRen.Atlas6.ServerWindowsService.OData
{
  using System;
  using System.Collections.Generic;
  using System.Configuration.Install;
  using System.Reflection;
  using System.ServiceProcess;
  using System.ComponentModel;

  using ServerServiceLibrary.Resources;

  /// <summary>
  /// Project installer
  /// </summary>
  [RunInstaller(true)]
  public class ProjectInstaller : Installer
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private ServiceProcessInstaller serviceProcessInstaller1;
    private ServiceInstaller serviceInstaller1;

    /// <summary>
    /// Constructor
    /// </summary>
    public ProjectInstaller()
    {
      this.InitializeComponent();
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.serviceProcessInstaller1 = new ServiceProcessInstaller();
      this.serviceInstaller1 = new ServiceInstaller();
      // 
      // serviceProcessInstaller1
      // 
      this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
      this.serviceProcessInstaller1.Password = null;
      this.serviceProcessInstaller1.Username = null;
      // 
      // serviceInstaller1
      // 
      string instanceName = GetConfigurationValue("InstanceName").ToUpper();
      string dataPlatform = GetConfigurationValue("DataPlatform");

      this.serviceInstaller1.Description = ServiceUtils.DataServiceDescription(instanceName, dataPlatform); 
      this.serviceInstaller1.DisplayName = ServiceUtils.DataServiceDisplayName(instanceName, dataPlatform);
      this.serviceInstaller1.ServiceName = ServiceUtils.DataServiceName(instanceName, dataPlatform);
      this.serviceInstaller1.StartType = ServiceStartMode.Automatic;

      this.Installers.AddRange(new Installer[] { this.serviceProcessInstaller1, this.serviceInstaller1});
    }

    /// <summary>
    /// Passes a null default, so a missing key throws.
    /// </summary>
    internal static string GetConfigurationValue(string key) { return GetConfigurationValue(key, null); }

    /// <summary>
    /// Opens the configuration of the assembly holding ODataService and returns the key's value.
    /// Without the key it returns the default, or throws IndexOutOfRangeException when the default
    /// is null. For example, a missing key with default "X" returns "X".
    /// </summary>
    internal static string GetConfigurationValue(string key, string defaultValue)
    {
      string retValue = string.Empty;
      //Get configuration file associated with executable
      System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(Assembly.GetAssembly(typeof(ODataService)).Location);
      if (config.AppSettings.Settings[key] != null)
      {
        retValue = config.AppSettings.Settings[key].Value;
      }
      else if (defaultValue != null)
      {
        retValue = defaultValue;
      }
      else
      {
        throw new IndexOutOfRangeException("Settings collection does not contain the requested key: " + key);
      }

      return retValue;
    }
  }
}
