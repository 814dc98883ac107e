/*
 * Installer that registers the service under an account and names derived from the configuration
 * file of the assembly containing OLAPService. OLAPService also uses its settings lookup to name
 * the running service.
 */
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.ServiceProcess;

namespace CyriRen.Atlas6.ServerWindowsService.OLAP
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller AtlasCubeServiceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) { components.Dispose(); }
            base.Dispose(disposing);
        }

        /// <summary>
        /// On one specific build host and domain the service runs under a fixed user account, and
        /// elsewhere under LocalSystem. Description, display name and service name come from the
        /// upper-cased InstanceName and the DataPlatform setting, and the service starts
        /// automatically.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.AtlasCubeServiceInstaller = new System.ServiceProcess.ServiceInstaller();

            string _compName = Environment.GetEnvironmentVariable("COMPUTERNAME");
            if (_compName.Equals("BUILDHOST01") && Environment.GetEnvironmentVariable("USERDNSDOMAIN").Equals("BUILDLAB.EXAMPLE"))
            {
                serviceProcessInstaller1.Account = ServiceAccount.User;
                serviceProcessInstaller1.Password = "<password>";
                serviceProcessInstaller1.Username = @"buildlab\ServiceAccount";
            }
            else
            {
                serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
                serviceProcessInstaller1.Password = null;
                serviceProcessInstaller1.Username = null;
            }

            string _companyName = GetConfigurationValue("InstanceName").ToUpper();
            string _configFileDataPlatform = GetConfigurationValue("DataPlatform", "OLAP2014");

            this.AtlasCubeServiceInstaller.Description = ServiceUtils.DataServiceDescription(_companyName, _configFileDataPlatform);
            this.AtlasCubeServiceInstaller.DisplayName = ServiceUtils.DataServiceDisplayName(_companyName, _configFileDataPlatform);
            this.AtlasCubeServiceInstaller.ServiceName = ServiceUtils.DataServiceName(_companyName, _configFileDataPlatform);
            this.AtlasCubeServiceInstaller.StartType = ServiceStartMode.Automatic;

            Installers.AddRange(new Installer[] { this.serviceProcessInstaller1, this.AtlasCubeServiceInstaller });
        }

        internal static string GetConfigurationValue(string key)
        {
            return GetConfigurationValue(key, null);
        }

        internal static string GetConfigurationValue(string key, string defaultValue)
        {
            var configKeyValue = String.Empty;

            var configFile =
                ConfigurationManager.OpenExeConfiguration(
                    Assembly.GetAssembly(typeof(OLAPService)).Location);

            // A key that is present wins. Otherwise any non-null default is used, even an empty
            // one. With no default, as in the one-argument overload, a missing key throws
            // IndexOutOfRangeException.
            if (configFile.AppSettings.Settings[key] != null)
            {
                configKeyValue = configFile.AppSettings.Settings[key].Value;
            }
            else
            {
                if (defaultValue != null)
                    configKeyValue = defaultValue;
                else
                    throw new IndexOutOfRangeException("Settings collection does not contain the requested key: " + key);
            }
            return configKeyValue;
        }
    }
}
