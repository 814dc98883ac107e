/*
 * Holds the client's connection settings and converts them to and from XML with XmlSerializer.
 * Load reads them from a stream and Save writes them to a file. The serializer builds each object
 * through its parameterless constructor before applying the elements it finds, so any element
 * missing from the XML keeps its constructor default. Timeouts and sizes reach the XML only
 * through string proxy properties that write with ToString and read back with Parse, and the
 * serializer skips the typed properties and the Servers map. ConnectionString builds a service
 * address from a named entry in Servers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CyriRen.Atlas40.AtlasCommonClient
{
    [Serializable]
    public class AtlasClientSettings
    {
        /// <summary>
        /// A new instance, and one loaded from XML that has no ConnectionSettings element, starts
        /// with a non-null ConnectionSettings.
        /// </summary>
        public AtlasClientSettings()
        {
            ConnectionSettings = new AtlasConnectionSettings();
        }

        /// <summary>
        /// Gets or sets connection settings
        /// </summary>
        public AtlasConnectionSettings ConnectionSettings { get; set; }

        /// <summary>
        /// Loads settings from stream
        /// </summary>
        /// <param name="stream">Stream from where settings is to be loaded</param>
        /// <returns>Settings</returns>
        public static AtlasClientSettings Load(Stream stream)
        {
            // Any exception is caught and reported as null, so callers must check the result. That
            // includes a malformed document or a proxy setter whose Parse rejects its text.
            try
            {
                XmlSerializer xml = new XmlSerializer(typeof(AtlasClientSettings));
                return xml.Deserialize(stream) as AtlasClientSettings;
            }
            catch { return null; }
        }

        /// <summary>
        /// Saves settings to file
        /// </summary>
        /// <param name="fileName">File name into which settings is to be saved</param>
        public void Save(string fileName)
        {
            // File.Create truncates an existing file. Unlike Load, any I/O or serialization
            // exception here reaches the caller, and the using block closes the file either way.
            using (Stream fs = File.Create(fileName))
            {
                XmlSerializer xml = new XmlSerializer(typeof(AtlasClientSettings));
                xml.Serialize(fs, this);
            }
        }
    }

    /// <summary>
    /// Client settings for service connection
    /// </summary>
    [Serializable]
    public class AtlasConnectionSettings
    {
        /// <summary>
        /// These defaults apply before any XML is read. The receive timeout is 23 hours 59 minutes,
        /// the other three timeouts are 5 minutes, and every size and reader quota is 104857600,
        /// which is 100 × 1024 × 1024.
        /// </summary>
        public AtlasConnectionSettings()
        {
                ReceiveTimeout = new TimeSpan(23, 59, 0);
                SendTimeout = new TimeSpan(0, 5, 0);
                OpenTimeout = new TimeSpan(0, 5, 0);
                CloseTimeout = new TimeSpan(0, 5, 0);
                MaxBufferPoolSize = 104857600L;
                MaxBufferSize = 104857600;
                MaxReceivedMessageSize = 104857600L;
                ReaderQuotasMaxDepth = 104857600;
                ReaderQuotasMaxStringContentLength = 104857600;
                ReaderQuotasMaxArrayLength = 104857600;
                ReaderQuotasMaxBytesPerRead = 104857600;
                ReaderQuotasMaxNameTableCharCount = 104857600; 
        }

        /// <summary>
        /// Gets or sets list of available server connections that should be
        /// used by client
        /// </summary>
        [XmlIgnore]
        public IDictionary<string, ConnectionSettingsServer> Servers { get; set; }

        public string ConnectionString(string name)
        {
            var conString = string.Empty;
            if (Servers != null && Servers.ContainsKey(name))
            {
                var server = Servers[name];
                var provider = server.IsWebService ? @"http://" : @"net.tcp://";
                var port = string.IsNullOrEmpty(server.Port) ? string.Empty : string.Format(":{0}", server.Port);
                conString = string.Format("{0}{1}{2}/AtlasServerService", provider, server.ServerName, port);
            }
            return conString;
        }
        #region WCF settings

        /// <summary>
        /// These typed values are excluded from XML and are saved through the matching Xml-prefixed
        /// string properties below. A new setting needs both halves to be persisted.
        /// </summary>
        [XmlIgnore]
        public TimeSpan CloseTimeout { get; set; }
        [XmlIgnore]
        public TimeSpan OpenTimeout { get; set; }
        [XmlIgnore]
        public TimeSpan SendTimeout { get; set; }
        [XmlIgnore]
        public TimeSpan ReceiveTimeout { get; set; }
        [XmlIgnore]
        public long MaxBufferPoolSize { get; set; }
        [XmlIgnore]
        public int MaxBufferSize { get; set; }
        [XmlIgnore]
        public long MaxReceivedMessageSize { get; set; }
        [XmlIgnore]
        public int ReaderQuotasMaxDepth { get; set; }
        [XmlIgnore]
        public int ReaderQuotasMaxStringContentLength { get; set; }
        [XmlIgnore]
        public int ReaderQuotasMaxArrayLength { get; set; }
        [XmlIgnore]
        public int ReaderQuotasMaxBytesPerRead { get; set; }
        [XmlIgnore]
        public int ReaderQuotasMaxNameTableCharCount { get; set; }
        #endregion

        #region Xml WCF settings
        /// <summary>
        /// TimeSpan.ToString writes text such as 00:05:00 for five minutes, which TimeSpan.Parse
        /// reads back. Text that Parse rejects throws, and Load turns that into a null result.
        /// </summary>
        [XmlElement("CloseTimeout")]
        public string XmlCloseTimeout
        {
            get
            {
                return CloseTimeout.ToString();
            }
            set
            {
                CloseTimeout = TimeSpan.Parse(value);
            }
        }

        [XmlElement("OpenTimeout")]
        public string XmlOpenTimeout
        {
            get
            {
                return OpenTimeout.ToString();
            }
            set
            {
                OpenTimeout = TimeSpan.Parse(value);
            }
        }

        [XmlElement("SendTimeout")]
        public string XmlSendTimeout
        {
            get
            {
                return SendTimeout.ToString();
            }
            set
            {
                SendTimeout = TimeSpan.Parse(value);
            }
        }

        [XmlElement("ReceiveTimeout")]
        public string XmlReceiveTimeout
        {
            get
            {
                return ReceiveTimeout.ToString();
            }
            set
            {
                ReceiveTimeout = TimeSpan.Parse(value);
            }
        }

        /// <summary>
        /// The numeric proxies round-trip through ToString and long.Parse or int.Parse. Non-numeric
        /// text, or a value outside the target type's range, throws during deserialization.
        /// </summary>
        [XmlElement("MaxBufferPoolSize")]
        public string XmlMaxBufferPoolSize
        {
            get
            {
                return MaxBufferPoolSize.ToString();
            }
            set
            {
                MaxBufferPoolSize = long.Parse(value);
            }
        }

        [XmlElement("MaxBufferSize")]
        public string XmlMaxBufferSize
        {
            get
            {
                return MaxBufferSize.ToString();
            }
            set
            {
                MaxBufferSize = int.Parse(value);
            }
        }

        [XmlElement("MaxReceivedMessageSize")]
        public string XmlMaxReceivedMessageSize
        {
            get
            {
                return MaxReceivedMessageSize.ToString();
            }
            set
            {
                MaxReceivedMessageSize = long.Parse(value);
            }
        }

        [XmlElement("ReaderQuotasMaxDepth")]
        public string XmlReaderQuotasMaxDepth
        {
            get
            {
                return ReaderQuotasMaxDepth.ToString();
            }
            set
            {
                ReaderQuotasMaxDepth = int.Parse(value);
            }
        }

        [XmlElement("ReaderQuotasMaxStringContentLength")]
        public string XmlReaderQuotasMaxStringContentLength
        {
            get
            {
                return ReaderQuotasMaxStringContentLength.ToString();
            }
            set
            {
                ReaderQuotasMaxStringContentLength = int.Parse(value);
            }
        }

        [XmlElement("ReaderQuotasMaxArrayLength")]
        public string XmlReaderQuotasMaxArrayLength
        {
            get
            {
                return ReaderQuotasMaxArrayLength.ToString();
            }
            set
            {
                ReaderQuotasMaxArrayLength = int.Parse(value);
            }
        }

        [XmlElement("ReaderQuotasMaxBytesPerRead")]
        public string XmlReaderQuotasMaxBytesPerRead
        {
            get
            {
                return ReaderQuotasMaxBytesPerRead.ToString();
            }
            set
            {
                ReaderQuotasMaxBytesPerRead = int.Parse(value);
            }
        }

        [XmlElement("ReaderQuotasMaxNameTableCharCount")]
        public string XmlReaderQuotasMaxNameTableCharCount
        {
            get
            {
                return ReaderQuotasMaxNameTableCharCount.ToString();
            }
            set
            {
                ReaderQuotasMaxNameTableCharCount = int.Parse(value);
            }
        }
        #endregion
    }

    public class ConnectionSettingsServer
    {
        public string Name { get; set; }
        public string ServerName { get; set; }
        public string Port { get; set; }
        public bool IsWebService { get; set; }
    }
}
