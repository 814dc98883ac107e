/*
 * Registers the service to run under NetworkService with automatic start, taking its names and
 * description from the instance and platform settings. The same class reads those settings for the
 * running service.
 */
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Reflection;
using CyriRen.Atlas40.ServerServiceResource;
using System.ServiceProcess;

namespace CyriRen.Atlas.DBWindowsService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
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
            var configValue = string.Empty;
            var location = Assembly.GetAssembly(typeof(AtlasDBWindowsService)).Location;
            // The configuration is opened from the service assembly's path rather than the current
            // process, so installer hosts and the service read the same file.
            var configuration = ConfigurationManager.OpenExeConfiguration(location);

            // The stored value wins, then a non-null default; an empty default still counts, and
            // only a null default throws.
            if (configuration.AppSettings.Settings[key] != null)
            {
                configValue = configuration.AppSettings.Settings[key].Value;
            }
            else if (defaultValue != null)
            {
                configValue = defaultValue;
            }
            else
            {
				throw new System.IndexOutOfRangeException("Settings collection does not contain the requested key: " + key);
            }
            return configValue;
		}

    }
}
