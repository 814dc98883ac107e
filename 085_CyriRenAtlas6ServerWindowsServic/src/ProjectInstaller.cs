/*
 * This installer is picked up by the .NET install tooling through RunInstaller. It registers the
 * HubSpot data service to run as NetworkService and start automatically, and names it from the
 * upper-cased InstanceName setting plus the platform name. GetConfigurationValue, which
 * HubSpotService also uses, reads app settings from the service assembly's own configuration file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;

using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;



namespace CyriRen.Atlas6.ServerWindowsService.HubSpot
{
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        #region Constructors etc

        private System.ComponentModel.IContainer components;
        private System.ServiceProcess.ServiceProcessInstaller AtlasHubSpotServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller AtlasHubSpotServiceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AtlasHubSpotServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.AtlasHubSpotServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // AtlasHubSpotServiceProcessInstaller
            this.AtlasHubSpotServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.NetworkService;
            this.AtlasHubSpotServiceProcessInstaller.Password = null;
            this.AtlasHubSpotServiceProcessInstaller.Username = null;
            // AtlasHubSpotServiceInstaller
            var instance = ProjectInstaller.GetConfigurationValue("InstanceName").ToUpper();
            var platform = CyriRen.Atlas6.Common.PCL.DataPlatform.HubSpot.ToString();
            this.AtlasHubSpotServiceInstaller.Description = ServiceUtils.DataServiceDescription(instance, platform);
            this.AtlasHubSpotServiceInstaller.DisplayName = ServiceUtils.DataServiceDisplayName(instance, platform);
            this.AtlasHubSpotServiceInstaller.ServiceName = ServiceUtils.DataServiceName(instance, platform);
            this.AtlasHubSpotServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // ProjectInstaller
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.AtlasHubSpotServiceProcessInstaller,
            this.AtlasHubSpotServiceInstaller});
        }
        /// <summary>
        /// Passing a null default makes the key mandatory, so a missing key throws instead of
        /// returning a fallback.
        /// </summary>
        internal static string GetConfigurationValue(string key)
        {
            return GetConfigurationValue(key, null);
        }

        internal static string GetConfigurationValue(string key, string defaultValue)
        {
            string retVal = string.Empty;
            // The file is located from the assembly that defines HubSpotService, so the same
            // configuration is read whether the service or the installer loads it.
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetAssembly(typeof(HubSpotService)).Location);

            // A present key returns its value. For an absent key, any non-null default, even an
            // empty one, is returned, and only a null default leads to the exception.
            if (config.AppSettings.Settings[key] != null)
            {
                retVal = config.AppSettings.Settings[key].Value;
            }
            else
            {
                if (defaultValue != null)
                    retVal = defaultValue;
                else
                    throw new IndexOutOfRangeException("Settings collection does not contain the requested key: " + key);
            }
            return retVal;
        }
        #endregion
    }
}
