/*
 * Describes how the service is installed and supplies the configuration lookups that CRMService
 * also uses. The installer reads InstanceName and DataPlatform from the application settings of
 * the assembly that contains CRMService. It turns them into the service name, display name and
 * description, and the service runs as LocalService with automatic start.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;

namespace CyriRen.Atlas6.ServerWindowsService.CRM
{
    /// <summary>
    /// RunInstaller(true) lets installation tools such as InstallUtil find and run this installer.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components = null;
        private System.ServiceProcess.ServiceProcessInstaller AtlasCRMServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller AtlasCRMServiceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        internal static string GetConfigurationValue(string key)
        {
            return GetConfigurationValue(key, null);
        }

        internal static string GetConfigurationValue(string key, string defaultValue)
        {
            string result = string.Empty;
            // Opens the .config file that belongs to the assembly containing CRMService, not the
            // configuration of whatever process is running the installer.
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetAssembly(typeof(CRMService)).Location);
            if (config.AppSettings.Settings[key] != null)
            {
                result = config.AppSettings.Settings[key].Value;
            }
            else
            {
                // For example, a missing DataPlatform key with default CRM2015 returns CRM2015,
                // while a missing InstanceName with no default throws.
                if (defaultValue != null)
                {
                    result = defaultValue;
                }
                else
                {
                    throw new IndexOutOfRangeException("Settings collection does not contain the requested key: " + key);
                }
            }
            return result;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.AtlasCRMServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.AtlasCRMServiceInstaller = new ServiceInstaller();

            // 
            // AtlasCRMServiceProcessInstaller
            // 
            this.AtlasCRMServiceProcessInstaller.Account = ServiceAccount.LocalService;
            this.AtlasCRMServiceProcessInstaller.Password = null;
            this.AtlasCRMServiceProcessInstaller.Username = null;

            // 
            // AtlasCRMServiceInstaller
            // 
            string instanceName = GetConfigurationValue("InstanceName").ToUpper();
            string dataPlatform = GetConfigurationValue("DataPlatform", "CRM2015");

            this.AtlasCRMServiceInstaller.Description =
                CyriRen.Atlas6.ServerServiceLibrary.Resources.ServiceUtils.DataServiceDescription(instanceName, dataPlatform);
            this.AtlasCRMServiceInstaller.DisplayName =
                CyriRen.Atlas6.ServerServiceLibrary.Resources.ServiceUtils.DataServiceDisplayName(instanceName, dataPlatform);
            this.AtlasCRMServiceInstaller.ServiceName =
                CyriRen.Atlas6.ServerServiceLibrary.Resources.ServiceUtils.DataServiceName(instanceName, dataPlatform);
            this.AtlasCRMServiceInstaller.StartType = ServiceStartMode.Automatic;

            this.Installers.AddRange(new System.Configuration.Install.Installer[] { 
                this.AtlasCRMServiceProcessInstaller,
                this.AtlasCRMServiceInstaller });
        }
    }
}
