/*
 * Reads and writes the app's files in the folder holding the executing assembly. config.xml and
 * LicensePool.xml are handled as XDocuments: the load methods return a document with its expected
 * root even when the file is absent, and the save methods overwrite the file. The service port
 * lives in two .exe.config files, one for this app and one for the Windows service; PortSet
 * rewrites both, while PortGet reads only the app's copy.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Reflection;
using System.Xml.Linq;

namespace CyriRen.Atlas40.AtlasServerLicensingApp
{
	public static class ServerLicensingAppIO
    {
        private const string CONFIG_XML = "config.xml";
        private const string LICENSEPOOL_XML = "LicensePool.xml";
        private const string APP_CONFIG_FILE_NAME = "CyriRen.Atlas40.AtlasServerLicensingApp.exe.config";
        private const string SERVICE_CONFIG_FILE_NAME = "CyriRen.Atlas40.AtlasServerLicensingWindowsService.exe.config";

        public static void PortSet(string port)
        {
            AppConfigUpdate(port);
            ServiceConfigUpdate(port);
        }

        public static string PortGet()
        {
            string port = string.Empty;
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the loader from fetching external DTDs or entities.
            doc.XmlResolver = null;
            string filename = AppConfigFilename();
            doc.Load(filename);
            // Throws if the app config file or its ServerLicensingServicePort entry is missing.
            XmlElement node = (XmlElement)doc.SelectSingleNode("//configuration/appSettings/add[@key=\"ServerLicensingServicePort\"]");
            port = node.GetAttribute("value");
            return port;
        }
		public static XDocument LoadConfig()
		{
			XDocument configFile = LoadXDoc(CONFIG_XML);
			// A missing config.xml yields an empty document, which gets an AtlasConfiguration root
			// here so callers can add to it.
			if(configFile.Root == null)
			{
				configFile.Document.Add(new XElement("AtlasConfiguration"));
			}
			return configFile;
		}

        public static XDocument LoadLicensePool()
        {
            XDocument configFile = LoadXDoc(LICENSEPOOL_XML);
            if(configFile.Root == null)
            {
                configFile.Add(new XElement("LicensePool"));
            }
            return configFile;
        }

        private static XDocument LoadXDoc(string filename)
        {
            XDocument doc;
            string folder = GetAppInstallationFolder();
            string path = Path.Combine(folder, filename);
            // An absent file gives a rootless document rather than an error.
            if (File.Exists(path))
            {
                doc = XDocument.Load(path);
            }
            else
            {
                doc = new XDocument();
            }
            return doc;
        }

		public static void SaveConfig(XDocument configFile)
		{
            SaveXDoc(configFile, CONFIG_XML);
		}

        public static void SaveLicensePool(XDocument configFile)
        {
            SaveXDoc(configFile, LICENSEPOOL_XML);
        }

        private static void SaveXDoc(XDocument configFile, string filename)
        {
            configFile.Save(Path.Combine(GetAppInstallationFolder(), filename));
        }

        public static void ServiceConfigUpdate(string port)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            string folder = GetAppInstallationFolder();
            string filename = Path.Combine(folder, SERVICE_CONFIG_FILE_NAME);
            // Unlike the app config, a missing service config is skipped silently.
            if (File.Exists(filename))
            {
                doc.Load(filename);
                XmlElement node = (XmlElement)doc.SelectSingleNode("//configuration/system.serviceModel/services/service[@name=\"CyriRen.Atlas40.AtlasServerLicensingServiceLibrary.AtlasServerLicensingService\"]");
                node = (XmlElement)node.SelectSingleNode("//host/baseAddresses");
                // Every existing base address is removed through a ToList snapshot and replaced by
                // one net.tcp address on localhost with the given port.
                foreach (XmlNode child in node.ChildNodes.Cast<XmlNode>().ToList())
                {
                    node.RemoveChild(child);
                }
                XmlElement child2 = doc.CreateElement("add");
                XmlAttribute attribute2 = doc.CreateAttribute("baseAddress");
                attribute2.Value = String.Format("net.tcp://localhost:{0}/AtlasServerLicensingService", port);
                child2.Attributes.Append(attribute2);
                node.AppendChild(child2);
                doc.Save(filename);
            }
        }

        private static void AppConfigUpdate(string port)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            string filename = AppConfigFilename();
            doc.Load(filename);
            XmlElement node = (XmlElement)doc.SelectSingleNode("//configuration/appSettings/add[@key=\"ServerLicensingServicePort\"]");
            // Only the value attribute changes; the rest of the file is saved as loaded.
            node.SetAttribute("value", port);
            doc.Save(filename);
        }

        private static string AppConfigFilename()
        {
            return Path.Combine(GetAppInstallationFolder(), APP_CONFIG_FILE_NAME);
        }

		public static string GetAppInstallationFolder()
		{
			string location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// Drops a leading "file:\" prefix of six characters so the result is a plain folder
			// path.
			if (location.StartsWith("file:\\", StringComparison.Ordinal))
			{
				location = location.Substring(6);
			}
			return location;
		}
    }
}
