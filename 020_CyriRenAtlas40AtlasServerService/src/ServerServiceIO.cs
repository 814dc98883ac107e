/*
 * Reads and writes the per-instance settings of a server service, where each instance lives in its
 * own folder holding a small config.xml and the service's .exe.config file. ServerInstances scans
 * a parent folder and calls ConfigLoad on each subfolder, which fills a ServerConfig from both
 * files and returns null when either file is missing or lacks a required entry. ConfigSave writes
 * a ServerConfig back: it patches config.xml in place, then edits the service config.
 * RemoveBindingsAndService has to run before BindingsTCP or BindingsHttp and Service, so that the
 * rebuilt binding and service are not added next to the old ones. CacheDelete and CurrentPath are
 * standalone helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.ServerServiceResource;

namespace CyriRen.Atlas40.AtlasServerServiceApp
{
    public static class ServerServiceIO
    {
        #region Constants

        /// <summary>
        /// Name of the per-instance settings file. It is public so other code can find it, and
        /// ConfigLoad needs it next to SERVICECONFIG in the same folder.
        /// </summary>
        public const string SERVERCONFIG = "config.xml";
        /// <summary>
        /// Service host configuration file. ConfigLoad and ConfigSave both expect it in the same
        /// instance folder as SERVERCONFIG.
        /// </summary>
        private const string SERVICECONFIG = "CyriRen.Atlas40.AtlasServerWindowsService.exe.config";
        /// <summary>
        /// Matches the named TCP binding that BindingsTCP creates. RemoveBindingsAndService removes
        /// its parent netTcpBinding element.
        /// </summary>
        private const string TCP_BINDING = "/configuration/system.serviceModel/bindings/netTcpBinding/binding[@name=\"NetTcpBinding_IAtlasServerService\"]";
        /// <summary>
        /// Matches the named HTTP binding that BindingsHttp creates. ConfigLoad uses its presence
        /// to set WebService, and RemoveBindingsAndService removes its parent wsHttpBinding
        /// element.
        /// </summary>
        private const string HTTP_BINDING = "/configuration/system.serviceModel/bindings/wsHttpBinding/binding[@name=\"WSHttpBinding_IAtlasServerService\"]";
        /// <summary>
        /// Matches the service element that Service rebuilds; RemoveBindingsAndService deletes it
        /// so only the new one remains.
        /// </summary>
        private const string SERVICE = "/configuration/system.serviceModel/services/service[@name=\"CyriRen.Atlas40.AtlasServerServiceLibrary.AtlasServerService\"]";

        #endregion Constants

        #region Public Methods

        /// <summary>
        /// Looks only one level deep: each direct subfolder of path is treated as a possible
        /// instance, and deeper folders are not searched. Directory.GetDirectories throws if path
        /// does not exist.
        /// </summary>
        public static List<ServerConfig> ServerInstances(string path)
        {
            List<ServerConfig> serverConfigList = new List<ServerConfig>();
            ServerConfig serverConfig;
            foreach (string instancePath in System.IO.Directory.GetDirectories(path))
            {

                // Folders without both config files, or with a bad one, give null and are left
                // out, so the list holds only instances that loaded fully.
                serverConfig = ConfigLoad(instancePath);
                if (serverConfig != null)
                {
                    serverConfigList.Add(serverConfig);
                }
            }
            return serverConfigList;
        }

        /// <summary>
        /// Builds a ServerConfig from both files in the folder. It returns null when either file is
        /// absent, or when a required node is missing in either one, because the resulting
        /// NullReferenceException is caught and logged. XML that cannot be parsed throws from Load,
        /// which sits outside the try blocks, so that error reaches the caller.
        /// </summary>
        internal static ServerConfig ConfigLoad(string path)
        {
            ServerConfig serverConfig = null;
            string axPath = System.IO.Path.Combine(path, ServerServiceIO.SERVERCONFIG);
            string serviceConfig = System.IO.Path.Combine(path, ServerServiceIO.SERVICECONFIG);
            // Both files must exist; otherwise no error is logged and null is returned.
            if (System.IO.File.Exists(axPath) && System.IO.File.Exists(serviceConfig))
            {
                serverConfig = new ServerConfig();
                serverConfig.ServicePath = path;

                XmlDocument axDoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the files are not
                // fetched during Load.
                axDoc.XmlResolver = null;
                axDoc.Load(axPath);
                XmlNode axNode;

                try
                {
                    // Each of these three nodes is required: a missing one makes SelectSingleNode
                    // return null, and the InnerText access throws into the catch below.
                    serverConfig.DataServerName = axDoc.SelectSingleNode("/AtlasConfiguration/ServerName").InnerText;
                    serverConfig.AXPortNumber = axDoc.SelectSingleNode("/AtlasConfiguration/Port").InnerText;
                    serverConfig.LabelPath = axDoc.SelectSingleNode("/AtlasConfiguration/LabelsLocation").InnerText;

                    // The licensing element is optional. Without it the licensing fields keep
                    // their ServerConfig defaults.
                    axNode = axDoc.SelectSingleNode("/AtlasConfiguration/LicensingServer");
                    if (axNode != null)
                    {
                        serverConfig.LicensingServerName = axNode.Attributes.GetNamedItem("name") != null ? axNode.Attributes.GetNamedItem("name").InnerText : string.Empty;
                        serverConfig.LicensingServerPort = axNode.Attributes.GetNamedItem("port") != null ? axNode.Attributes.GetNamedItem("port").InnerText : string.Empty;
                        // Licensing counts as enabled only when a non-empty name is present.
                        // ConfigSave blanks the name when licensing is off, so saving and
                        // reloading keeps the flag.
                        serverConfig.LicensingServerEnabled = !serverConfig.LicensingServerName.Length.Equals(0);
                    }
                }
                catch (Exception x)
                {
                    AtlasEventLog.Write(string.Format("ServerServiceIO: Invalid config file: '{0}' \n\r {1}", axPath, x.Message), EventLogEntryType.Error);
                    // The second try block below still runs after this. With serverConfig null,
                    // its first assignment throws and is caught there as well, so the method still
                    // returns null.
                    serverConfig = null;
                }

                XmlDocument serviceDoc = new XmlDocument();
                serviceDoc.XmlResolver = null;
                serviceDoc.Load(serviceConfig);
                XmlNode serviceNode;
                string baseAddress;
                int startIndex;
                try
                {
                    // Uses a descendant search (//), so system.serviceModel is matched wherever it
                    // sits, not only directly under configuration.
                    serviceNode = serviceDoc.SelectSingleNode(@"//system.serviceModel/services/service[@name=""CyriRen.Atlas40.AtlasServerServiceLibrary.AtlasServerService""]/host/baseAddresses/add");
                    baseAddress = serviceNode.Attributes["baseAddress"].Value;
                    startIndex = baseAddress.LastIndexOf(':') + 1;
                    serverConfig.ServicePort = baseAddress.Substring(startIndex, baseAddress.LastIndexOf('/') - startIndex);
                    serviceNode = serviceDoc.SelectSingleNode(@"//system.diagnostics/sources/source[@name=""System.ServiceModel""]");
                    // Any switchValue other than the exact text "Off" counts as logging enabled.
                    // ConfigSave writes only "Error" or "Off".
                    serverConfig.LoggingEnabled = !serviceNode.Attributes["switchValue"].Value.Equals("Off");
                    serviceNode = serviceDoc.SelectSingleNode(@"//system.diagnostics/sharedListeners/add[@name=""ServiceModelTraceListener""]");
                    serverConfig.LogPath = serviceNode.Attributes["initializeData"].Value;
                    serviceNode = serviceDoc.SelectSingleNode("/configuration/appSettings/add[@key=\"InstanceName\"]");
                    // InstanceName is required; a missing appSettings key throws into the catch.
                    serverConfig.InstanceName = serviceNode.Attributes["value"].Value;
                    serviceNode = serviceDoc.SelectSingleNode("/configuration/appSettings/add[@key=\"DataPlatform\"]");
                    // DataPlatform is optional. It stays at its default when the key is absent or
                    // still holds the literal placeholder text "{DATAPLATFORM}".
                    if (serviceNode != null && !serviceNode.Attributes["value"].Value.Equals("{DATAPLATFORM}"))
                    {
                        serverConfig.DataPlatform = serviceNode.Attributes["value"].Value;
                    }
                    serviceNode = serviceDoc.SelectSingleNode(ServerServiceIO.HTTP_BINDING);
                    // The transport is inferred from which binding exists: the named HTTP binding
                    // means web service, and anything else is treated as TCP.
                    serverConfig.WebService = serviceNode != null;
                }
                catch (Exception x)
                {
                    AtlasEventLog.Write(string.Format("ServerServiceIO: Invalid config file: '{0}\n\r{1}'", serviceConfig, x.Message), EventLogEntryType.Error);
                    serverConfig = null;
                }
            }
            return serverConfig;
        }

        /// <summary>
        /// Writes a ServerConfig to its instance folder. config.xml is created if it does not
        /// exist, and elements that are absent are added. config.xml is saved before the service
        /// config is checked, so a missing service config throws only after config.xml has already
        /// been written.
        /// </summary>
        internal static void ConfigSave(ServerConfig config)
        {
            string axPath = System.IO.Path.Combine(config.ServicePath, SERVERCONFIG);
            XmlDocument axDoc = new XmlDocument();
            axDoc.XmlResolver = null;
            // A new document is started when the file is missing. The root and every child element
            // are then created below.
            if (File.Exists(axPath))
            {
                axDoc.Load(axPath);
            }
            XmlNode serverNode;
            // Each setting uses the same find-or-create step: select the node, append a new one
            // under the root if it is missing, then overwrite its text.
            XmlNode axNode = axDoc.SelectSingleNode("/AtlasConfiguration");
            if (axNode == null)
            {
                axNode = axDoc.CreateElement("AtlasConfiguration");
                axDoc.AppendChild(axNode);
            }

            XmlAttribute attribute;

            serverNode = axDoc.SelectSingleNode("/AtlasConfiguration/ServerName");
            if (serverNode == null)
            {
                serverNode = axDoc.CreateElement("ServerName");
                axNode.AppendChild(serverNode);
            };
            serverNode.InnerText = config.DataServerName;
            serverNode = axDoc.SelectSingleNode("/AtlasConfiguration/Port");
            if (serverNode == null)
            {
                serverNode = axDoc.CreateElement("Port");
                axNode.AppendChild(serverNode);
            };
            serverNode.InnerText = config.AXPortNumber;
            serverNode = axDoc.SelectSingleNode("/AtlasConfiguration/LabelsLocation");
            if (serverNode == null)
            {
                serverNode = axDoc.CreateElement("LabelsLocation");
                axNode.AppendChild(serverNode);
            };
            // An empty or null LabelPath defaults to a Labels folder beside the assembly that
            // calls CurrentPath.
            serverNode.InnerText = (config.LabelPath == null || config.LabelPath.Length.Equals(0)) ? System.IO.Path.Combine(CurrentPath(), "Labels") : config.LabelPath;

            serverNode = axDoc.SelectSingleNode("/AtlasConfiguration/LicensingServer");
            if (serverNode == null)
            {
                serverNode = axDoc.CreateElement("LicensingServer");
                axNode.AppendChild(serverNode);
            };
            // GetNamedItem returns null when the attribute is missing; a new one is created and
            // attached before its value is set.
            attribute = (XmlAttribute)serverNode.Attributes.GetNamedItem("name");
            if (attribute == null)
            {
                attribute = axDoc.CreateAttribute("name");
                serverNode.Attributes.Append(attribute);
            }
            // When licensing is disabled, name and port are written as empty strings rather than
            // removed. ConfigLoad then reads an empty name and reports licensing as disabled.
            attribute.Value = config.LicensingServerEnabled ? config.LicensingServerName : string.Empty;

            attribute = (XmlAttribute)serverNode.Attributes.GetNamedItem("port");
            if (attribute == null)
            {
                attribute = axDoc.CreateAttribute("port");
                serverNode.Attributes.Append(attribute);
            }
            attribute.Value = config.LicensingServerEnabled ? config.LicensingServerPort : string.Empty;
            // config.xml is saved at this point, independently of whether the service config
            // update below succeeds.
            axDoc.Save(axPath);



            string serviceConfig = System.IO.Path.Combine(config.ServicePath, SERVICECONFIG);

            // Unlike config.xml, the service config is never created. It must already exist with
            // the service, diagnostics source and trace listener nodes, or the attribute writes
            // below throw.
            if (File.Exists(serviceConfig))
            {
                axDoc = new XmlDocument();
                axDoc.XmlResolver = null;
                axDoc.Load(serviceConfig);
                serverNode = axDoc.SelectSingleNode(@"//system.serviceModel/services/service[@name=""CyriRen.Atlas40.AtlasServerServiceLibrary.AtlasServerService""]/host/baseAddresses/add");
                serverNode.Attributes["baseAddress"].Value = string.Format("net.tcp://localhost:{0}/AtlasServerService", config.ServicePort);
                serverNode = axDoc.SelectSingleNode(@"//system.diagnostics/sources/source[@name=""System.ServiceModel""]");
                // Logging on maps to the "Error" trace level, which ConfigLoad reads back as
                // enabled because it is not "Off".
                serverNode.Attributes["switchValue"].Value = config.LoggingEnabled ? "Error" : "Off";
                serverNode = axDoc.SelectSingleNode(@"//system.diagnostics/sharedListeners/add[@name=""ServiceModelTraceListener""]");
                // LogPath already holds the full trace file path, as ConfigLoad reads it; the trace
                // file name is appended to the instance folder only when LogPath is null.
                serverNode.Attributes["initializeData"].Value = config.LogPath == null ? config.ServicePath + @"\Atlas40.Server.tracelog.svclog" : config.LogPath;
                serverNode = axDoc.SelectSingleNode("/configuration/appSettings/add[@key=\"DataPlatform\"]");
                // DataPlatform is written only when the appSettings key already exists; no key is
                // added.
                if (serverNode != null)
                {
                    serverNode.Attributes["value"].Value = config.DataPlatform;
                }
                // The old binding sections and service element are removed first. The steps below
                // then append fresh ones, so the selected transport replaces the previous one
                // instead of coexisting with it.
                RemoveBindingsAndService(axDoc);
                // Only one binding kind is added, and Service builds its endpoint and base address
                // for the same kind. ConfigLoad later detects HTTP from this choice.
                if (config.WebService)
                {
                    ServerServiceIO.BindingsHttp(axDoc);
                }
                else
                {
                    ServerServiceIO.BindingsTCP(axDoc);
                }
                Service(axDoc, config);
                axDoc.Save(serviceConfig);
            }
            else
            {
                throw new Exception(string.Format("ServerServiceIO: Config file not found: '{0}'", serviceConfig));
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Appends a complete service element under system.serviceModel/services. The base address
        /// scheme, binding type and bindingConfiguration name all follow serverConfig.WebService.
        /// The bindingConfiguration names match the binding names that BindingsTCP and BindingsHttp
        /// create. Throws if the services element is absent.
        /// </summary>
        private static void Service(XmlDocument configFile, ServerConfig serverConfig)
        {
            XmlNode services = configFile.SelectSingleNode("//system.serviceModel/services");
            XmlNode service = configFile.CreateElement("service");
            services.AppendChild(service);

            XmlAttribute name = AttributeCreate("name", "CyriRen.Atlas40.AtlasServerServiceLibrary.AtlasServerService", configFile);
            service.Attributes.Append(name);
            XmlAttribute behavior = AttributeCreate("behaviorConfiguration", "CyriRen.Atlas40.AtlasServerServiceLibrary.AtlasServerServiceBehavior", configFile);
            service.Attributes.Append(behavior);

            XmlNode host = configFile.CreateElement("host");
            service.AppendChild(host);
            XmlNode baseAddresses = configFile.CreateElement("baseAddresses");
            host.AppendChild(baseAddresses);
            XmlNode add = configFile.CreateElement("add");
            baseAddresses.AppendChild(add);
            XmlAttribute baseAddress = AttributeCreate("baseAddress", string.Format("{0}://localhost:{1}/AtlasServerService", serverConfig.WebService ? "http" : "net.tcp", serverConfig.ServicePort), configFile);
            add.Attributes.Append(baseAddress);

            XmlNode endpoint = configFile.CreateElement("endpoint");
            service.AppendChild(endpoint);
            // The empty address makes the endpoint use the base address above as-is.
            XmlAttribute address = AttributeCreate("address", "", configFile);
            XmlAttribute binding = AttributeCreate("binding", string.Format("{0}Binding", serverConfig.WebService ? "wsHttp" : "netTcp"), configFile);
            XmlAttribute bindingConfig = AttributeCreate("bindingConfiguration", string.Format("{0}Binding_IAtlasServerService", serverConfig.WebService ? "WSHttp" : "NetTcp"), configFile);
            XmlAttribute contract = AttributeCreate("contract", "CyriRen.Atlas40.AtlasContracts.Contract.IAtlasServerService", configFile);
            endpoint.Attributes.Append(address);
            endpoint.Attributes.Append(binding);
            endpoint.Attributes.Append(bindingConfig);
            endpoint.Attributes.Append(contract);

            // The endpoint identity is a DNS identity with the value localhost.
            XmlNode identity = configFile.CreateElement("identity");
            endpoint.AppendChild(identity);
            XmlNode dns = configFile.CreateElement("dns");
            identity.AppendChild(dns);
            XmlAttribute dnsValue = AttributeCreate("value", "localhost", configFile);
            dns.Attributes.Append(dnsValue);
        }

        /// <summary>
        /// Appends a new netTcpBinding section holding one named binding: timeouts, size limits,
        /// reader quotas, reliable session turned off, and transport security with Windows
        /// credentials. A new container element is appended each time, so any existing
        /// netTcpBinding section must already have been removed.
        /// </summary>
        private static void BindingsTCP(XmlDocument configFile)
        {
            // A descendant search finds the bindings element; if there is none, bindings is null
            // and AppendChild throws.
            XmlNode bindings = configFile.SelectSingleNode("//system.serviceModel/bindings");
            XmlNode netTcpBinding = configFile.CreateElement("netTcpBinding");
            bindings.AppendChild(netTcpBinding);
            XmlNode binding = configFile.CreateElement("binding");
            netTcpBinding.AppendChild(binding);
            XmlAttribute name = AttributeCreate("name", "NetTcpBinding_IAtlasServerService", configFile);
            binding.Attributes.Append(name);
            XmlAttribute closeTimeout = AttributeCreate("closeTimeout", "00:05:00", configFile);
            binding.Attributes.Append(closeTimeout);
            XmlAttribute openTimeout = AttributeCreate("openTimeout", "00:05:00", configFile);
            binding.Attributes.Append(openTimeout);
            XmlAttribute receiveTimeout = AttributeCreate("receiveTimeout", "23:59:00", configFile);
            binding.Attributes.Append(receiveTimeout);
            XmlAttribute sendTimeout = AttributeCreate("sendTimeout", "00:05:00", configFile);
            binding.Attributes.Append(sendTimeout);
            XmlAttribute transactionFlow = AttributeCreate("transactionFlow", "false", configFile);
            binding.Attributes.Append(transactionFlow);
            XmlAttribute transferMode = AttributeCreate("transferMode", "Buffered", configFile);
            binding.Attributes.Append(transferMode);
            XmlAttribute transactionProtocol = AttributeCreate("transactionProtocol", "OleTransactions", configFile);
            binding.Attributes.Append(transactionProtocol);
            XmlAttribute hostNameComparison = AttributeCreate("hostNameComparisonMode", "StrongWildcard", configFile);
            binding.Attributes.Append(hostNameComparison);
            XmlAttribute listenBacklog = AttributeCreate("listenBacklog", "50", configFile);
            binding.Attributes.Append(listenBacklog);
            XmlAttribute maxBufferPoolSize = AttributeCreate("maxBufferPoolSize", "104857600", configFile);
            binding.Attributes.Append(maxBufferPoolSize);
            XmlAttribute maxBufferSize = AttributeCreate("maxBufferSize", "104857600", configFile);
            binding.Attributes.Append(maxBufferSize);
            XmlAttribute maxConnections = AttributeCreate("maxConnections", "50", configFile);
            binding.Attributes.Append(maxConnections);
            XmlAttribute maxReceivedMessageSize = AttributeCreate("maxReceivedMessageSize", "104857600", configFile);
            binding.Attributes.Append(maxReceivedMessageSize);

            XmlNode readerQuotas = configFile.CreateElement("readerQuotas");
            binding.AppendChild(readerQuotas);
            XmlAttribute readerQuotasMaxDepth = AttributeCreate("maxDepth", "104857600", configFile);
            readerQuotas.Attributes.Append(readerQuotasMaxDepth);
            XmlAttribute readerQuotasMaxStringContentLength = AttributeCreate("maxStringContentLength", "104857600", configFile);
            readerQuotas.Attributes.Append(readerQuotasMaxStringContentLength);
            XmlAttribute readerQuotasMaxArrayLength = AttributeCreate("maxArrayLength", "104857600", configFile);
            readerQuotas.Attributes.Append(readerQuotasMaxArrayLength);
            XmlAttribute readerQuotasMaxBytesPerRead = AttributeCreate("maxBytesPerRead", "104857600", configFile);
            readerQuotas.Attributes.Append(readerQuotasMaxBytesPerRead);
            XmlAttribute readerQuotasMaxNameTableCharCount = AttributeCreate("maxNameTableCharCount", "104857600", configFile);
            readerQuotas.Attributes.Append(readerQuotasMaxNameTableCharCount);

            // The reliable session element is written with enabled set to false, so ordered and
            // inactivityTimeout are present but have no effect while it is off.
            XmlNode reliableSession = configFile.CreateElement("reliableSession");
            binding.AppendChild(reliableSession);
            XmlAttribute ordered = AttributeCreate("ordered", "true", configFile);
            reliableSession.Attributes.Append(ordered);
            XmlAttribute inactivityTimeout = AttributeCreate("inactivityTimeout", "00:10:00", configFile);
            reliableSession.Attributes.Append(inactivityTimeout);
            XmlAttribute reliableEnabled = AttributeCreate("enabled", "false", configFile);
            reliableSession.Attributes.Append(reliableEnabled);

            // Transport mode with EncryptAndSign protection and Windows client credentials; the
            // message element is written too, as part of the security block.
            XmlNode security = configFile.CreateElement("security");
            binding.AppendChild(security);
            XmlAttribute securityMode = AttributeCreate("mode", "Transport", configFile);
            security.Attributes.Append(securityMode);

            XmlNode securityTransport = configFile.CreateElement("transport");
            security.AppendChild(securityTransport);
            XmlAttribute securityTransportClientCredentialType = AttributeCreate("clientCredentialType", "Windows", configFile);
            securityTransport.Attributes.Append(securityTransportClientCredentialType);
            XmlAttribute securityTransportProtectionLevel = AttributeCreate("protectionLevel", "EncryptAndSign", configFile);
            securityTransport.Attributes.Append(securityTransportProtectionLevel);

            XmlNode securityMessage = configFile.CreateElement("message");
            security.AppendChild(securityMessage);
            XmlAttribute securityMessageClientCredentialType = AttributeCreate("clientCredentialType", "Windows", configFile);
            securityMessage.Attributes.Append(securityMessageClientCredentialType);
        }

        /// <summary>
        /// Appends a new wsHttpBinding section holding one named binding with message security and
        /// Windows client credentials. Its name matches HTTP_BINDING, which is how ConfigLoad later
        /// detects web-service mode. Like BindingsTCP, it depends on RemoveBindingsAndService
        /// having removed the previous section.
        /// </summary>
        private static void BindingsHttp(XmlDocument configFile)
        {
            // Unlike BindingsTCP, this uses an absolute path, so bindings must sit directly under
            // /configuration/system.serviceModel.
            XmlNode bindings = configFile.SelectSingleNode("/configuration/system.serviceModel/bindings");
            XmlNode netTcpBinding = configFile.CreateElement("wsHttpBinding");
            bindings.AppendChild(netTcpBinding);
            XmlNode binding = configFile.CreateElement("binding");
            netTcpBinding.AppendChild(binding);
            XmlAttribute name = AttributeCreate("name", "WSHttpBinding_IAtlasServerService", configFile);
            binding.Attributes.Append(name);
            XmlAttribute closeTimeout = AttributeCreate("closeTimeout", "00:05:00", configFile);
            binding.Attributes.Append(closeTimeout);
            XmlAttribute openTimeout = AttributeCreate("openTimeout", "00:05:00", configFile);
            binding.Attributes.Append(openTimeout);
            XmlAttribute receiveTimeout = AttributeCreate("receiveTimeout", "23:59:00", configFile);
            binding.Attributes.Append(receiveTimeout);
            XmlAttribute sendTimeout = AttributeCreate("sendTimeout", "00:05:00", configFile);
            binding.Attributes.Append(sendTimeout);
            XmlAttribute proxyOnLocal = AttributeCreate("bypassProxyOnLocal", "false", configFile);
            binding.Attributes.Append(proxyOnLocal);
            XmlAttribute transactionFlow = AttributeCreate("transactionFlow", "false", configFile);
            binding.Attributes.Append(transactionFlow);
            XmlAttribute hostNameComparison = AttributeCreate("hostNameComparisonMode", "StrongWildcard", configFile);
            binding.Attributes.Append(hostNameComparison);
            XmlAttribute maxBufferPoolSize = AttributeCreate("maxBufferPoolSize", "524288", configFile);
            binding.Attributes.Append(maxBufferPoolSize);
            XmlAttribute maxReceivedMessageSize = AttributeCreate("maxReceivedMessageSize", "104857600", configFile);
            binding.Attributes.Append(maxReceivedMessageSize);
            XmlAttribute messageEncoding = AttributeCreate("messageEncoding", "Text", configFile);
            binding.Attributes.Append(messageEncoding);
            XmlAttribute textEncoding = AttributeCreate("textEncoding", "utf-8", configFile);
            binding.Attributes.Append(textEncoding);
            XmlAttribute useDefaultWebProxy = AttributeCreate("useDefaultWebProxy", "true", configFile);
            binding.Attributes.Append(useDefaultWebProxy);

            XmlNode readerQuotas = configFile.CreateElement("readerQuotas");
            binding.AppendChild(readerQuotas);
            XmlAttribute readerQuotasMaxDepth = AttributeCreate("maxDepth", "104857600", configFile);
            readerQuotas.Attributes.Append(readerQuotasMaxDepth);
            XmlAttribute readerQuotasMaxStringContentLength = AttributeCreate("maxStringContentLength", "104857600", configFile);
            readerQuotas.Attributes.Append(readerQuotasMaxStringContentLength);
            XmlAttribute readerQuotasMaxArrayLength = AttributeCreate("maxArrayLength", "104857600", configFile);
            readerQuotas.Attributes.Append(readerQuotasMaxArrayLength);
            XmlAttribute readerQuotasMaxBytesPerRead = AttributeCreate("maxBytesPerRead", "104857600", configFile);
            readerQuotas.Attributes.Append(readerQuotasMaxBytesPerRead);
            XmlAttribute readerQuotasMaxNameTableCharCount = AttributeCreate("maxNameTableCharCount", "104857600", configFile);
            readerQuotas.Attributes.Append(readerQuotasMaxNameTableCharCount);

            XmlNode security = configFile.CreateElement("security");
            binding.AppendChild(security);
            XmlAttribute securityMode = AttributeCreate("mode", "Message", configFile);
            security.Attributes.Append(securityMode);

            XmlNode securityMessage = configFile.CreateElement("message");
            security.AppendChild(securityMessage);
            XmlAttribute securityMessageClientCredentialType = AttributeCreate("clientCredentialType", "Windows", configFile);
            securityMessage.Attributes.Append(securityMessageClientCredentialType);
            XmlAttribute negotiateServiceCredential = AttributeCreate("negotiateServiceCredential", "true", configFile);
            securityMessage.Attributes.Append(negotiateServiceCredential);
            XmlAttribute algorithmSuite = AttributeCreate("algorithmSuite", "Default", configFile);
            securityMessage.Attributes.Append(algorithmSuite);

        }

        /// <summary>
        /// Clears the state that ConfigSave rebuilds. For each named binding found, the whole
        /// enclosing netTcpBinding or wsHttpBinding section is removed, including any other
        /// bindings inside it. The service element itself is also removed. SelectSingleNode returns
        /// only the first match, so each query removes at most one occurrence.
        /// </summary>
        private static void RemoveBindingsAndService(XmlDocument configFile)
        {

            XmlNode node = configFile.SelectSingleNode(TCP_BINDING);
            if (node != null)
            {
                // The named binding's parent is the binding-type container and its grandparent is
                // bindings, so this detaches the whole container.
                node.ParentNode.ParentNode.RemoveChild(node.ParentNode);
            }
            node = configFile.SelectSingleNode(HTTP_BINDING);
            if (node != null)
            {
                node.ParentNode.ParentNode.RemoveChild(node.ParentNode);
            }

            node = configFile.SelectSingleNode(SERVICE);
            if (node != null)
            {
                // Only the service element is removed, not its parent services element. Service
                // appends the new one into that parent.
                node.ParentNode.RemoveChild(node);
            }
        }

        /// <summary>
        /// The cache file name is built from the version number, DataPlatform and InstanceName
        /// followed by ".cache". A config whose DataPlatform or InstanceName has changed since the
        /// cache was written therefore targets a different file name.
        /// </summary>
        public static void CacheDelete(ServerConfig serverConfig)
        {
            AtlasFile.Delete(string.Format("{0}.cache", string.Format("Atlas {0} {1} {2} Service", AtlasVersion.VersionNumber(), serverConfig.DataPlatform, serverConfig.InstanceName)), AtlasFile.AtlasIOLocation.Common);
        }


        /// <summary>
        /// The attribute belongs to xmlDocument but is not attached to any element; every caller
        /// appends it to a node itself.
        /// </summary>
        private static XmlAttribute AttributeCreate(string name, string value, XmlDocument xmlDocument)
        {
            XmlAttribute attribute = xmlDocument.CreateAttribute(name);
            attribute.Value = value;
            return attribute;
        }


        /// <summary>
        /// Returns the folder of the assembly that invoked this method, as reported by
        /// GetCallingAssembly. When ConfigSave calls it, that is the assembly holding this class.
        /// </summary>
        public static string CurrentPath()
        {
            return Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
        }

        #endregion Private Methods
    }
}
