/*
 * Defines the configuration model persisted with DataContractSerializer, plus a base class of XML
 * element readers used by the older-layout loader. AtlasUserConfigurations holds AtlasUserConfig
 * entries, each of which holds DataConnection entries; all three use an empty contract namespace
 * so element names match plain XML. Each Load* helper in AtlasSettingsLinqLoader returns the
 * caller's default when the named child element is absent, and wraps any parse failure in an
 * Exception naming that element.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasCommon.Client
{
    public class AtlasSettingsLinqLoader
    {
        #region Protected/Private members

        /// <summary>
        /// Text that matches no QueryType member does not throw here: GetQueryType returns the
        /// enum's zero value, which then replaces the default.
        /// </summary>
        protected static QueryType LoadQueryType(XElement node, string name, QueryType defaultValue)
        {
            try
            {
                var value = defaultValue;
                var element = node.Element(name);
                if (element != null)
                {
                    value = GetQueryType(element.Value);
                }
                return value;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed while attempting to load querytype element '{0}': {1}",
                                                  name, ex.Message), ex);
            }
        }

        protected static QueryType GetQueryType(string value)
        {
            QueryType queryType;
            // Matching ignores case; on a failed parse the out value is default(QueryType), and
            // that is what gets returned.
            Enum.TryParse(value, true, out queryType);
            return queryType;
        }

        protected static int LoadInteger(XElement node, string name, int defaultValue)
        {
            try
            {
                var intNode = node.Element(name);
                if (intNode != null)
                {
                    // int.Parse uses the current culture: '42' gives 42, while empty text or '4.2'
                    // throws and is rewrapped below.
                    return int.Parse(intNode.Value);
                }

                return defaultValue;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed while attempting to load integer element '{0}': {1}",
                                                  name, ex.Message), ex);
            }
        }

        protected static string LoadString(XElement node, string name, string defaultValue)
        {
            try
            {
                var strNode = node.Element(name);
                if (strNode != null)
                {
                    // Returns the element's text content, so an empty element yields an empty
                    // string, not the default.
                    return strNode.Value;
                }

                return defaultValue;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed while attempting to load string element '{0}': {1}", name,
                                                  ex.Message), ex);
            }
        }

        protected static bool LoadBoolean(XElement node, string name, bool defaultValue)
        {
            try
            {
                var boolNode = node.Element(name);
                if (boolNode != null)
                {
                    // bool.Parse accepts only 'true' or 'false', ignoring case and surrounding
                    // whitespace; '1' or 'yes' throws.
                    return bool.Parse(boolNode.Value);
                }

                return defaultValue;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed while attempting to load boolean element '{0}': {1}",
                                                  name, ex.Message), ex);
            }
        }
        #endregion
    }

    /// <summary>
    /// DataContractSerializer runs neither constructors nor field initializers when reading, so the
    /// list field can be null after deserialization; the lazy getter below covers that.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class AtlasUserConfigurations  
    {
        #region Private Members
        private List<AtlasUserConfig> _AtlasUserConfigs;
        #endregion

        #region Public Properties
        [DataMember]
        public string Version { 
            // Reports the running build's version whenever the object is written; a stored value
            // is discarded on read, so each save stamps the file with the current version.
            get
            {
                return AtlasVersion.VersionNumber();
            }
            set
            {
                var x = value; //ignore value
            }
        }

        [DataMember]
        public List<AtlasUserConfig> AtlasUserConfigs
        {
            get
            {
                return _AtlasUserConfigs ?? (_AtlasUserConfigs = new List<AtlasUserConfig>());
            }
            set { _AtlasUserConfigs = value; }
        }
        #endregion

        #region Constructors
        public AtlasUserConfigurations()
        {
            _AtlasUserConfigs = new List<AtlasUserConfig>();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Round-trips through a MemoryStream: serializes with the loader's Save, rewinds, and
        /// loads the bytes into a new XmlDocument.
        /// </summary>
        public XmlDocument Serialize()
        {
            XmlDocument doc = null;

            using (var stream = new System.IO.MemoryStream())
            {
                doc = new XmlDocument();
                AtlasUserConfigurationsLoader.Save(stream, this);
                // Without rewinding, Load would start at the end of the stream and find no
                // content.
                stream.Position = 0;
                doc.Load(stream);
            }

            return doc;
        }
        #endregion
    }

    /// <summary>
    /// Field initializers give empty strings and false to new instances, but a deserialized
    /// instance gets null for any member absent from the XML, because initializers are skipped.
    /// </summary>
    [Serializable]
    [DataContract(Namespace="")]
    public class DataConnection
    {
        #region Private Members
        private string _connectionName = string.Empty;
        private string _serverName = string.Empty;
        private string _portNumber = string.Empty;
        private bool _webService = false;
        private bool _loggingEnabled = false;
        private string _logPath = string.Empty;

        private bool _localCustomEnabled = false;
        private string _localCustomPath = string.Empty;

        private string _sharedPath = string.Empty;

        private string _dataSource = string.Empty;
        #endregion

        #region Ephemera for View-Model container, so we don't need to add an extra parallel objects
        /// <summary>
        /// Not a DataMember, so the serializer never writes or reads it.
        /// </summary>
        public string ExceptionMessage { get; set; }
        #endregion

        #region Public Properties
        [DataMember]
        public string ConnectionName
        {
            get { return _connectionName; }
            set { _connectionName = value; }
        }

        public string Description
        {
            // E.g. ServerName 'srv01', PortNumber '2712' and ConnectionName 'Prod' give
            // "'srv01:2712' as 'Prod'".
            get { return string.Format("'{0}:{1}' as '{2}'", ServerName, PortNumber, ConnectionName); }
        }

        [DataMember]
        public string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; }
        }

        [DataMember]
        public string PortNumber
        {
            get { return _portNumber; }
            set { _portNumber = value; }
        }

        [DataMember]
        public bool LoggingEnabled
        {
            get { return _loggingEnabled; }
            set { _loggingEnabled = value; }
        }

        [DataMember]
        public string LogPath
        {
            get { return _logPath; }
            set { _logPath = value; }
        }

        [DataMember]
        public bool LocalCustomEnabled
        {
            get { return _localCustomEnabled; }
            set { _localCustomEnabled = value; }
        }

        [DataMember]
        public string LocalCustomPath
        {
            get { return _localCustomPath; }
            set { _localCustomPath = value; }
        }

        [DataMember]
        public string SharedPath
        {
            get { return _sharedPath; }
            set { _sharedPath = value; }
        }

        [DataMember]
        public bool WebService
        {
            get { return _webService; }
            set { _webService = value; }
        }

        [DataMember]
        public string DataSource
        {
            get
            {
                return _dataSource;
            }
            set { _dataSource = value; }
        }

        #endregion

        #region Overriden Equality Operators / Overrides
        /// <summary>
        /// Case-insensitive, culture-invariant match, so 'Prod' equals 'PROD'; a null
        /// ConnectionName throws NullReferenceException.
        /// </summary>
        public bool AreEqual(string connectionName)
        {
            return ConnectionName.Equals(connectionName, StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion
    }

    [Serializable]
    [DataContract(Namespace="")]
    public class AtlasUserConfig
    {
        #region Private Members

        private string _title;
        private List<DataConnection> _dataConnections;
        /// <summary>
        /// NonSerialized affects only binary serialization, but ReadOnly has no DataMember either,
        /// so DataContractSerializer also drops it and it reads back as false.
        /// </summary>
        [NonSerialized]
        private bool _readOnly;
        #endregion

        #region Constructors
        public AtlasUserConfig()
        {
            _dataConnections = new List<DataConnection>();
        }
        #endregion

        #region Public Properties
        [DataMember]
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        [DataMember]
        public List<DataConnection> DataConnections
        {
            get
            {
                // Recreates the list if it was set to null or left null by deserialization, so
                // callers can add to it without a null check.
                return _dataConnections ?? (_dataConnections = new List<DataConnection>());
            }
            set
            {
                _dataConnections = value;
            }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }
        #endregion
    }
}
