/*
 * Builds Windows service names and descriptions from the Atlas version, data platform and instance
 * name, starts and stops those services, and reads and writes each service instance's two
 * configuration files. ServerInstances scans a folder's subfolders and calls ConfigLoad on each.
 * ConfigLoad chooses the data platform file by which config filename exists, reads the WCF port,
 * logging, instance, platform and binding type from it, then reads server, database, labels and
 * licensing values from config.xml. ConfigSave goes the other way: it writes config.xml first,
 * then removes the binding and service entries from the data platform file and rebuilds them
 * through BindingsTCP or BindingsHttp and then Service. Load and save share state only through the
 * ServerConfig object, and saving relies on ServicePath being set, as ConfigLoad does.
 */
#region using

using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Xml;
using System.Reflection;
using CyriRen.Atlas40.AtlasCommon;

#endregion

namespace CyriRen.Atlas40.ServerServiceResource
{
    public static class ServiceUtils
    {
        #region Vars

        public const string SERVERCONFIG = "config.xml";
        /// <summary>
        /// RemoveBindingsAndService uses this XPath to find the TCP binding, and through it the
        /// netTcpBinding container to drop.
        /// </summary>
        private const string XPATHTCP_BINDING = "/configuration/system.serviceModel/bindings/netTcpBinding/binding[@name=\"NetTcpBinding_IAtlasServerService\"]";
        /// <summary>
        /// ConfigLoad uses this XPath to tell web-service instances from TCP ones, and
        /// RemoveBindingsAndService uses it to drop the http binding container.
        /// </summary>
        private const string XPATHHTTP_BINDING = "/configuration/system.serviceModel/bindings/wsHttpBinding/binding[@name=\"WSHttpBinding_IAtlasServerService\"]";
        private const string XPATHLABELSLOCATION = "/configuration/appSettings/add[@key=\"LabelsLocation\"]";
        /// <summary>
        /// The {0} placeholder is filled with the data platform's service name before the lookup.
        /// </summary>
        private const string XPATHSERVICE = "/configuration/system.serviceModel/services/service[@name=\"{0}\"]";
        private const string Licensing = "Licensing";
        private const string Server = "Server";

        #endregion

        /// <summary>
        /// The Replace folds a double space into one when a formatted part is empty. For example,
        /// an empty version gives "Atlas  Licensing Server Service", which becomes "Atlas Licensing
        /// Server Service".
        /// </summary>
        public static string LicensingServiceName()
        {
            return string.Format("Atlas {0} {1} {2} Service", AtlasVersion.VersionNumber(), Licensing, Server).Replace("  ", " ");
        }

        public static string LicensingServiceDescription()
        {
            return string.Format("CyriRen - Atlas {0} {1} {2} Service", AtlasVersion.VersionNumber(), Licensing, Server).Replace("  ", " ");
        }

        /// <summary>
        /// The service name is the display name with instance and platform upper-cased. For
        /// example, instance "inst1" on platform "sql" gives "Atlas &lt;version&gt; SQL INST1
        /// Service". A null argument throws before any formatting.
        /// </summary>
        public static string DataServiceServiceName(string instanceName, string dataPlatform)
        {
            return DataServiceDisplayName(instanceName.ToUpper(), dataPlatform.ToUpper());
        }

        /// <summary>
        /// Unlike DataServiceServiceName, this keeps the caller's casing. Service start, stop and
        /// control go through the upper-cased form.
        /// </summary>
        public static string DataServiceDisplayName(string instanceName, string dataPlatform)
        {
            return string.Format("Atlas {0} {1} {2} Service", AtlasVersion.VersionNumber(), dataPlatform, instanceName).Replace("  ", " ");
        }

        public static string DataServiceDescription(string instanceName, string dataPlatform)
        {
            return string.Format("CyriRen - Atlas {0} {1} {2} Service", AtlasVersion.VersionNumber(), dataPlatform, instanceName).Replace("  ", " ");
        }

        /// <summary>
        /// The log line names only the instance. The actual start runs through sc.exe and blocks
        /// until sc.exe exits.
        /// </summary>
        public static void ServiceStart(ServerConfig serverConfig)
        {
            AtlasEventLog.Write(
                string.Format(
                    "CyriRen.Atlas40.ServerServiceResource.ServiceUtils.ServiceStart: starting service '{0}'",
                    serverConfig.InstanceName));

            ServiceControl(serverConfig, "Start");
        }

        public static void ServiceStop(ServerConfig serverConfig)
        {
            ServiceStop(serverConfig, false);
        }

        /// <summary>
        /// With wait false, the method sends an sc.exe stop and returns once sc.exe exits. With
        /// wait true, it asks the controller to stop and then polls. It sleeps 30 seconds per check
        /// for at most 10 checks, so it waits about five minutes at most, and returns whether or
        /// not the service has stopped.
        /// </summary>
        public static void ServiceStop(ServerConfig serverConfig, bool wait)
        {
            // The logged name is not upper-cased, so its casing can differ from the name used to
            // control the service.
            AtlasEventLog.Write(
                string.Format(
                    "CyriRen.Atlas40.ServerServiceResource.ServiceUtils.ServiceStop: stopping service '{0}', wait={1}",
                    string.Format("Atlas {0} {1} {2} Service", AtlasVersion.VersionNumber(), serverConfig.DataPlatform, serverConfig.InstanceName),
                    wait));

            if (!wait)
            {
                ServiceControl(serverConfig, "Stop");
            }
            else
            {
                const int MAX_LOOP_COUNT = 10;
                int loopCount = 0;

                // This name is built by DataServiceServiceName, the same way as the installed
                // service name.
                var controller = new ServerServiceController(DataServiceServiceName(serverConfig.InstanceName, serverConfig.DataPlatform));

                // The stop request is skipped when the service already reports stopped, so only
                // the polling loop below runs.
                if (!controller.IsStopped())
                    controller.StopService();

                // The loop ends as soon as the service reports stopped or the tenth sleep has
                // passed. Running out of checks raises no error.
                while (!controller.IsStopped() && loopCount < MAX_LOOP_COUNT)
                {
                    loopCount++;
                    System.Threading.Thread.Sleep(30000);
                }
            }
        }

        /// <summary>
        /// Runs sc.exe from the Windows system folder with the command and the quoted service name,
        /// then blocks until it exits. Any command string is passed through as given, so the caller
        /// must supply a valid sc verb such as "Start" or "Stop".
        /// </summary>
        internal static void ServiceControl(ServerConfig serverConfig, string command)
        {
            var startInfo = new ProcessStartInfo(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\sc.exe");
            var process = new Process();

            // Double quotes are stripped from the name so that it stays inside the one pair added
            // here. For example, "Stop" for instance "inst" on "sql" gives the arguments Stop
            // "Atlas <version> SQL INST Service".
            startInfo.Arguments = string.Format("{0} \"{1}\"", command, DataServiceServiceName(serverConfig.InstanceName, serverConfig.DataPlatform).Replace("\"", string.Empty));
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            process.StartInfo = startInfo;

            AtlasEventLog.Write(string.Format("ServerServerResources.ServiceUtils.ServiceControl {0} {1}",
                                         process.StartInfo.FileName,
                                         process.StartInfo.Arguments));
            process.Start();
            process.WaitForExit();
        }

        /// <summary>
        /// Only the immediate subfolders of path are examined. Folders where ConfigLoad returns
        /// null are dropped, and the rest are sorted by InstanceName. If path does not exist,
        /// Directory.GetDirectories throws.
        /// </summary>
        public static List<ServerConfig> ServerInstances(string path)
        {
            var retServerConfigs = new List<ServerConfig>();
            ServerConfig serverConfig;

            List<string> oPaths = Directory.GetDirectories(path).ToList();

            // Find folders with server cfg files and add their path
            // to the server config.  This path is used to update the config.
            foreach (string instancePath in oPaths)
            {
                serverConfig = ConfigLoad(instancePath);

                if (serverConfig != null)
                    retServerConfigs.Add(serverConfig);
            }

            return retServerConfigs
                .OrderBy(sc => sc.InstanceName)
                .ToList();
        }

        /// <summary>
        /// Returns null when the folder matches no known data platform, when the data platform file
        /// cannot be parsed, or when either configuration block below throws. The Axapta 5.0 SP2
        /// layout is checked first and needs both its own file and config.xml. The SQL Server 2008
        /// R2 layout needs only its own file, so a folder holding both platform files is treated as
        /// Axapta only when config.xml is present.
        /// </summary>
        public static ServerConfig ConfigLoad(string path)
        {
            ServerConfig config = null;
            string sXmlFileAtlas = Path.Combine(path, SERVERCONFIG);
            string sXmlFileDataPlatform = string.Empty;
            DataPlatformConfig dataPlatformConfig = new DataPlatformConfig();

            if (File.Exists(Path.Combine(path, Install.DataPlatformConfig(DataPlatform.Axapta50sp2).ConfigFilename)) &&
                File.Exists(sXmlFileAtlas))
            {
                // Axapta 5.0
                dataPlatformConfig = Install.DataPlatformConfig(DataPlatform.Axapta50sp2);
                sXmlFileDataPlatform = Path.Combine(path, dataPlatformConfig.ConfigFilename);
            }
            else if (File.Exists(Path.Combine(path, Install.DataPlatformConfig(DataPlatform.SqlServer2008R2).ConfigFilename)))
            {
                // SQL Server 2008 R2
                dataPlatformConfig = Install.DataPlatformConfig(DataPlatform.SqlServer2008R2);
                sXmlFileDataPlatform = Path.Combine(path, Install.DataPlatformConfig(DataPlatform.SqlServer2008R2).ConfigFilename);
            }

            // An empty path here means neither platform file was found, and null is returned.
            if (sXmlFileDataPlatform.Length > 0)
            {
                config = new ServerConfig();
                // ServicePath records the folder so that ConfigSave can find both files again.
                config.ServicePath = path;

                // Load the XML from the installation file
                var xmlDocument = new XmlDocument();
                // A malformed data platform file is logged and the method returns null.
                try
                {
                    xmlDocument.Load(sXmlFileDataPlatform);
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(string.Format("ServerServiceIO: Invalid config file: '{0}' \n\r {1}", sXmlFileDataPlatform, ex.Message), EventLogEntryType.Error);
                    // Returning here leaves the config.xml values unread.
                    return null;
                }

                XmlNode xmlNode;

                // load service based information
                try
                {
                    // get port from service
                    xmlNode = xmlDocument.SelectSingleNode("//system.serviceModel/services/service[@name=\"" + dataPlatformConfig.ServiceName + "\"]/host/baseAddresses/add");
                    string serviceAddress = xmlNode.Attributes["baseAddress"].Value;
                    var colonIndex = serviceAddress.LastIndexOf(':') + 1;
                    config.ServicePort = serviceAddress.Substring(colonIndex, serviceAddress.LastIndexOf('/') - colonIndex);

                    // Get logging flag
                    xmlNode = xmlDocument.SelectSingleNode("//system.diagnostics/sources/source[@name=\"System.ServiceModel\"]");
                    // Any switchValue other than exactly "Off" counts as enabled. ConfigSave
                    // writes only "Error" or "Off".
                    config.LoggingEnabled = !xmlNode.Attributes["switchValue"].Value.Equals("Off");

                    // Get log path
                    xmlNode = xmlDocument.SelectSingleNode("//system.diagnostics/sharedListeners/add[@name=\"ServiceModelTraceListener\"]");
                    config.LogPath = xmlNode.Attributes["initializeData"].Value;

                    // Instance name
                    xmlNode = xmlDocument.SelectSingleNode("/configuration/appSettings/add[@key=\"InstanceName\"]");
                    // A missing element or attribute in this block surfaces as a
                    // NullReferenceException and is handled by the catch below.
                    config.InstanceName = xmlNode.Attributes["value"].Value;

                    // Data platform
                    xmlNode = xmlDocument.SelectSingleNode("/configuration/appSettings/add[@key=\"DataPlatform\"]");
                    // The literal "{DATAPLATFORM}" is treated as unset, and so is a missing key.
                    // In both cases DataPlatform keeps the value ServerConfig starts with.
                    if (xmlNode != null && !xmlNode.Attributes["value"].Value.Equals("{DATAPLATFORM}"))
                    {
                        config.DataPlatform = xmlNode.Attributes["value"].Value;
                    }

                    // Web service
                    xmlNode = xmlDocument.SelectSingleNode(ServiceUtils.XPATHHTTP_BINDING);
                    // The instance counts as a web service only when the named wsHttp binding
                    // exists. Otherwise it is treated as TCP, which matches what ConfigSave
                    // writes.
                    config.WebService = !(xmlNode == null);
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(string.Format("ServerServiceIO: Invalid config file: '{0}' \n\r {1}", sXmlFileAtlas, ex.Message), EventLogEntryType.Error);
                    config = null;
                }

                // A fresh document is used for config.xml so that nothing from the data platform
                // file carries over.
                xmlDocument = new XmlDocument();

                // Load the XML from the Atlas server configuration file
                if (File.Exists(sXmlFileAtlas))
                {
                    // load atlas config based information
                    try
                    {
                        xmlDocument.Load(sXmlFileAtlas);
                        // The branch depends on the platform just read into config. AX platforms
                        // store a server name and port, while SQL Server 2008 R2 stores a
                        // connection string.
                        if (AxConfig(config))
                        {
                            // Ax database name
                            config.DataServerName = xmlDocument.SelectSingleNode("/AtlasConfiguration/ServerName") != null ? xmlDocument.SelectSingleNode("/AtlasConfiguration/ServerName").InnerText : string.Empty;
                            config.AXPortNumber = xmlDocument.SelectSingleNode("/AtlasConfiguration/Port") != null ? xmlDocument.SelectSingleNode("/AtlasConfiguration/Port").InnerText : string.Empty;
                        }
                        else if (Install.ConfigDataPlatform(config).Equals(DataPlatform.SqlServer2008R2))
                        {
                            // SQL database name
                            // get database name from connection string
                            xmlNode = xmlDocument.SelectSingleNode("/AtlasConfiguration/ConnectionString");

                            if (xmlNode != null)
                            {
                                // The connection string is split on ';' and each part on '='. Keys
                                // are matched lower-cased. For example, "Data Source=SRV;Initial
                                // Catalog=DB;integrated security=SSPI" sets DataServerName "SRV"
                                // and DatabaseName "DB". Values are not trimmed, so "data source =
                                // SRV" does not match. A value containing '=' is cut at that '='.
                                string[] strings = xmlNode.InnerText.Split(';');

                                foreach (string stringSplit in strings)
                                {
                                    string[] stringSplitSplit = stringSplit.Split('=');

                                    switch (stringSplitSplit[0].ToLower())
                                    {
                                        case "data source":
                                            config.DataServerName = stringSplitSplit[1];
                                            break;

                                        case "initial catalog":
                                            config.DatabaseName = stringSplitSplit[1];
                                            break;
                                    }
                                }
                            }
                        }

                        // get labels path
                        config.LabelPath = xmlDocument.SelectSingleNode("/AtlasConfiguration/LabelsLocation") != null ? xmlDocument.SelectSingleNode("/AtlasConfiguration/LabelsLocation").InnerText : string.Empty;

                        // get Licensing Server information
                        xmlNode = xmlDocument.SelectSingleNode("/AtlasConfiguration/LicensingServer");

                        // When the LicensingServer element is absent, the licensing fields keep
                        // their defaults.
                        if (xmlNode != null)
                        {
                            config.LicensingServerName = xmlNode.Attributes.GetNamedItem("name") != null ? xmlNode.Attributes.GetNamedItem("name").InnerText : string.Empty;
                            config.LicensingServerPort = xmlNode.Attributes.GetNamedItem("port") != null ? xmlNode.Attributes.GetNamedItem("port").InnerText : string.Empty;
                            // Licensing counts as enabled exactly when a non-empty name attribute
                            // was read. This mirrors ConfigSave, which writes an empty name when
                            // licensing is disabled.
                            config.LicensingServerEnabled = !config.LicensingServerName.Length.Equals(0);
                        }

                    }
                    catch (Exception ex)
                    {
                        AtlasEventLog.Write(string.Format("ServerServiceIO: Invalid config file: '{0}\n\r{1}'", sXmlFileDataPlatform, ex.Message), EventLogEntryType.Error);
                        config = null;
                    }
                }
            }

            return config;
        }

        /// <summary>
        /// Writes config.xml first and the data platform file second. If the data platform file is
        /// missing, config.xml has already been saved when the exception is thrown. A malformed
        /// existing config.xml makes Load throw, and this method does not catch that.
        /// </summary>
        public static void ConfigSave(ServerConfig config)
        {
            string configFile = Path.Combine(config.ServicePath, ServiceUtils.SERVERCONFIG);
            var xmlDocument = new XmlDocument();
            XmlNode xmlNode;
            XmlAttribute xmlAttribute;

            if (File.Exists(configFile))
            {
                xmlDocument.Load(configFile);
            }

            // Ensure the AtlasConfiguration node is created
            XmlNode configurationNode = xmlDocument.SelectSingleNode("/AtlasConfiguration") ?? xmlDocument.CreateElement("AtlasConfiguration");

            // If an existing file has a different root element, appending a second root throws.
            if (configurationNode.ParentNode == null)
                xmlDocument.AppendChild(configurationNode);

            // save ax connection information
            if (AxConfig(config))
            {
                // ServerName
                xmlNode = xmlDocument.SelectSingleNode("/AtlasConfiguration/ServerName") ?? xmlDocument.CreateElement("ServerName");

                if (xmlNode.ParentNode == null)
                    configurationNode.AppendChild(xmlNode);

                xmlNode.InnerText = config.DataServerName;

                // Port
                xmlNode = xmlDocument.SelectSingleNode("/AtlasConfiguration/Port") ?? xmlDocument.CreateElement("Port");

                if (xmlNode.ParentNode == null)
                    configurationNode.AppendChild(xmlNode);

                xmlNode.InnerText = config.AXPortNumber;
            }
            else if (Install.ConfigDataPlatform(config).Equals(DataPlatform.SqlServer2008R2))
            {
                // save sql connection information                
                // ConnectionString
                xmlNode = xmlDocument.SelectSingleNode("/AtlasConfiguration/ConnectionString") ?? xmlDocument.CreateElement("ConnectionString");

                if (xmlNode.ParentNode == null)
                    configurationNode.AppendChild(xmlNode);

                // Uses the same "data source" and "initial catalog" keys that ConfigLoad parses.
                // For example, server "SRV" and database "DB" give "data source=SRV;initial
                // catalog=DB;..." and read back as the same two values.
                xmlNode.InnerText = string.Format("data source={0};initial catalog={1};integrated security=SSPI;persist security info=False;packet size=4096", config.DataServerName, config.DatabaseName);

                // AtlasDBProj
                xmlNode = xmlDocument.SelectSingleNode("/AtlasConfiguration/AtlasDBProj") ?? xmlDocument.CreateElement("AtlasDBProj");

                if (xmlNode.ParentNode == null)
                    configurationNode.AppendChild(xmlNode);

                // An existing AtlasDBProj value is kept. The default is written only when the
                // element is new or empty.
                if (String.IsNullOrEmpty(xmlNode.InnerText))
                    xmlNode.InnerText = "Sample.atlasproj";
            }

            // save atlasconfiguration element values
            // LabelsLocation
            xmlNode = xmlDocument.SelectSingleNode("/AtlasConfiguration/LabelsLocation") ?? xmlDocument.CreateElement("LabelsLocation");

            if (xmlNode.ParentNode == null)
                configurationNode.AppendChild(xmlNode);

            // An empty LabelPath is also written back into the config object. For example,
            // ServicePath "C:\Svc\Inst" gives "C:\Svc\Inst\Labels".
            if (String.IsNullOrEmpty(config.LabelPath)) config.LabelPath = Path.Combine(config.ServicePath, "Labels");

            xmlNode.InnerText = config.LabelPath;

            // LicensingServer
            xmlNode = xmlDocument.SelectSingleNode("/AtlasConfiguration/LicensingServer") ?? xmlDocument.CreateElement("LicensingServer");

            if (xmlNode.ParentNode == null)
                configurationNode.AppendChild(xmlNode);

            // name
            xmlAttribute = (XmlAttribute)xmlNode.Attributes.GetNamedItem("name") ?? xmlDocument.CreateAttribute("name");

            if (xmlAttribute.OwnerElement == null)
                xmlNode.Attributes.Append(xmlAttribute);

            // When licensing is disabled, the element and its attributes remain but hold empty
            // values. ConfigLoad then reads that empty name as disabled.
            xmlAttribute.Value = config.LicensingServerEnabled ? config.LicensingServerName : string.Empty;

            // port
            xmlAttribute = (XmlAttribute)xmlNode.Attributes.GetNamedItem("port") ?? xmlDocument.CreateAttribute("port");

            if (xmlAttribute.OwnerElement == null)
                xmlNode.Attributes.Append(xmlAttribute);

            xmlAttribute.Value = config.LicensingServerEnabled ? config.LicensingServerPort : string.Empty;

            xmlDocument.Save(configFile);                

            // save data platform details in configuration file
            DataPlatformConfig dataPlatformConfig = Install.DataPlatformConfig(Install.ConfigDataPlatform(config));
            configFile = Path.Combine(config.ServicePath, dataPlatformConfig.ConfigFilename);

            if (File.Exists(configFile))
            {
                xmlDocument = new XmlDocument();
                xmlDocument.Load(configFile);

                // config address of the service
                xmlNode = xmlDocument.SelectSingleNode("//system.serviceModel/services/service[@name=\"" + dataPlatformConfig.ServiceName + "\"]/host/baseAddresses/add");
                // This edits the service element that RemoveBindingsAndService deletes below when
                // the element sits under /configuration. Service then rebuilds it with the http or
                // net.tcp scheme.
                xmlNode.Attributes["baseAddress"].Value = string.Format("net.tcp://localhost:{0}/AtlasServerService", config.ServicePort);

                // set if logging is enabled
                xmlNode = xmlDocument.SelectSingleNode("//system.diagnostics/sources/source[@name=\"System.ServiceModel\"]");
                // "Error" versus "Off" is what ConfigLoad reads back as LoggingEnabled.
                xmlNode.Attributes["switchValue"].Value = config.LoggingEnabled ? "Error" : "Off";

                // Set where the file should be logged to
                xmlNode = xmlDocument.SelectSingleNode("//system.diagnostics/sharedListeners/add[@name=\"ServiceModelTraceListener\"]");
                // Only a null LogPath falls back to the default file in ServicePath. An empty
                // string is written as is.
                xmlNode.Attributes["initializeData"].Value = (config.LogPath ?? config.ServicePath + "\\Atlas40.Server.tracelog.svclog");

                // remove existing list of bindings and services
                RemoveBindingsAndService(xmlDocument, dataPlatformConfig);

                // Only one binding type is written. Because ConfigLoad infers WebService from
                // whether the wsHttp binding exists, the choice round-trips.
                if (config.WebService)
                {
                    // webservice
                    BindingsHttp(xmlDocument);
                }
                else
                {
                    // tcp service
                    BindingsTCP(xmlDocument);
                }

                // service will always see me same regardless of config choice
                Service(xmlDocument, config, dataPlatformConfig);

                xmlDocument.Save(configFile);
            }
            else
            {
                // At this point config.xml has already been saved with the new values.
                throw new Exception(string.Format("ServerServiceIO: Config file not found: '{0}'", configFile));
            }
        }

        /// <summary>
        /// True only for the five AX platforms listed. SQL Server 2008 R2 and any other platform
        /// return false and use the connection-string branch.
        /// </summary>
        public static bool AxConfig(ServerConfig config)
        {
            var aDataPlatformsWithAXConfig = new List<DataPlatform>
                {
                    DataPlatform.Axapta50,
                    DataPlatform.Axapta50sp1,
                    DataPlatform.Axapta50sp2,
                    DataPlatform.Dax2009,
                    DataPlatform.Dax41
                };

            return (aDataPlatformsWithAXConfig.Contains(Install.ConfigDataPlatform(config)));
        }

        #region Static functions to build and update config file

        /// <summary>
        /// Appends a new service element under the services node and does not look for an existing
        /// one. It therefore relies on RemoveBindingsAndService having run first to avoid a
        /// duplicate. A missing services node makes AppendChild fail on null.
        /// </summary>
        private static void Service(XmlDocument configFile, ServerConfig serverConfig, DataPlatformConfig dataPlatformConfig)
        {
            XmlNode node = configFile.SelectSingleNode("//system.serviceModel/services");

            XmlNode service = configFile.CreateElement("service");
            node.AppendChild(service);

            service.Attributes.Append(AttributeCreate("name", dataPlatformConfig.ServiceName, configFile));
            service.Attributes.Append(AttributeCreate("behaviorConfiguration", dataPlatformConfig.BehaviorConfiguration, configFile));

            XmlNode host = configFile.CreateElement("host");
            service.AppendChild(host);

            XmlNode baseAddresses = configFile.CreateElement("baseAddresses");
            host.AppendChild(baseAddresses);

            XmlNode add = configFile.CreateElement("add");
            baseAddresses.AppendChild(add);

            add.Attributes.Append(AttributeCreate("baseAddress", string.Format("{0}://localhost:{1}/AtlasServerService", (serverConfig.WebService ? "http" : "net.tcp"), serverConfig.ServicePort), configFile));

            XmlNode endpoint = configFile.CreateElement("endpoint");
            service.AppendChild(endpoint);

            endpoint.Attributes.Append(AttributeCreate("address", string.Empty, configFile));
            // The binding and bindingConfiguration values must match the element and name created
            // by BindingsTCP or BindingsHttp for the same WebService choice. For TCP these are
            // "netTcpBinding" and "NetTcpBinding_IAtlasServerService".
            endpoint.Attributes.Append(AttributeCreate("binding", string.Format("{0}Binding", (serverConfig.WebService ? "wsHttp" : "netTcp")), configFile));
            endpoint.Attributes.Append(AttributeCreate("bindingConfiguration", string.Format("{0}Binding_IAtlasServerService", (serverConfig.WebService ? "WSHttp" : "NetTcp")), configFile));
            endpoint.Attributes.Append(AttributeCreate("contract", "CyriRen.Atlas40.AtlasContracts.Contract.IAtlasServerService", configFile));

            XmlNode identity = configFile.CreateElement("identity");
            endpoint.AppendChild(identity);

            XmlNode dns = configFile.CreateElement("dns");
            identity.AppendChild(dns);

            dns.Attributes.Append(AttributeCreate("value", "localhost", configFile));
        }

        /// <summary>
        /// Adds a new netTcpBinding container holding a single binding under the bindings node. The
        /// binding name is the one XPATHTCP_BINDING and Service's bindingConfiguration refer to.
        /// </summary>
        private static void BindingsTCP(XmlDocument configFile)
        {
            XmlNode node = configFile.SelectSingleNode("//system.serviceModel/bindings");

            var netTcpBinding = configFile.CreateElement("netTcpBinding");
            node.AppendChild(netTcpBinding);

            XmlNode binding = configFile.CreateElement("binding");
            netTcpBinding.AppendChild(binding);

            binding.Attributes.Append(AttributeCreate("name", "NetTcpBinding_IAtlasServerService", configFile));
            binding.Attributes.Append(AttributeCreate("closeTimeout", "00:05:00", configFile));
            binding.Attributes.Append(AttributeCreate("openTimeout", "00:05:00", configFile));
            binding.Attributes.Append(AttributeCreate("receiveTimeout", "23:59:00", configFile));
            binding.Attributes.Append(AttributeCreate("sendTimeout", "00:05:00", configFile));
            binding.Attributes.Append(AttributeCreate("transactionFlow", "false", configFile));
            binding.Attributes.Append(AttributeCreate("transferMode", "Buffered", configFile));
            binding.Attributes.Append(AttributeCreate("transactionProtocol", "OleTransactions", configFile));
            binding.Attributes.Append(AttributeCreate("hostNameComparisonMode", "StrongWildcard", configFile));
            binding.Attributes.Append(AttributeCreate("listenBacklog", "50", configFile));
            // The value 104857600 is 100 × 1,048,576 bytes, so these buffer and message limits are
            // 100 MiB. The reader quotas below reuse the same number.
            binding.Attributes.Append(AttributeCreate("maxBufferPoolSize", "104857600", configFile));
            binding.Attributes.Append(AttributeCreate("maxBufferSize", "104857600", configFile));
            binding.Attributes.Append(AttributeCreate("maxConnections", "50", configFile));
            binding.Attributes.Append(AttributeCreate("maxReceivedMessageSize", "104857600", configFile));

            XmlNode readerQuotas = configFile.CreateElement("readerQuotas");
            binding.AppendChild(readerQuotas);

            readerQuotas.Attributes.Append(AttributeCreate("maxDepth", "104857600", configFile));
            readerQuotas.Attributes.Append(AttributeCreate("maxStringContentLength", "104857600", configFile));
            readerQuotas.Attributes.Append(AttributeCreate("maxArrayLength", "104857600", configFile));
            readerQuotas.Attributes.Append(AttributeCreate("maxBytesPerRead", "104857600", configFile));
            readerQuotas.Attributes.Append(AttributeCreate("maxNameTableCharCount", "104857600", configFile));

            XmlNode reliableSession = configFile.CreateElement("reliableSession");
            binding.AppendChild(reliableSession);

            reliableSession.Attributes.Append(AttributeCreate("ordered", "true", configFile));
            reliableSession.Attributes.Append(AttributeCreate("inactivityTimeout", "00:10:00", configFile));
            reliableSession.Attributes.Append(AttributeCreate("enabled", "false", configFile));

            XmlNode security = configFile.CreateElement("security");
            binding.AppendChild(security);

            // Transport security with Windows credentials, encrypted and signed, applies to the
            // TCP channel.
            security.Attributes.Append(AttributeCreate("mode", "Transport", configFile));

            XmlNode transport = configFile.CreateElement("transport");
            security.AppendChild(transport);

            transport.Attributes.Append(AttributeCreate("clientCredentialType", "Windows", configFile));
            transport.Attributes.Append(AttributeCreate("protectionLevel", "EncryptAndSign", configFile));

            XmlNode message = configFile.CreateElement("message");
            security.AppendChild(message);

            message.Attributes.Append(AttributeCreate("clientCredentialType", "Windows", configFile));
        }

        /// <summary>
        /// Unlike BindingsTCP, this uses an absolute path, so the bindings node is found only under
        /// a root element named configuration.
        /// </summary>
        private static void BindingsHttp(XmlDocument configFile)
        {
            XmlNode node = configFile.SelectSingleNode("/configuration/system.serviceModel/bindings");

            var wsHttpBinding = configFile.CreateElement("wsHttpBinding");
            node.AppendChild(wsHttpBinding);

            XmlNode binding = configFile.CreateElement("binding");
            wsHttpBinding.AppendChild(binding);

            binding.Attributes.Append(AttributeCreate("name", "WSHttpBinding_IAtlasServerService", configFile));
            binding.Attributes.Append(AttributeCreate("closeTimeout", "00:05:00", configFile));
            binding.Attributes.Append(AttributeCreate("openTimeout", "00:05:00", configFile));
            binding.Attributes.Append(AttributeCreate("receiveTimeout", "23:59:00", configFile));
            binding.Attributes.Append(AttributeCreate("sendTimeout", "00:05:00", configFile));
            binding.Attributes.Append(AttributeCreate("bypassProxyOnLocal", "false", configFile));
            binding.Attributes.Append(AttributeCreate("transactionFlow", "false", configFile));
            binding.Attributes.Append(AttributeCreate("hostNameComparisonMode", "StrongWildcard", configFile));
            // The buffer pool here is 524288 bytes, or 512 KiB, while received messages may still
            // reach 100 MiB.
            binding.Attributes.Append(AttributeCreate("maxBufferPoolSize", "524288", configFile));
            binding.Attributes.Append(AttributeCreate("maxReceivedMessageSize", "104857600", configFile));
            binding.Attributes.Append(AttributeCreate("messageEncoding", "Text", configFile));
            binding.Attributes.Append(AttributeCreate("textEncoding", "utf-8", configFile));
            binding.Attributes.Append(AttributeCreate("useDefaultWebProxy", "true", configFile));

            XmlNode readerQuotas = configFile.CreateElement("readerQuotas");
            binding.AppendChild(readerQuotas);

            readerQuotas.Attributes.Append(AttributeCreate("maxDepth", "104857600", configFile));
            readerQuotas.Attributes.Append(AttributeCreate("maxStringContentLength", "104857600", configFile));
            readerQuotas.Attributes.Append(AttributeCreate("maxArrayLength", "104857600", configFile));
            readerQuotas.Attributes.Append(AttributeCreate("maxBytesPerRead", "104857600", configFile));
            readerQuotas.Attributes.Append(AttributeCreate("maxNameTableCharCount", "104857600", configFile));

            XmlNode security = configFile.CreateElement("security");
            binding.AppendChild(security);

            security.Attributes.Append(AttributeCreate("mode", "Message", configFile));

            XmlNode message = configFile.CreateElement("message");
            security.AppendChild(message);

            message.Attributes.Append(AttributeCreate("clientCredentialType", "Windows", configFile));
            message.Attributes.Append(AttributeCreate("negotiateServiceCredential", "true", configFile));
            message.Attributes.Append(AttributeCreate("algorithmSuite", "Default", configFile));
        }

        /// <summary>
        /// Removes the whole netTcpBinding or wsHttpBinding container that holds each named
        /// binding, including any other bindings inside it, plus the service element with the data
        /// platform's service name. Anything not found is left alone.
        /// </summary>
        private static void RemoveBindingsAndService(XmlDocument configFile, DataPlatformConfig dataPlatformConfig)
        {
            XmlNode binding = configFile.SelectSingleNode(ServiceUtils.XPATHTCP_BINDING);

            if (binding != null)
            {
                binding.ParentNode.ParentNode.RemoveChild(binding.ParentNode);
            }

            binding = configFile.SelectSingleNode(ServiceUtils.XPATHHTTP_BINDING);

            if (binding != null)
            {
                binding.ParentNode.ParentNode.RemoveChild(binding.ParentNode);
            }

            XmlNode service =
                configFile.SelectSingleNode(string.Format(ServiceUtils.XPATHSERVICE, dataPlatformConfig.ServiceName));

            if (service != null)
            {
                service.ParentNode.RemoveChild(service);
            }
        }

        /// <summary>
        /// The cache file name uses the platform and instance exactly as stored, neither
        /// upper-cased nor space-collapsed. For example, "sql" and "Inst" give "Atlas
        /// &lt;version&gt; sql Inst Service.cache" in the server IO location.
        /// </summary>
        public static void CacheDelete(ServerConfig serverConfig)
        {
            AtlasEventLog.Write(
                string.Format(
                    "CyriRen.Atlas40.ServerServiceResource.ServiceUtils.CacheDelete: cache delete service '{0}'",
                    serverConfig.InstanceName));

            AtlasFile.Delete(
                string.Format("{0}.cache", string.Format("Atlas {0} {1} {2} Service", AtlasVersion.VersionNumber(), serverConfig.DataPlatform, serverConfig.InstanceName)),
                AtlasFile.AtlasIOLocation.Server);
        }

        /// <summary>
        /// The attribute belongs to the document but is attached to nothing until the caller
        /// appends it.
        /// </summary>
        private static XmlAttribute AttributeCreate(string name, string value, XmlDocument xmlDocument)
        {
            var attribute = xmlDocument.CreateAttribute(name);

            attribute.Value = value;

            return attribute;
        }

        /// <summary>
        /// GetCallingAssembly is resolved to the assembly of the method that called CurrentPath, so
        /// the result is that assembly's folder rather than this library's.
        /// </summary>
        public static string CurrentPath()
        {
            var path = Assembly.GetCallingAssembly().Location;
            return Path.GetDirectoryName(path);
        }

        #endregion
    }
}
