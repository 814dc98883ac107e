/*
 * Holds the settings shared by every service configuration and moves them between four forms.
 * These are a string property dictionary read in the constructor, an INI section read and written
 * by IniRead and IniWrite, a Service object copied in through the ServiceBase setter, and the data
 * contract members that are serialized. Subclasses chain to the dictionary constructor and read
 * their own keys with the same Property*Get helpers. They override IniRead, IniWrite and the
 * abstract Service setter, calling the base first so the common keys and fields are handled before
 * their own. The Id, ConnectionSettings and Properties getters create a value on first use when
 * none is held, so callers never receive an empty Id or null settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.Common.ServiceConfig
{
    /// <summary>
    /// Members marked DataMember are serialized under this namespace. DataContractSerializer does
    /// not run constructors, so deserialized instances depend on the lazy getters below rather than
    /// on the constructor defaults.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/Atlas6")]
    public abstract class ServiceConfigBase : IServiceConfig
    {
        /// <summary>
        /// Format used by every AppendProperty overload: name, equals sign, quoted value and a
        /// trailing space, so results can be concatenated. For example, Port and 9605 give
        /// Port="9605" followed by a space.
        /// </summary>
        private const string ParameterFormat = "{0}=\"{1}\" ";
        /// <summary>
        /// Platform name used until a constructor or setter replaces it; the dictionary constructor
        /// overwrites it with the enum name passed in.
        /// </summary>
        private string _dataPlatform = "AX2009";

        /// <summary>
        /// Source for the Property*Get helpers. It is null when no dictionary was given, and
        /// Properties turns that into an empty dictionary.
        /// </summary>
        private IDictionary<string, string> _properties;
        private ConnectionSettings _connectionSettings;
        /// <summary>
        /// Guid.Empty here means no id has been assigned yet; the Id getter replaces it with a new
        /// GUID on first read.
        /// </summary>
        private Guid _id = Guid.Empty;

        /// <summary>
        /// Sets the starting values that the dictionary constructor builds on: empty server and
        /// service paths, fresh connection settings and SaveCache on.
        /// </summary>
        protected ServiceConfigBase()
        {
            ServerPath = string.Empty;
            ServicePath = string.Empty;
            ConnectionSettings = new ConnectionSettings();
            SaveCache = true;
        }

        /// <summary>
        /// Runs the parameterless constructor first, then fills the common fields from the
        /// dictionary. Missing keys give null strings, false booleans and Guid.Empty for Id, so an
        /// Id is generated on first read. SaveCache ends up false here unless the dictionary holds
        /// a true value, replacing the true set by this().
        /// </summary>
        protected ServiceConfigBase(IDictionary<string, string> properties, DataPlatform dataPlatform) : this()
        {
            // Must be stored before the Property*Get calls below, because they all read through
            // Properties.
            _properties = properties;
            DataPlatform = dataPlatform.ToString();
            Id                            = PropertyGuidGet("Id");
            InstanceName                  = PropertyStringGet("InstanceName");
            LabelPath                     = PropertyStringGet("LabelPath");
            LicensingServerName            = PropertyStringGet("LicensingServerName");
            LicensingServerPort            = PropertyStringGet("LicensingServerPort");
            LoggingEnabled                = PropertyBoolGet("LoggingEnabled");
            ServerName                    = PropertyStringGet("ServerName");
            ServicePort                   = PropertyStringGet("ServicePort");
            UploadEnabled                 = PropertyBoolGet("UploadEnabled");            
            AuthenticationRequired        = PropertyBoolGet("AuthenticationRequired");            
            SaveCache                     = PropertyBoolGet("SaveCache");            
        }

        [DataMember]
        public Guid Id
        {
            get
            {
                // Reading an unset id generates and stores a new GUID, so the first read fixes the
                // id for this instance. Assigning Guid.Empty later makes the next read generate a
                // different one.
                if (_id.Equals(Guid.Empty))
                {
                    return _id = Guid.NewGuid();
                }
                return _id;
            }
            set
            {
                _id = value;
            } 
        }

        [DataMember]
        public string ServerName { get; set; }

        [DataMember]
        public string ServerPath { get; set; }

        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public string LicensingServerName { get; set; }

        [DataMember]
        public string LicensingServerPort { get; set; }

        [DataMember]
        public bool LoggingEnabled { get; set; }

        [DataMember]
        public bool UploadEnabled { get; set; }

        [DataMember]
        public string LogPath { get; set; }

        [DataMember]
        public string LabelPath { get; set; }

        [DataMember]
        public string ServicePath { get; set; }

        [DataMember]
        public string ServicePort { get; set; }

        [DataMember]
        public bool AuthenticationRequired { get; set; }

        [DataMember]
        public bool SaveCache { get; set; }

        [DataMember]
        public string DataPlatform
        {
            get
            {
                // An empty stored name reads back as Ax2009. Any other value, such as the enum
                // names set by the constructor and ServiceBase, is returned unchanged.
                return _dataPlatform.Length.Equals(0) ? "Ax2009"  : _dataPlatform;
            }
            set
            {
                _dataPlatform = value;
            }
        }

        [DataMember]
        public ConnectionSettings ConnectionSettings
        {
            get
            {
                // Creates settings on demand if the field is null, for example after the setter
                // was given null. This lets IniRead assign members such as CloseTimeout without a
                // null check.
                return _connectionSettings ?? (_connectionSettings = new ConnectionSettings());
            }
            set
            {
                _connectionSettings = value;
            }
        }

        /// <summary>
        /// Loads the common keys and the connection settings from one INI section. Missing keys
        /// fall back to the defaults given here: the machine name for LicensingServerName and
        /// ServerName, 9605 for LicensingServerPort, false for logging and upload, and true for
        /// AuthenticationRequired and SaveCache. ServerPath, ServicePath and LogPath keep whatever
        /// value they already hold.
        /// </summary>
        public virtual void IniRead(AtlasSetupIni iniFile, string section)
        {
            // Guid.Parse throws if the text read is not a GUID, so the section must hold a valid
            // Id before IniRead is called.
            Id = Guid.Parse(iniFile.IniReadValue(section, "Id"));
            InstanceName = iniFile.IniReadValue(section, "InstanceName");
            LabelPath = iniFile.IniReadValue(section, "LabelPath");
            LicensingServerName = iniFile.IniReadValue(section, "LicensingServerName", Environment.MachineName);
            LicensingServerPort = iniFile.IniReadValue(section, "LicensingServerPort", "9605");
            LoggingEnabled = iniFile.IniReadBoolValue(section, "LoggingEnabled", false);
            ServerName = iniFile.IniReadValue(section, "ServerName", Environment.MachineName);
            ServicePort = iniFile.IniReadValue(section, "ServicePort");
            UploadEnabled = iniFile.IniReadBoolValue(section, "UploadEnabled", false);
            AuthenticationRequired = iniFile.IniReadBoolValue(section, "AuthenticationRequired", true);
            SaveCache = iniFile.IniReadBoolValue(section, "SaveCache", true);
            // Each connection setting is read with its own ConnectionSettings default. A section
            // that lacks the key, as IniWrite leaves it for values equal to the default, therefore
            // restores that default.
            ConnectionSettings.CloseTimeout                = iniFile.IniReadTimeSpanValue(section, "CloseTimeout",                ConnectionSettings.DefaultCloseTimeout);
            ConnectionSettings.OpenTimeout                 = iniFile.IniReadTimeSpanValue(section, "OpenTimeout",                 ConnectionSettings.DefaultOpenTimeout);
            ConnectionSettings.SendTimeout                 = iniFile.IniReadTimeSpanValue(section, "SendTimeout",                 ConnectionSettings.DefaultSendTimeout);
            ConnectionSettings.ReceiveTimeout              = iniFile.IniReadTimeSpanValue(section, "ReceiveTimeout",              ConnectionSettings.DefaultReceiveTimeout);
            ConnectionSettings.UploadTimeout               = iniFile.IniReadTimeSpanValue(section, "UploadTimeout",               ConnectionSettings.DefaultUploadTimeout);
            ConnectionSettings.MaxBufferPoolSize           = iniFile.IniReadLongValue(section, "MaxBufferPoolSize",               ConnectionSettings.DefaultMaxBufferPoolSize);
            ConnectionSettings.MaxBufferSize               = iniFile.IniReadIntValue(section, "MaxBufferSize",                    ConnectionSettings.DefaultMaxBufferSize);
            ConnectionSettings.MaxReceivedMessageSize      = iniFile.IniReadLongValue(section, "MaxReceivedMessageSize",          ConnectionSettings.DefaultMaxReceivedMessageSize);
            ConnectionSettings.ReaderQuotasMaxDepth        = iniFile.IniReadIntValue(section, "ReaderQuotasMaxDepth",             ConnectionSettings.DefaultReaderQuotasMaxDepth);
            ConnectionSettings.ReaderQuotasMaxStringContentLength = iniFile.IniReadIntValue(section, "ReaderQuotasMaxStringContentLength", ConnectionSettings.DefaultReaderQuotasMaxStringContentLength);
            ConnectionSettings.ReaderQuotasMaxArrayLength        = iniFile.IniReadIntValue(section, "ReaderQuotasMaxArrayLength",        ConnectionSettings.DefaultReaderQuotasMaxArrayLength);
            ConnectionSettings.ReaderQuotasMaxBytesPerRead     = iniFile.IniReadIntValue(section, "ReaderQuotasMaxBytesPerRead",      ConnectionSettings.DefaultReaderQuotasMaxBytesPerRead);
            ConnectionSettings.ReaderQuotasMaxNameTableCharCount = iniFile.IniReadIntValue(section, "ReaderQuotasMaxNameTableCharCount",  ConnectionSettings.DefaultReaderQuotasMaxNameTableCharCount);
        }

        /// <summary>
        /// Writes the common keys, then only those connection settings that differ from their
        /// defaults, so IniRead restores the rest from the same defaults. Booleans are stored with
        /// bool.ToString, giving True or False. Subclasses call this first and append their own
        /// keys to the same section.
        /// </summary>
        public virtual void IniWrite(AtlasSetupIni iniFile, string section)
        {
            // Written from the getter, so an empty stored name is saved as Ax2009.
            iniFile.IniWriteValue(section, "DataPlatform", DataPlatform);
            iniFile.IniWriteValue(section, "Id", Id.ToString());
            iniFile.IniWriteValue(section, "InstanceName", InstanceName);
            iniFile.IniWriteValue(section, "LabelPath", LabelPath);
            iniFile.IniWriteValue(section, "LicensingServerName", LicensingServerName);
            iniFile.IniWriteValue(section, "LicensingServerPort", LicensingServerPort);
            iniFile.IniWriteValue(section, "LoggingEnabled", LoggingEnabled.ToString());
            iniFile.IniWriteValue(section, "ServerName", ServerName);
            iniFile.IniWriteValue(section, "ServicePort", ServicePort);
            iniFile.IniWriteValue(section, "UploadEnabled", UploadEnabled.ToString());            
            iniFile.IniWriteValue(section, "AuthenticationRequired", AuthenticationRequired.ToString());            
            iniFile.IniWriteValue(section, "SaveCache", SaveCache.ToString());            
             // Each block below compares one setting with its ConnectionSettings default and skips
             // the key when they are equal. For example, an OpenTimeout left at DefaultOpenTimeout
             // writes nothing.
             if (!ConnectionSettings.CloseTimeout.Equals(ConnectionSettings.DefaultCloseTimeout))
            {
                iniFile.IniWriteValue(section, "CloseTimeout", ConnectionSettings.CloseTimeout);
            }
            
            if (!ConnectionSettings.OpenTimeout.Equals(ConnectionSettings.DefaultOpenTimeout))
            {
                iniFile.IniWriteValue(section, "OpenTimeout", ConnectionSettings.OpenTimeout);
            }
            
            if (!ConnectionSettings.SendTimeout.Equals(ConnectionSettings.DefaultSendTimeout))
            {
                iniFile.IniWriteValue(section, "SendTimeout", ConnectionSettings.SendTimeout);
            }
            
            if (!ConnectionSettings.ReceiveTimeout.Equals(ConnectionSettings.DefaultReceiveTimeout))
            {
                iniFile.IniWriteValue(section, "ReceiveTimeout", ConnectionSettings.ReceiveTimeout);
            }
            
            if (!ConnectionSettings.UploadTimeout.Equals(ConnectionSettings.DefaultUploadTimeout))
            {
                iniFile.IniWriteValue(section, "UploadTimeout", ConnectionSettings.UploadTimeout);
            }
            
            if (!ConnectionSettings.MaxBufferPoolSize.Equals(ConnectionSettings.DefaultMaxBufferPoolSize))
            {
                iniFile.IniWriteValue(section, "MaxBufferPoolSize", ConnectionSettings.MaxBufferPoolSize);
            }
            
            if (!ConnectionSettings.MaxBufferSize.Equals(ConnectionSettings.DefaultMaxBufferSize))
            {
                iniFile.IniWriteValue(section, "MaxBufferSize", ConnectionSettings.MaxBufferSize);
            }
            
            if (!ConnectionSettings.MaxReceivedMessageSize.Equals(ConnectionSettings.DefaultMaxReceivedMessageSize))
            {
                iniFile.IniWriteValue(section, "MaxReceivedMessageSize", ConnectionSettings.MaxReceivedMessageSize);
            }
            
            if (!ConnectionSettings.ReaderQuotasMaxDepth.Equals(ConnectionSettings.DefaultReaderQuotasMaxDepth))
            {
                iniFile.IniWriteValue(section, "ReaderQuotasMaxDepth", ConnectionSettings.ReaderQuotasMaxDepth);
            }
            
            if (!ConnectionSettings.ReaderQuotasMaxStringContentLength.Equals(ConnectionSettings.DefaultReaderQuotasMaxStringContentLength))
            {
                iniFile.IniWriteValue(section, "ReaderQuotasMaxStringContentLength", ConnectionSettings.ReaderQuotasMaxStringContentLength);
            }
            
            if (!ConnectionSettings.ReaderQuotasMaxArrayLength.Equals(ConnectionSettings.DefaultReaderQuotasMaxArrayLength))
            {
                iniFile.IniWriteValue(section, "ReaderQuotasMaxArrayLength", ConnectionSettings.ReaderQuotasMaxArrayLength);
            }
            
            if (!ConnectionSettings.ReaderQuotasMaxBytesPerRead.Equals(ConnectionSettings.DefaultReaderQuotasMaxBytesPerRead))
            {
                iniFile.IniWriteValue(section, "ReaderQuotasMaxBytesPerRead", ConnectionSettings.ReaderQuotasMaxBytesPerRead);
            }
            
            if (!ConnectionSettings.ReaderQuotasMaxNameTableCharCount.Equals(ConnectionSettings.DefaultReaderQuotasMaxNameTableCharCount))
            {
                iniFile.IniWriteValue(section, "ReaderQuotasMaxNameTableCharCount", ConnectionSettings.ReaderQuotasMaxNameTableCharCount);
            }
        }

        /// <summary>
        /// Copies the shared fields from a Service object; each subclass Service setter assigns
        /// this first and then adds its own fields. Fields not assigned here, such as LabelPath and
        /// the licensing settings, keep their current values.
        /// </summary>
        protected Atlas6.Common.PCL.ServiceType.Service ServiceBase
        {
            set
            {
                AuthenticationRequired = value.AuthenticationRequired;
                DataPlatform = value.DataPlatform.ToString();
                Id = value.Id;
                InstanceName = value.InstanceName;
                LoggingEnabled = value.EnableLogging;
                // value.Server must be non-null, because both ServerName and ServerPath are read
                // from it.
                ServerName = value.Server.ServerName;
                ServerPath = value.Server.AtlasPath;
                // The service path is derived rather than copied: the current Atlas path, a Server
                // folder and the instance name. An instance named Sales therefore maps to
                // Server\Sales under AtlasCommon.CurrentPath().
                ServicePath = Path.Combine(AtlasCommon.CurrentPath(), "Server", value.InstanceName);
                ServicePort = value.Port.ToString();
                UploadEnabled = value.EnableUpload;
                SaveCache = value.SaveCache;
            }
        }

        /// <summary>
        /// Treats a null dictionary as empty and keeps that empty dictionary for later calls, so
        /// the helpers below never dereference null.
        /// </summary>
        private IDictionary<string, string> Properties
        {
            get
            {
                return _properties ?? (_properties = new Dictionary<string, string>());
            }
        }

        /// <summary>
        /// Returns an empty string for a null or empty value so optional properties drop out of a
        /// concatenated parameter list; otherwise formats with ParameterFormat.
        /// </summary>
        protected static string AppendProperty(string propertyName, string propertyValue)
        {
            return string.IsNullOrEmpty(propertyValue) ? string.Empty : string.Format(ParameterFormat, propertyName, propertyValue);
        }

        /// <summary>
        /// Only true is emitted, as Name="True" with a trailing space; false yields an empty
        /// string.
        /// </summary>
        protected static string AppendProperty(string propertyName, bool propertyValue)
        {
            return propertyValue.Equals(false) ? string.Empty : string.Format(ParameterFormat, propertyName, propertyValue);
        }

        /// <summary>
        /// An absent date gives an empty string. A present one uses DateTime's default string form
        /// for the current culture.
        /// </summary>
        protected static string AppendProperty(string propertyName, DateTime? propertyValue)
        {
            return !propertyValue.HasValue ? string.Empty : string.Format(ParameterFormat, propertyName, propertyValue.Value);
        }

        /// <summary>
        /// An absent int gives an empty string; Size and 500 give Size="500" with a trailing space.
        /// </summary>
        protected static string AppendProperty(string propertyName, int? propertyValue)
        {
            return !propertyValue.HasValue ? string.Empty : string.Format(ParameterFormat, propertyName, propertyValue.Value);
        }

        /// <summary>
        /// Returns the stored text as is, or null when the key is absent.
        /// </summary>
        protected string PropertyStringGet(string propertyName)
        {
            return Properties.ContainsKey(propertyName)
                       ? Properties[propertyName]
                       : null;
        }

        /// <summary>
        /// Null when the key is absent or its text does not parse under DateTime.TryParse, which
        /// uses the current culture. The caller cannot tell these two cases apart.
        /// </summary>
        protected DateTime? PropertyDateTimeNullableGet(string propertyName)
        {
            DateTime? value = null;
            DateTime temp;
            if (Properties.ContainsKey(propertyName) && DateTime.TryParse(Properties[propertyName], out temp))
            {
                value = temp;
            }

            return value;
        }

        /// <summary>
        /// Null when the key is absent or the text is not an int, such as 12.5 or a number beyond
        /// int range; 42 yields 42.
        /// </summary>
        protected int? PropertyIntNullableGet(string propertyName)
        {
            int? value = null;
            int temp;
            if (Properties.ContainsKey(propertyName) && int.TryParse(Properties[propertyName], out temp))
            {
                value = temp;
            }

            return value;
        }

        /// <summary>
        /// True only when the key exists and bool.TryParse reads it as true, which it does
        /// case-insensitively. Missing, unparsable and false values all give false.
        /// </summary>
        protected bool PropertyBoolGet(string propertyName)
        {
            bool value;
            return Properties.ContainsKey(propertyName) && bool.TryParse(Properties[propertyName], out value) && value;
        }

        /// <summary>
        /// Guid.Empty when the key is absent or unparsable; the Id getter then replaces that with a
        /// new GUID.
        /// </summary>
        protected Guid PropertyGuidGet(string propertyName)
        {
            Guid value;
            return Properties.ContainsKey(propertyName) && Guid.TryParse(Properties[propertyName], out value) ? value : Guid.Empty;
        }

        /// <summary>
        /// Each subclass implements this by passing the value to ServiceBase, then casting it to
        /// its own service type for the extra fields.
        /// </summary>
        public abstract Service Service { set; }
    }
}
