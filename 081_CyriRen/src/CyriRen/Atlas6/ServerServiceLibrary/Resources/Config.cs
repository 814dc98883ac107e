/*
 * Reads and writes a service folder's settings, which live in two XML files: the service's
 * .exe.config, whose name comes from Install.DataPlatformConfig, and config.xml. Load probes the
 * folder for a known .exe.config to pick the data platform and builds the matching IServiceConfig
 * through ServiceConfig.Create. It fills port, logging, ids and netTcp binding limits from the
 * .exe.config, then platform-group fields and licensing details from config.xml. Save works the
 * other way: it writes config.xml first, then patches diagnostics, binding and base-address
 * attributes in the existing .exe.config. The Element and Attribute helpers create missing nodes
 * on the fly, so reading also adds empty nodes to the in-memory document.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using System.Linq;

using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ConnectionString;
using CyriRen.Atlas6.Common.ServiceConfig;

namespace CyriRen.Atlas6.ServerServiceLibrary.Resources
{
    /// <summary>
    /// Holds no state apart from SERVICECONFIG; every method takes the folder path or
    /// IServiceConfig it works on, and each call loads the files again from disk.
    /// </summary>
    public static class Config
    {
        #region Constants

        /// <summary>
        /// Joined to ServicePath on both load and save; because it is a public static field and not
        /// a const, reassigning it changes which file both Load and Save use.
        /// </summary>
        public static string SERVICECONFIG = "config.xml";

        /// <summary>
        /// locations of config element in config.xml file
        /// </summary>
        private const string ELE_NAME_ATLAS_CONFIGURATION_NODE = "AtlasConfiguration";
        /// <summary>
        /// Child element names under the AtlasConfiguration root, shared by Load and
        /// SaveConfigDotXml, so one name here governs both the tag that is read and the tag that is
        /// written.
        /// </summary>
        private const string ELE_NAME_LABELS_LOCATION = "LabelsLocation";
        private const string ELE_NAME_LICENSING_SERVER = "LicensingServer";
        private const string ELE_NAME_AUTHENTICATION_REQUIRED = "AuthenticationRequired";
        private const string ELE_NAME_SAVE_CACHE = "SaveCache";
        /// <summary>
        /// Used as the attribute names on the LicensingServer element in config.xml, and as the
        /// name attribute that finds source, listener, service and binding elements in the
        /// .exe.config.
        /// </summary>
        private const string ATTRIBUTE_NAME_NAME = "name";
        private const string ATTRIBUTE_NAME_PORT = "port";
        #endregion

        #region Save Config

        /// <summary>
        /// Writes config.xml before the .exe.config, and both steps take the platform from
        /// Install.ConfigDataPlatform(config); if the .exe.config is absent the second step throws
        /// after config.xml is already saved, so the two files can end up out of step.
        /// </summary>
        public static void Save(IServiceConfig config)
        {
            Config.SaveConfigDotXml(config);
            Config.SaveServiceDotExeDotConfig(config);
        }
        #endregion

        #region "Load existing config"

        /// <summary>
        /// Returns null when no known .exe.config is found, when that file lacks an expected
        /// element or holds an unparsable value, or when Install.ConfigDataPlatform throws; without
        /// config.xml it returns only the .exe.config values. Exceptions from XDocument.Load and
        /// from reading config.xml are not caught and reach the caller.
        /// </summary>
        public static IServiceConfig Load(string path)
        {
            IServiceConfig serviceConfig = null;
            // Stays empty unless one of the probes below matches; its length then decides whether
            // anything is read at all.
            string dataPlatformConfigFile = string.Empty;
            DataPlatformConfig dataPlatformConfig = new DataPlatformConfig();


            // The if/else chain below probes file names in a fixed order and the first match wins,
            // so a folder holding several .exe.config files is treated as the earliest one; only
            // the Ax2012 and OData probes also require config.xml to exist.
            string configFile = Path.Combine(path, Config.SERVICECONFIG);

            // Which type? Atlas services only
            if (File.Exists(Path.Combine(path, Install.DataPlatformConfig(DataPlatform.Ax2012).ConfigFilename)) && File.Exists(configFile))
            {
                dataPlatformConfig = Install.DataPlatformConfig(DataPlatform.Ax2012);
                dataPlatformConfigFile = Path.Combine(path, dataPlatformConfig.ConfigFilename);

                // The platform named in the .exe.config appSettings replaces the probed one when
                // it parses as a DataPlatform; empty, unknown or marker text keeps
                // DataPlatform.Ax2012.
                dataPlatformConfig.DataPlatform = DataPlatformFromConfig(dataPlatformConfigFile, DataPlatform.Ax2012);
            }
            else if (File.Exists(Path.Combine(path, Install.DataPlatformConfig(DataPlatform.MsSql).ConfigFilename)))
            {
                // Here the platform is read first and then used to fetch its own
                // DataPlatformConfig, so the ConfigFilename and service name that follow come from
                // the platform named in the file, not from the MsSql entry used for probing.
                DataPlatform dataPlatform = DataPlatformGet(Path.Combine(path, Install.DataPlatformConfig(DataPlatform.MsSql).ConfigFilename), DataPlatform.MsSql);
                dataPlatformConfig = Install.DataPlatformConfig(dataPlatform);
                dataPlatformConfigFile = Path.Combine(path, dataPlatformConfig.ConfigFilename);

                dataPlatformConfig.DataPlatform = dataPlatform;
            }
            else if (File.Exists(Path.Combine(path, Install.DataPlatformConfig(DataPlatform.OLAP2014).ConfigFilename)))
            {
                dataPlatformConfig = Install.DataPlatformConfig(DataPlatform.OLAP2014);
                dataPlatformConfigFile = Path.Combine(path, dataPlatformConfig.ConfigFilename);

                // Same rule as the first branch: a parsable platform in the file wins, anything
                // else keeps DataPlatform.OLAP2014.
                dataPlatformConfig.DataPlatform = DataPlatformFromConfig(dataPlatformConfigFile, DataPlatform.OLAP2014);
            }
            else if (File.Exists(Path.Combine(path, Install.DataPlatformConfig(DataPlatform.CRM2015).ConfigFilename)))
            {
                dataPlatformConfig = Install.DataPlatformConfig(DataPlatform.CRM2015);
                dataPlatformConfigFile = Path.Combine(path, dataPlatformConfig.ConfigFilename);

                // The file's appSettings are not consulted here; the platform is fixed to CRM2015,
                // and the HubSpot branch below does the same with its own value.
                dataPlatformConfig.DataPlatform = DataPlatform.CRM2015;
            }
            else if (File.Exists(Path.Combine(path, Install.DataPlatformConfig(DataPlatform.OData).ConfigFilename)) && File.Exists(configFile))
            {
                dataPlatformConfig = Install.DataPlatformConfig(DataPlatform.OData);
                dataPlatformConfigFile = Path.Combine(path, dataPlatformConfig.ConfigFilename);
                dataPlatformConfig.DataPlatform = DataPlatformFromConfig(dataPlatformConfigFile, DataPlatform.OData);
            }
            else if (File.Exists(Path.Combine(path, Install.DataPlatformConfig(DataPlatform.HubSpot).ConfigFilename)))
            {
                dataPlatformConfig = Install.DataPlatformConfig(DataPlatform.HubSpot);
                dataPlatformConfigFile = Path.Combine(path, dataPlatformConfig.ConfigFilename);

                dataPlatformConfig.DataPlatform = DataPlatform.HubSpot;
            }

            // read the file if the service filenames exists
            if (!dataPlatformConfigFile.Length.Equals(0))
            {
                // ServiceConfig.Create picks the concrete IServiceConfig type from the platform;
                // the casts in the group switch further down rely on that type matching the
                // platform's group.
                serviceConfig = ServiceConfig.Create(dataPlatformConfig.DataPlatform);
                serviceConfig.ServicePath = path;

                // service .exe.config
                XDocument xml = XDocument.Load(dataPlatformConfigFile);
                // A missing element or attribute in this block throws NullReferenceException, and
                // a bad number, GUID or TimeSpan throws FormatException; the catch turns either
                // into an event-log entry and a null result, and the code after the block still
                // runs.
                try
                {
                    // get the info from the 'webHttpBinding' element
                    XElement xElement = xml.Element("configuration").Element("system.serviceModel").Element("services").Element("service").Element("host").Element("baseAddresses").Element("add");
                    string baseAddress = xElement.Attribute("baseAddress").Value;
                    int start = baseAddress.LastIndexOf(':') + 1;
                    serviceConfig.ServicePort = baseAddress.Substring(start, baseAddress.LastIndexOf('/') - start);

                    // check if atlasservicehost logging is set
                    xElement = xml.Element("configuration").Element("system.diagnostics").Element("sources").Element("source");
                    if (xElement.Attribute("switchValue").Value.Equals("Off"))
                        serviceConfig.LoggingEnabled = false;
                    else
                        serviceConfig.LoggingEnabled = true;

                    // The lambda reads the key attribute of each add element until one matches, so
                    // an add without a key throws. A matched element always has its key, which
                    // satisfies HasAttributes, so a value attribute is still needed or .Value
                    // throws into the catch.
                    xElement = xml.Element("configuration").Element("appSettings").Elements("add").FirstOrDefault(ele => ele.Attribute("key").Value == "InstanceName");
                    if (xElement != null && (xElement.HasAttributes))
                    {
                        serviceConfig.InstanceName = xElement.Attribute("value").Value;
                    }

                    // An empty value leaves Id as it was; non-empty text that is not a GUID makes
                    // Guid.Parse throw, and the whole load then returns null.
                    xElement = xml.Element("configuration").Element("appSettings").Elements("add").FirstOrDefault(ele => ele.Attribute("key").Value == "Id");
                    if (xElement != null && (xElement.HasAttributes) && !string.IsNullOrEmpty(xElement.Attribute("value").Value))
                    {
                        serviceConfig.Id = Guid.Parse(xElement.Attribute("value").Value);
                    }

                    xElement = xml.Element("configuration").Element("appSettings").Elements("add").FirstOrDefault(ele => ele.Attribute("key").Value == "DataPlatform");
                    // The literal {DATAPLATFORM} counts as unset and leaves DataPlatform as Create
                    // set it; any other text is stored as given, without a check against the enum.
                    if (xElement != null && (xElement.HasAttributes) && (!xElement.Attribute("value").Value.Equals("{DATAPLATFORM}")))
                    {
                        serviceConfig.DataPlatform = xElement.Attribute("value").Value;
                    }

                    // get the info from the 'netTcpBinding' element
                    xElement = xml.Element("configuration").Element("system.serviceModel").Element("bindings").Element("netTcpBinding").Element("binding");

                    // TimeSpan.Parse reads the hh:mm:ss text that TimeSpan.ToString writes on
                    // save, for example 00:01:00 for one minute.
                    serviceConfig.ConnectionSettings.CloseTimeout = TimeSpan.Parse(xElement.Attribute("closeTimeout").Value);
                    serviceConfig.ConnectionSettings.OpenTimeout = TimeSpan.Parse(xElement.Attribute("openTimeout").Value);
                    serviceConfig.ConnectionSettings.ReceiveTimeout = TimeSpan.Parse(xElement.Attribute("receiveTimeout").Value);
                    serviceConfig.ConnectionSettings.SendTimeout = TimeSpan.Parse(xElement.Attribute("sendTimeout").Value);

                    // Pool and received-message sizes are parsed as long and buffer size as int,
                    // so a maxBufferSize above int.MaxValue throws OverflowException and the load
                    // fails.
                    serviceConfig.ConnectionSettings.MaxBufferPoolSize = long.Parse(xElement.Attribute("maxBufferPoolSize").Value);
                    serviceConfig.ConnectionSettings.MaxBufferSize = int.Parse(xElement.Attribute("maxBufferSize").Value);
                    serviceConfig.ConnectionSettings.MaxReceivedMessageSize = long.Parse(xElement.Attribute("maxReceivedMessageSize").Value);

                    // readerQuotas must be a child of this same binding; if it is absent, the next
                    // line throws and the result is nulled.
                    xElement = xElement.Element("readerQuotas");

                    serviceConfig.ConnectionSettings.ReaderQuotasMaxArrayLength = int.Parse(xElement.Attribute("maxArrayLength").Value);
                    serviceConfig.ConnectionSettings.ReaderQuotasMaxBytesPerRead = int.Parse(xElement.Attribute("maxBytesPerRead").Value);
                    serviceConfig.ConnectionSettings.ReaderQuotasMaxDepth = int.Parse(xElement.Attribute("maxDepth").Value);
                    serviceConfig.ConnectionSettings.ReaderQuotasMaxNameTableCharCount = int.Parse(xElement.Attribute("maxNameTableCharCount").Value);
                    serviceConfig.ConnectionSettings.ReaderQuotasMaxStringContentLength = int.Parse(xElement.Attribute("maxStringContentLength").Value);
                }
                catch (Exception e)
                {
                    // Nulling serviceConfig makes Load signal failure by returning null instead of
                    // a partly filled object.
                    AtlasEventLog.Write(string.Format("ServerServiceIO: Invalid config file: '{0}' \n\r {1}", dataPlatformConfigFile, e.Message), EventLogEntryType.Error, AtlasEventLog.EventSource.Atlas6);
                    serviceConfig = null;
                }

                // determine the data platform before reading config.xml (config file is specific to each data platform group)
                var dataPlatform = DataPlatform.Ax2009;
                try
                {
                    // The returned platform chooses which group's fields config.xml supplies
                    // below; when serviceConfig is already null it is passed as null, and any
                    // throw nulls the result too.
                    dataPlatform = Install.ConfigDataPlatform(serviceConfig);
                }
                catch (Exception)
                {
                    serviceConfig = null;
                }


                // config.xml is optional: without it the object keeps only the .exe.config values
                // and whatever AuthenticationRequired and SaveCache the type itself holds.
                if (serviceConfig != null && File.Exists(configFile))
                {
                    // read config.xml
                    xml = XDocument.Load(configFile);
                    // With a root other than AtlasConfiguration this is null, and the first
                    // Element call below throws outside any try, so Load throws instead of
                    // returning null.
                    XElement configurationXElement = xml.Element(ELE_NAME_ATLAS_CONFIGURATION_NODE);

                    bool authenticationRequired;
                    // A missing element and text that bool.TryParse rejects (anything but true or
                    // false, in any letter case) both fall back to true.
                    if (configurationXElement.Element(ELE_NAME_AUTHENTICATION_REQUIRED) == null ||
                        !bool.TryParse(configurationXElement.Element(ELE_NAME_AUTHENTICATION_REQUIRED).Value, out authenticationRequired))
                    {
                        serviceConfig.AuthenticationRequired = true; // default
                    }
                    else
                    {
                        serviceConfig.AuthenticationRequired = authenticationRequired;
                    }

                    bool saveCache;
                    // Same rule as AuthenticationRequired: a missing element or unparsable text
                    // means true.
                    if (configurationXElement.Element(ELE_NAME_SAVE_CACHE) == null ||
                        !bool.TryParse(configurationXElement.Element(ELE_NAME_SAVE_CACHE).Value, out saveCache))
                    {
                        serviceConfig.SaveCache = true; // default
                    }
                    else
                    {
                        serviceConfig.SaveCache = saveCache;
                    }

                    // This switch must mirror the one in SaveConfigDotXml so each group's fields
                    // round-trip; a platform whose group is not listed gets no group fields, and a
                    // concrete type that doesn't match its group makes the cast throw
                    // InvalidCastException.
                    switch (DataPlatforms.DataPlatformGroup(dataPlatform))
                    {
                        // Config.Element adds an empty element when it is missing, so absent
                        // fields load as empty strings, never null.
                        case DataPlatformGroup.AX:
                            ((ServiceConfigAX)serviceConfig).AXServerName = Config.Element(configurationXElement, "AXServerName").Value;
                            ((ServiceConfigAX)serviceConfig).AXServerPort = Config.Element(configurationXElement, "AXServerPort").Value;
                            break;
                        case DataPlatformGroup.CRM:
                            ((ServiceConfigCRM)serviceConfig).OrganisationUri = Config.Element(configurationXElement, "OrganisationUri").Value;
                            ((ServiceConfigCRM)serviceConfig).DiscoveryUri = Config.Element(configurationXElement, "DiscoveryUri").Value;
                            break;
                        case DataPlatformGroup.DB:
                            ((ServiceConfigDB)serviceConfig).ConnectionString = Config.Element(configurationXElement, "ConnectionString").Value;
                            ((ServiceConfigDB)serviceConfig).AtlasProjectName = Config.Element(configurationXElement, "AtlasProjectName").Value;
                            break;
                        // The nullable helpers give null for missing, empty or unparsable text,
                        // while ForceDataRefresh falls back to false instead.
                        case DataPlatformGroup.HubSpot:
                            ((ServiceConfigHubSpot)serviceConfig).ApiKey = Config.Element(configurationXElement, "ApiKey").Value;
                            ((ServiceConfigHubSpot)serviceConfig).PortalId = Config.Element(configurationXElement, "PortalId").Value;
                            ((ServiceConfigHubSpot)serviceConfig).DailyRefreshTime = Config.Element(configurationXElement, "DailyRefreshTime").Value;
                            ((ServiceConfigHubSpot)serviceConfig).LastRefreshTime = ElementDateTimeNullable(configurationXElement, "LastRefreshTime");
                            ((ServiceConfigHubSpot)serviceConfig).LastRefreshDuration = ElementIntNullable(configurationXElement, "LastRefreshDuration");
                            ((ServiceConfigHubSpot)serviceConfig).IncrementalRefreshPeriod = ElementIntNullable(configurationXElement, "IncrementalRefreshPeriod");
                            ((ServiceConfigHubSpot)serviceConfig).ForceDataRefresh = ElementBoolNullable(configurationXElement, "ForceDataRefresh");
                            break;
                        case DataPlatformGroup.OData:
                            ((ServiceConfigOData)serviceConfig).Url = Config.Element(configurationXElement, "Url").Value;
                            ((ServiceConfigOData)serviceConfig).ClientId = Config.Element(configurationXElement, "ClientId").Value;
                            ((ServiceConfigOData)serviceConfig).Authority = Config.Element(configurationXElement, "Authority").Value;
                            ((ServiceConfigOData)serviceConfig).Resource = Config.Element(configurationXElement, "Resource").Value;
                            // Read only when present, so an absent element leaves UploadBatchSize
                            // untouched; present but non-numeric text makes int.Parse throw out of
                            // Load, since this part has no catch.
                            if (configurationXElement.Element("UploadBatchSize") != null)
                            {
                                ((ServiceConfigOData)serviceConfig).UploadBatchSize = int.Parse(Config.Element(configurationXElement, "UploadBatchSize").Value);
                            }
                            break;
                        case DataPlatformGroup.OLAP:
                            ((ServiceConfigOLAP)serviceConfig).ConnectionString = Config.Element(configurationXElement, "ConnectionString").Value;
                            ((ServiceConfigOLAP)serviceConfig).CubeName = Config.Element(configurationXElement, "CubeName").Value;
                            break;
                    }

                    // A missing LabelsLocation loads as empty text; SaveConfigDotXml later writes
                    // an empty path as the Labels folder under ServicePath.
                    serviceConfig.LabelPath = Config.Element(configurationXElement, ELE_NAME_LABELS_LOCATION).Value;

                    // Config.Element and Config.Attribute create the element and its attributes
                    // when missing, which is what lets the fallbacks below apply.
                    var licensingServer = Config.Element(configurationXElement, ELE_NAME_LICENSING_SERVER);

                    // An empty or absent name attribute falls back to the local machine name.
                    serviceConfig.LicensingServerName = !string.IsNullOrEmpty(Config.Attribute(licensingServer, ATTRIBUTE_NAME_NAME).Value) ? Config.Attribute(licensingServer, ATTRIBUTE_NAME_NAME).Value : Environment.MachineName;
                    // An empty or absent port attribute falls back to the fixed string 9605.
                    serviceConfig.LicensingServerPort = !string.IsNullOrEmpty(Config.Attribute(licensingServer, ATTRIBUTE_NAME_PORT).Value) ? Config.Attribute(licensingServer, ATTRIBUTE_NAME_PORT).Value : "9605";
                }
            }

            return serviceConfig;
        }

        /// <summary>
        /// Used only for the MsSql probe; it reads the DataPlatform appSettings key and keeps the
        /// default when that key is missing or holds {DATAPLATFORM}.
        /// </summary>
        private static DataPlatform DataPlatformGet(string filename, DataPlatform defaultDataPlatform)
        {
            DataPlatform retval = defaultDataPlatform;

            // service .exe.config
            XDocument xml = XDocument.Load(filename);
            XElement xElement = xml.Element("configuration").Element("appSettings").Elements("add").FirstOrDefault(ele => ele.Attribute("key").Value == "DataPlatform");

            // Any other text must be an exact enum name or a number, because Enum.Parse throws
            // otherwise, and that throw escapes Load since this runs before its try block.
            if (xElement != null && (xElement.HasAttributes) && (!xElement.Attribute("value").Value.Equals("{DATAPLATFORM}")))
            {
                retval = (DataPlatform)Enum.Parse(typeof(DataPlatform), xElement.Attribute("value").Value);
            }

            return retval;
        }

        /// <summary>
        /// Splits the string on possible connect strings
        /// and returns the values of the specified frame
        /// </summary>
        /// <param name="serviceConnectString"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private static string ConnectStringValue(string serviceConnectString, int item)
        {
            string retval = null;
            string[] values = ConnectStringValues(serviceConnectString);

            // An index past the end gives null, for example item 3 of a two-part split.
            if (values.Length > item)
            {
                retval = values[item];
            }

            return retval;
        }

        /// <summary>
        /// Splits the string on possible connect strings
        /// and returns the values of the specified frame
        /// </summary>
        /// <param name="serviceConnectString"></param>
        /// <returns></returns>
        private static string[] ConnectStringValues(string serviceConnectString)
        {
            string[] retval = new string[0];
            int start = serviceConnectString.IndexOf(':');
            if (start >= 0)
            {
                retval = serviceConnectString.Substring(start + 1).Split(":/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            }
            return retval;
        }

        #region XML Query Functions

        private static XAttribute Attribute(XElement xElement, string attributeName)
        {
            // Adds the attribute with an empty value when it is absent, so callers can read .Value
            // without a null check; the passed element is changed in place.
            if (xElement.Attribute(attributeName) == null)
            {
                xElement.SetAttributeValue(attributeName, string.Empty);
            }

            return xElement.Attribute(attributeName);
        }

        private static XElement Element(XElement xElement, string elementName)
        {
            // Appends an empty child when none exists and returns the first child of that name; on
            // save this is how missing config.xml nodes get created, while on load the additions
            // stay in memory.
            if (xElement.Element(elementName) == null)
            {
                xElement.Add(new XElement(elementName));
            }

            return xElement.Element(elementName);
        }

        private static DateTime? ElementDateTimeNullable(XElement xElement, string elementName)
        {
            DateTime? retval = null;
            var element = Config.Element(xElement, elementName).Value;
            DateTime dt;

            // Parses with the current culture; the save side writes the sortable "s" pattern,
            // which this parse reads back.
            if (!string.IsNullOrEmpty(element) && DateTime.TryParse(element, out dt))
                retval = dt;

            return retval;
        }

        private static int? ElementIntNullable(XElement xElement, string elementName)
        {
            int? retval = null;
            var element = Config.Element(xElement, elementName).Value;
            int i;

            // Empty text, non-integer text or a number outside int range gives null instead of
            // throwing.
            if (!string.IsNullOrEmpty(element) && int.TryParse(element, out i))
                retval = i;

            return retval;
        }

        private static bool ElementBoolNullable(XElement xElement, string elementName)
        {
            bool retval = false;
            var element = Config.Element(xElement, elementName).Value;
            bool b;

            // Unlike the two helpers above it returns a plain bool, so missing and unparsable text
            // both read as false.
            if (!string.IsNullOrEmpty(element) && bool.TryParse(element, out b))
                retval = b;

            return retval;
        }
        #endregion

        #endregion

        #region DataPlatformFromConfig

        /// <summary>
        /// Tries to determine the Data Platform from .config file
        /// </summary>
        /// <param name="serviceDotExeDotConfigFilename"></param>
        /// <param name="defaultDataPlatform"></param>
        /// <returns></returns>
        private static DataPlatform DataPlatformFromConfig(string serviceDotExeDotConfigFilename, DataPlatform defaultDataPlatform)
        {
            DataPlatform retval = defaultDataPlatform;

            // service .exe.config
            XDocument xml = XDocument.Load(serviceDotExeDotConfigFilename);
            // FirstOrDefault returns null when no add has the DataPlatform key, so .Attribute then
            // throws NullReferenceException, which Load does not catch here.
            string dataplatform = (from el in xml.Element("configuration").Element("appSettings").Elements("add")
                                   where el.Attribute("key").Value.Equals("DataPlatform")
                                   select el).FirstOrDefault().Attribute("value").Value;
            // Enum.TryParse sets retval to default(DataPlatform) when it fails, which is why it is
            // reset to the given default; the {DATAPLATFORM} marker fails the parse and lands here
            // too.
            if (!string.IsNullOrEmpty(dataplatform))
                if (!Enum.TryParse(dataplatform, out retval))
                {
                    retval = defaultDataPlatform;
                }

            return retval;
        }

        #endregion

        #region Write Service Service.exe config
        /// <summary>
        /// Updates Service.exe.config file
        /// </summary>
        /// <param name="config"></param>
        private static void SaveServiceDotExeDotConfig(IServiceConfig config)
        {
            // The platform, and with it the target file name and service name, comes from
            // Install.ConfigDataPlatform, the same lookup SaveConfigDotXml uses.
            var dataPlatformConfig = Install.DataPlatformConfig(Install.ConfigDataPlatform(config));
            string serviceFilename = Path.Combine(config.ServicePath, dataPlatformConfig.ConfigFilename);

            // The .exe.config is only patched, never created; each helper below expects its
            // elements to exist already, and a missing one throws before the file is written.
            if (File.Exists(serviceFilename))
            {
                XDocument newDoc = XDocument.Load(serviceFilename);

                // All three edits happen in memory and are written by one Save, so a throw in any
                // of them leaves the file on disk as it was.
                SaveDiagnostics(newDoc, config);
                SaveNetTcpBindings(newDoc, config);
                SaveService(newDoc, config, dataPlatformConfig);

                newDoc.Save(serviceFilename);
            }
            else
            {
                throw new Exception(string.Format("ServerServiceIO: Config file not found: '{0}'", serviceFilename));
            }
        }

        #region Diagnostics
        public static void SaveDiagnostics(XDocument xDocConfig, IServiceConfig config)
        {
            // Targets the source named System.ServiceModel; every source element needs a name
            // attribute, or the where clause throws.
            var xElement = (from el in xDocConfig.Elements("configuration").Elements("system.diagnostics").Elements("sources").Elements("source")
                            where el.Attribute(ATTRIBUTE_NAME_NAME).Value.Equals("System.ServiceModel")
                            select el).FirstOrDefault();
            // "Error" turns logging on and "Off" turns it off, matching Load's test for "Off".
            xElement.SetAttributeValue("switchValue", config.LoggingEnabled ? "Error" : "Off");

            xElement = (from el in xDocConfig.Elements("configuration").Elements("system.diagnostics").Elements("sharedListeners").Elements("add")
                        where el.Attribute(ATTRIBUTE_NAME_NAME).Value.Equals("ServiceModelTraceListener")
                        select el).FirstOrDefault();
            // The path is ServicePath, a backslash, then DataPlatform.Id.svclog; a ServicePath of
            // C:\Svc with DataPlatform MsSql gives C:\Svc\MsSql.{Id}.svclog. It is plain string
            // joining, so a ServicePath that already ends in a backslash gives two of them.
            xElement.SetAttributeValue("initializeData", config.ServicePath + string.Format(@"\{0}.{1}.svclog", config.DataPlatform, config.Id));

        }
        #endregion

        #region Service
        private static void SaveService(XDocument xDocConfig, IServiceConfig config, DataPlatformConfig dataPlatformConfig)
        {
            // The service element is chosen by the ServiceName of the platform's
            // DataPlatformConfig, not by its position.
            var xElement = (from el in xDocConfig.Elements("configuration").Elements("system.serviceModel").Elements("services").Elements("service")
                            where el.Attribute(ATTRIBUTE_NAME_NAME).Value.Equals(dataPlatformConfig.ServiceName)
                            select el).FirstOrDefault();
            // Always writes localhost with a trailing slash, the shape that Load's port parsing
            // between the last ':' and the last '/' relies on.
            xElement.Element("host").Element("baseAddresses").Element("add").SetAttributeValue("baseAddress", string.Format("net.tcp://localhost:{0}/", config.ServicePort));

        }
        #endregion

        #region net.tcp bindings
        /// <summary>
        /// DataPlatform.Mobile updates the NetTcpBinding_IAtlasMobileService binding; every other
        /// platform updates NetTcpBinding_IAtlasServerService.
        /// </summary>
        private static void SaveNetTcpBindings(XDocument xDocConfig, IServiceConfig config)
        {
            // the name of the binding depends on the service that we are updating
            string bindingName = Install.ConfigDataPlatform(config).Equals(DataPlatform.Mobile) ? "NetTcpBinding_IAtlasMobileService" : "NetTcpBinding_IAtlasServerService";

            // Add a binding element for each service
            // sample - <binding name="NetTcpBinding_IAtlasMobileService"
            //          <binding name="NetTcpBinding_IAtlasServerService"
            XElement xElement = (from el in xDocConfig.Elements("configuration").Elements("system.serviceModel").Elements("bindings")
                                     .Elements("netTcpBinding").Elements("binding")
                                 where el.Attribute(ATTRIBUTE_NAME_NAME).Value.Equals(bindingName)
                                 select el).FirstOrDefault();

            // TimeSpan.ToString writes the hh:mm:ss form, for example 00:01:00, which
            // TimeSpan.Parse in Load reads back.
            xElement.SetAttributeValue("closeTimeout", config.ConnectionSettings.CloseTimeout.ToString());
            xElement.SetAttributeValue("openTimeout", config.ConnectionSettings.OpenTimeout.ToString());
            xElement.SetAttributeValue("receiveTimeout", config.ConnectionSettings.ReceiveTimeout.ToString());
            xElement.SetAttributeValue("sendTimeout", config.ConnectionSettings.SendTimeout.ToString());

            xElement.SetAttributeValue("maxBufferPoolSize", config.ConnectionSettings.MaxBufferPoolSize);
            xElement.SetAttributeValue("maxBufferSize", config.ConnectionSettings.MaxBufferSize);
            xElement.SetAttributeValue("maxReceivedMessageSize", config.ConnectionSettings.MaxReceivedMessageSize);

            // readerQuotas must already exist under the binding; its attributes are updated, but
            // the element is never created.
            XElement readerQuotas = xElement.Element("readerQuotas");
            readerQuotas.SetAttributeValue("maxDepth", config.ConnectionSettings.ReaderQuotasMaxDepth);
            readerQuotas.SetAttributeValue("maxStringContentLength", config.ConnectionSettings.ReaderQuotasMaxStringContentLength);
            readerQuotas.SetAttributeValue("maxArrayLength", config.ConnectionSettings.ReaderQuotasMaxArrayLength);
            readerQuotas.SetAttributeValue("maxBytesPerRead", config.ConnectionSettings.ReaderQuotasMaxBytesPerRead);
            readerQuotas.SetAttributeValue("maxNameTableCharCount", config.ConnectionSettings.ReaderQuotasMaxNameTableCharCount);
        }
        #endregion
        #endregion

        #region Save Config.xml
        /// <summary>
        /// Loads config.xml or starts an empty document, makes sure an AtlasConfiguration root
        /// exists, writes the group's fields and the shared ones, and saves; existing elements not
        /// written here stay in the file.
        /// </summary>
        private static void SaveConfigDotXml(IServiceConfig config)
        {
            string serviceFilename = Path.Combine(config.ServicePath, Config.SERVICECONFIG);

            XDocument xConfig = File.Exists(serviceFilename) ? XDocument.Load(serviceFilename) : new XDocument();

            XElement configurationXElement = xConfig.Element(ELE_NAME_ATLAS_CONFIGURATION_NODE);
            // A loaded file whose root has another name already has a root element, so this Add
            // throws InvalidOperationException, since an XDocument holds only one root.
            if (configurationXElement == null)
            {
                configurationXElement = new XElement(ELE_NAME_ATLAS_CONFIGURATION_NODE);
                xConfig.Add(configurationXElement);
            }

            // Must stay in step with the switch in Load, so that each group writes the elements
            // Load reads back for it.
            switch (DataPlatforms.DataPlatformGroup(Install.ConfigDataPlatform(config)))
            {
                case DataPlatformGroup.AX:
                    Config.Element(configurationXElement, "AXServerName").Value = ((IServiceConfigAX)config).AXServerName;
                    Config.Element(configurationXElement, "AXServerPort").Value = ((IServiceConfigAX)config).AXServerPort;
                    break;
                case DataPlatformGroup.CRM:
                    Config.Element(configurationXElement, "OrganisationUri").Value = ((IServiceConfigCRM)config).OrganisationUri;
                    Config.Element(configurationXElement, "DiscoveryUri").Value = ((IServiceConfigCRM)config).DiscoveryUri;
                    break;
                case DataPlatformGroup.DB:
                    // Platforms listed in DataPlatformsDontUpdate keep their stored
                    // ConnectionString; for the others the element's current text goes to
                    // DbConnectionString as the base to build from.
                    if (!DataPlatforms.DataPlatformsDontUpdate.Contains(Install.ConfigDataPlatform(config)))
                    {
                        Config.Element(configurationXElement, "ConnectionString").Value = DbConnectionString((IServiceConfigData)config, Config.Element(configurationXElement, "ConnectionString").Value, Install.ConfigDataPlatform(config));
                    }
                    // The check is on the config's value. A config with no project name writes
                    // "Sample.atlasproj"; otherwise the config's AtlasProjectName is written.
                    if (string.IsNullOrEmpty(((IServiceConfigDB)config).AtlasProjectName))
                    {
                        Config.Element(configurationXElement, "AtlasProjectName").Value = "Sample.atlasproj";
                    }
                    else
                    {
                        Config.Element(configurationXElement, "AtlasProjectName").Value = ((IServiceConfigDB)config).AtlasProjectName;
                    }
                    break;
                case DataPlatformGroup.HubSpot:
                    Config.Element(configurationXElement, "ApiKey").Value = ((IServiceConfigHubSpot)config).ApiKey;
                    Config.Element(configurationXElement, "PortalId").Value = ((IServiceConfigHubSpot)config).PortalId;
                    // Setting XElement.Value to null throws ArgumentNullException, hence the
                    // empty-string fallback for a null DailyRefreshTime.
                    Config.Element(configurationXElement, "DailyRefreshTime").Value = ((IServiceConfigHubSpot)config).DailyRefreshTime ?? "";
                    // A missing value is written as empty text, which Load's nullable helper reads
                    // back as null; the "s" pattern is culture independent.
                    Config.Element(configurationXElement, "LastRefreshTime").Value = (((IServiceConfigHubSpot)config).LastRefreshTime.HasValue ? ((IServiceConfigHubSpot)config).LastRefreshTime.Value.ToString("s") : "");
                    Config.Element(configurationXElement, "LastRefreshDuration").Value = (((IServiceConfigHubSpot)config).LastRefreshDuration.HasValue ? ((IServiceConfigHubSpot)config).LastRefreshDuration.ToString() : "");
                    Config.Element(configurationXElement, "IncrementalRefreshPeriod").Value = (((IServiceConfigHubSpot)config).IncrementalRefreshPeriod.HasValue ? ((IServiceConfigHubSpot)config).IncrementalRefreshPeriod.ToString() : "");
                    // Written as True or False, which bool.TryParse in Load accepts whatever the
                    // letter case.
                    Config.Element(configurationXElement, "ForceDataRefresh").Value = (((IServiceConfigHubSpot)config).ForceDataRefresh.ToString());
                    break;
                case DataPlatformGroup.OData:
                    Config.Element(configurationXElement, "Url").Value = ((ServiceConfigOData)config).Url;
                    Config.Element(configurationXElement, "ClientId").Value = ((ServiceConfigOData)config).ClientId;
                    Config.Element(configurationXElement, "Authority").Value = ((ServiceConfigOData)config).Authority;
                    Config.Element(configurationXElement, "Resource").Value = ((ServiceConfigOData)config).Resource;
                    // With no value the element is neither written nor cleared, so a size stored
                    // earlier stays in the file.
                    if (((ServiceConfigOData)config).UploadBatchSize.HasValue)
                    {
                        Config.Element(configurationXElement, "UploadBatchSize").Value = (((ServiceConfigOData)config).UploadBatchSize.Value.ToString());
                    }
                    break;
                case DataPlatformGroup.OLAP:
                    // Unlike the DB group there is no DataPlatformsDontUpdate check here, so the
                    // connection string is always rebuilt.
                    Config.Element(configurationXElement, "ConnectionString").Value = DbConnectionString((IServiceConfigData)config, Config.Element(configurationXElement, "ConnectionString").Value, Install.ConfigDataPlatform(config));
                    Config.Element(configurationXElement, "CubeName").Value = ((IServiceConfigOLAP)config).CubeName;
                    break;

            }

            // An empty LabelPath is saved as the Labels folder under ServicePath; D:\Svc gives
            // D:\Svc\Labels.
            Config.Element(configurationXElement, ELE_NAME_LABELS_LOCATION).Value = !string.IsNullOrEmpty(config.LabelPath) ? config.LabelPath : Path.Combine(config.ServicePath, "Labels");

            // bool.ToString writes True or False, which Load's bool.TryParse reads back.
            Config.Element(configurationXElement, ELE_NAME_AUTHENTICATION_REQUIRED).Value = config.AuthenticationRequired.ToString();

            Config.Element(configurationXElement, ELE_NAME_SAVE_CACHE).Value = config.SaveCache.ToString();

            // The licensing server is stored as name and port attributes on one element, not as
            // child elements.
            var licensingServer = Config.Element(configurationXElement, ELE_NAME_LICENSING_SERVER);
            // SetAttributeValue with a null value removes the attribute, and Load then falls back
            // to the machine name or 9605.
            licensingServer.SetAttributeValue(ATTRIBUTE_NAME_NAME, config.LicensingServerName);
            licensingServer.SetAttributeValue(ATTRIBUTE_NAME_PORT, config.LicensingServerPort);

            xConfig.Save(serviceFilename);
        }

        /// <summary>
        /// Passes the element's current text, the config and the platform to
        /// ConnectionStringFactory.Create and returns the Value of the object it builds.
        /// </summary>
        private static string DbConnectionString(IServiceConfigData config, string currentValue, DataPlatform dbPlatform)
        {
            var cs = ConnectionStringFactory.Create(currentValue, dbPlatform, config);
            // No connection string for the platform: an empty element.
            return cs != null ? cs.Value : string.Empty;
        }
        #endregion
    }
}
