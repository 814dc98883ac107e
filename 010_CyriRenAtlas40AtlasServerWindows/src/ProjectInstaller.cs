/*
 * Registers the service with Windows at install time. One installer runs the process as
 * LocalSystem, and the other sets the service name, display name, description and automatic start
 * from the same configuration keys the service reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;
using CyriRen.Atlas40.ServerServiceResource;

namespace CyriRen.Atlas40.AtlasServerWindowsService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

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
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();

            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;

            string instanceName = GetConfigurationValue("InstanceName").ToUpper();
            string platform = GetConfigurationValue("DataPlatform", "AX2009").ToUpper();

            this.serviceInstaller1.Description =
                ServiceUtils.DataServiceDescription(instanceName, platform);
            this.serviceInstaller1.DisplayName =
                ServiceUtils.DataServiceServiceName(instanceName, platform);
            this.serviceInstaller1.ServiceName =
                ServiceUtils.DataServiceServiceName(instanceName, platform);
            this.serviceInstaller1.StartType = ServiceStartMode.Automatic;

            this.Installers.AddRange(new Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }

        internal static string GetConfigurationValue(string key)
        {
            return GetConfigurationValue(key, null);
        }

        /// <summary>
        /// Reads appSettings from the config file of the assembly holding
        /// AtlasServerWindowsService, opened by its location, so the installer and the service read
        /// the same file. A present key wins even if its value is empty. Otherwise the default is
        /// used, and a null default makes the key required, so a missing key throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static string GetConfigurationValue(string key, string defaultValue)
        {
            string result = string.Empty;
            Assembly asm = Assembly.GetAssembly(typeof(AtlasServerWindowsService));
            Configuration config = ConfigurationManager.OpenExeConfiguration(asm.Location);
            if (config.AppSettings.Settings[key] != null)
                result = config.AppSettings.Settings[key].Value;
            else if (defaultValue != null)
                result = defaultValue;
            else
                throw new IndexOutOfRangeException("Settings collection does not contain the requested key: " + key);
            return result;
        }
    }
}
