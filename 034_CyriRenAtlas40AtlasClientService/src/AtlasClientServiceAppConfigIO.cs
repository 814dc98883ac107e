using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace CyriRen.Atlas40.AtlasClientServiceAppShared
{
    /// <summary>
    /// Where the client programs are installed: the folder of this assembly, which the add-in and
    /// formula registrations point at.
    /// </summary>
    public static class AtlasClientServiceAppConfigIO
    {
        public static string GetClientInstallationFolder()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public const string APP_CONFIG_FILENAME = "CyriRen.Atlas40.AtlasClientServiceApp.exe.config";

        public static void Save(bool loggingEnabled, string logPath, bool webService)
        {
            Save(loggingEnabled, logPath, webService, false);
        }

        /// <summary>
        /// Writes the client app's settings into its .exe.config in the installation folder: the
        /// appSetting WebService, and the WCF trace (System.ServiceModel) to logPath while logging
        /// is on. A missing config file is written only when createIfMissing (the command line).
        /// </summary>
        public static void Save(bool loggingEnabled, string logPath, bool webService, bool createIfMissing)
        {
            string path = Path.Combine(GetClientInstallationFolder(), APP_CONFIG_FILENAME);
            if (!File.Exists(path) && !createIfMissing)
            {
                return;
            }
            XDocument config = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("configuration"));

            XElement appSettings = ConfigElement(config.Root, "appSettings");
            appSettings.Elements("add").Where(add => (string)add.Attribute("key") == "WebService").Remove();
            appSettings.Add(new XElement("add", new XAttribute("key", "WebService"), new XAttribute("value", webService)));

            XElement diagnostics = ConfigElement(config.Root, "system.diagnostics");
            diagnostics.RemoveNodes();
            if (loggingEnabled)
            {
                diagnostics.Add(new XElement("sources",
                    new XElement("source", new XAttribute("name", "System.ServiceModel"), new XAttribute("switchValue", "Information, ActivityTracing"),
                        new XElement("listeners",
                            new XElement("add", new XAttribute("name", "xml"), new XAttribute("type", "System.Diagnostics.XmlWriterTraceListener"), new XAttribute("initializeData", logPath))))),
                    new XElement("trace", new XAttribute("autoflush", true)));
            }
            config.Save(path);
        }

        private static XElement ConfigElement(XElement parent, string name)
        {
            XElement element = parent.Element(name);
            if (element == null)
            {
                element = new XElement(name);
                parent.Add(element);
            }
            return element;
        }
    }
}
