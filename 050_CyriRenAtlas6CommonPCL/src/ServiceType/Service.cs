using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.Client;

namespace CyriRen.Atlas6.Common.PCL.ServiceType
{
    /// <summary>
    /// Every concrete subtype exchanged through this contract must be listed as a KnownType, or the
    /// data contract serializer rejects it when the declared type is Service.
    /// </summary>
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    [KnownType(typeof(AxService))]
    [KnownType(typeof(CrmService))]
    [KnownType(typeof(DbService))]
    [KnownType(typeof(MobileService))]
    [KnownType(typeof(HubSpotService))]
    [KnownType(typeof(OlapService))]
    [KnownType(typeof(ODataService))]    
    public abstract class Service
    {
        /// <summary>
        /// Data contract deserialization does not run constructors, so ConnectionSettings is set
        /// here only for instances built in code.
        /// </summary>
        protected Service()
        {
            ConnectionSettings = new ConnectionSettings();    
        }

        /// <summary>
        /// Id of Service definition
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Name of the Service Definition
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        private string _instanceName;
        /// <summary>
        /// Name of service as registered on specific server.
        /// The placeholder "{SERVERSERVICEINSTANCE}" resolves to the name of the data platform.
        /// </summary>
        [DataMember]
        public string InstanceName { get {
           // Only an exact, case-sensitive match of the placeholder is replaced; null passes
           // through unchanged and the stored field keeps the placeholder.
           return ((_instanceName != null) &&  _instanceName.Equals("{SERVERSERVICEINSTANCE}")) ?
               DataPlatform.ToString() : _instanceName;
        } set { _instanceName = value; } }

        /// <summary>
        /// Port number on which the service will listen on the remote machine
        /// </summary>
        [DataMember]
        public int Port { get; set; }

        /// <summary>
        /// Flag indicates whether usage logging is required for this service
        /// </summary>
        [DataMember]
        public bool EnableLogging { get; set; }

        /// <summary>
        /// Flag indicates whether this service is eligible for upload
        /// </summary>
        [DataMember]
        public bool EnableUpload { get; set; }

        /// <summary>
        /// Data Platform that this service will operate on
        /// </summary>
        [DataMember]
        public DataPlatform DataPlatform { get; set; }

        /// <summary>
        /// Name of backend OLAP server is required.
        /// Connection to the server may required further information based
        /// on which data platform selected.
        /// </summary>
        [DataMember]
        public string BackendServerName { get; set; }

        /// <summary>
        /// For services that have the concept of a Domain or internally have a different domain
        /// A domain may be required for it to authenticate properly
        /// </summary>
        [DataMember]
        public string Domain { get; set; }
        /// <summary>
        ///  For services that have the concept of a username
        /// </summary>
        [DataMember]
        public string UserName { get; set; }
        /// <summary>
        ///  For services that have the concept of a password
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// License key generated for upload services if enabled
        /// </summary>
        [DataMember]
        public string LicenseKey { get; set; }
        /// <summary>
        /// Activated and LicenseError travel with the service so the licensing outcome can be read
        /// on the receiving side.
        /// </summary>
        [DataMember]
        public bool Activated { get; set; }
        [DataMember]
        public string LicenseError { get; set; }

        [DataMember]
        public Server Server { get; set; }

        /// <summary>
        /// Never initialised here, so UserGroups is null unless set or deserialized.
        /// </summary>
        [DataMember]
        public List<Guid> UserGroups { get; set; }

        /// <summary>
        /// Persisted settings for the connection
        /// </summary>
        [DataMember]
        public ConnectionSettings ConnectionSettings { get; set; }

        [DataMember]
        public bool AuthenticationRequired { get; set; }


        /// <summary>
        /// Subtypes override these flags to restrict the kinds of join offered for their service
        /// type.
        /// </summary>
        public virtual bool CanManualJoin
        {
            get
            {
                return true;
            }
        }

        // whether this service type allows manual(uploaded) join
        public virtual bool CanUploadManualJoin
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Flag indicates whether saving query as cache is allowed for service if enabled
        /// </summary>
        [DataMember]
        public bool SaveCache { get; set; }

        /// <summary>
        /// Compares the resolved InstanceName, ignoring case, so a placeholder name matches the
        /// data platform name; it throws if InstanceName is null.
        /// </summary>
        public bool AreEqual(string instanceName)
        {
            return InstanceName.Equals(instanceName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
