/*
 * Installs the service under the NetworkService account with automatic start, naming it from the
 * upper-cased instance name and data platform in the configuration, and reads those settings for
 * the service too.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Configuration;
using System.ServiceProcess;
using System.Reflection;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;

namespace CyriRen.Atlas6.ServerWindowsService.DB {
    [RunInstaller(true)]
    public class ProjectInstaller : Installer {
        private IContainer components;
        private ServiceProcessInstaller AtlasDBServiceProcessInstaller;
        private ServiceInstaller AtlasDBServiceInstaller;

        public ProjectInstaller() {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            AtlasDBServiceProcessInstaller = new ServiceProcessInstaller();
            AtlasDBServiceInstaller = new ServiceInstaller();
            AtlasDBServiceProcessInstaller.Account = ServiceAccount.NetworkService;
            AtlasDBServiceProcessInstaller.Password = null;
            AtlasDBServiceProcessInstaller.Username = null;

            string InstanceName = GetConfigurationValue("InstanceName").ToUpper();
            string DataPlatform = GetConfigurationValue("DataPlatform").ToUpper();
            
            //Se setean descripciones del servicio, su nombre para mostrar (en interface) y nombre del servicio en el SCM
            AtlasDBServiceInstaller.Description = ServiceUtils.DataServiceDescription(InstanceName, DataPlatform);
            AtlasDBServiceInstaller.DisplayName = ServiceUtils.DataServiceDisplayName(InstanceName, DataPlatform);
            AtlasDBServiceInstaller.ServiceName = ServiceUtils.DataServiceName(InstanceName, DataPlatform);

            AtlasDBServiceInstaller.StartType = ServiceStartMode.Automatic;

            this.Installers.AddRange(new Installer[] { this.AtlasDBServiceProcessInstaller, this.AtlasDBServiceInstaller });

        }

        internal static string GetConfigurationValue(string key) {
            return GetConfigurationValue(key, null);
        }
        /// <summary>
        /// Reads the key from the configuration file of the assembly holding DBService; a missing
        /// key returns defaultValue, or throws IndexOutOfRangeException when defaultValue is null,
        /// as the one-argument overload always passes.
        /// </summary>
        internal static string GetConfigurationValue(string key, string defaultValue) {
            string value = string.Empty;
            Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration( 
                Assembly.GetAssembly(typeof(DBService)).Location );
            if (config.AppSettings.Settings[key] != null) {
                value = config.AppSettings.Settings[key].Value;
            } else if (defaultValue != null) {
                value = defaultValue;
            } else {
                throw new System.IndexOutOfRangeException("Settings collection does not contain the requested key: " + key);
            }
            return value;
        }
    }
}
