using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;

namespace CyriRen.Atlas6.ClientServiceLibrary
{
    /// <summary>
    ///     ServerServiceResilientProxy class
    /// </summary>
    public class ServerServiceResilientProxy :
        ResilientProxy<AtlasServerServiceClient, IAtlasServerService>, IAtlasServerService
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="logonCredential"> logonCredential object</param>
        /// <param name="service">Serice object</param>
        /// <param name="serverName">sever name</param>
        /// <param name="serverPort">server port</param>
        public ServerServiceResilientProxy(LogonCredential logonCredential, Service service, string serverName, int serverPort)
        {
            // The fields must be assigned before InitializeAtlasServerClient runs, because it
            // reads _service and throws if it is null.
            _logonCredential = logonCredential;
            _service = service;
            _serverName = serverName;
            _serverPort = serverPort;
            InitializeAtlasServerClient(logonCredential, _serverName, _serverPort);
        }

        /// <summary>
        ///     Handle faulted instance according to the service failure scenario.
        /// </summary>
        protected override void HandleFaultedInstance()
        {
            // The faulted client is closed and replaced by a new one. The new client uses the
            // credential, server and port captured at construction, not any credential later
            // passed to Logon.
            CloseProxy();
            InitializeAtlasServerClient(_logonCredential, _serverName, _serverPort);
            ShieldInstance();
        }

        /// <param name="clientSessionId">Client session id</param>
        public void MarkUserAsInvalid(Guid clientSessionId)
        {
            // This member and the following management and configuration members through
            // ClearCache are not forwarded by this proxy. Each one always throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        /// <returns>List of valid users</returns>
        public List<LicenseSession> GetValidUsers()
        {
            throw new NotSupportedException();
        }

        /// <returns>Service name</returns>
        public string GetServiceName()
        {
            throw new NotSupportedException();
        }

        /// <param name="serverName">Name of the server</param>
        /// <param name="port">Port number</param>
        public void SetManagementService(string serverName, int port)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///     update config
        /// </summary>
        /// <param name="config">Configuration object</param>
        public void UpdateConfig(IServiceConfig config)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///     Get current configuration object
        /// </summary>
        /// <returns>configuration object</returns>
        public IServiceConfig GetServerConfig()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///     Clear customized cache
        /// </summary>
        public void ClearCache()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///     Get Entity List
        /// </summary>
        /// <param name="sessionId">current session id</param>
        /// <returns>List of Entities</returns>
        public List<Entity> EntityList(Guid sessionId, bool refresh)
        {
            // From here on, each member passes its arguments unchanged to the current Proxy and
            // returns its result, with no retry or error handling of its own.
            return Proxy.EntityList(sessionId, refresh);
        }

        /// <summary>
        ///     Get Enum list
        /// </summary>
        /// <param name="sessionId">current session id</param>
        /// <returns>List of Entities</returns>
        public List<Entity> EnumList(Guid sessionId)
        {
            return Proxy.EnumList(sessionId);
        }

        /// <summary>
        ///     Extended Data Types List
        /// </summary>
        /// <param name="sessionId">current session id</param>
        /// <returns>List of Entities</returns>
        public List<Entity> ExtendedDataTypesList(Guid sessionId)
        {
            return Proxy.ExtendedDataTypesList(sessionId);
        }

        /// <summary>
        ///     Get table
        /// </summary>
        /// <param name="sessionId">Session id</param>
        /// <param name="tableName">table name</param>
        /// <returns>Entity</returns>
        public Entity Entity(Guid sessionId, string tableName, bool refresh)
        {
            return Proxy.Entity(sessionId, tableName, refresh);
        }

        /// <summary>
        ///     Get enum by enumId
        /// </summary>
        /// <param name="sessionId">current session id</param>
        /// <param name="enumId">Id of the enum</param>
        /// <returns>Entity</returns>
        public Entity Enum(Guid sessionId, int enumId)
        {
            return Proxy.Enum(sessionId, enumId);
        }

        /// <summary>
        ///     ExtendedDataType
        /// </summary>
        /// <param name="sessionId">current session id</param>
        /// <param name="edtId">Id of the extended data type</param>
        /// <returns>Entity</returns>
        public Entity ExtendedDataType(Guid sessionId, int edtId)
        {
            return Proxy.ExtendedDataType(sessionId, edtId);
        }

        /// <summary>
        ///     Get view
        /// </summary>
        /// <param name="sessionId">Session id</param>
        /// <param name="viewName">Name of the ciew</param>
        /// <returns>Entity</returns>
        public Entity View(Guid sessionId, string viewName, bool refresh)
        {
            return Proxy.View(sessionId, viewName, refresh);
        }

        /// <summary>
        ///     MainTable
        /// </summary>
        /// <param name="sessionId">current session id</param>
        /// <param name="tableName">Name of the table</param>
        /// <param name="fieldName">FieldName</param>
        /// <returns>Entity</returns>
        public Entity MainTable(Guid sessionId, string tableName, string fieldName)
        {
            return Proxy.MainTable(sessionId, tableName, fieldName);
        }

        /// <summary>
        ///     Get enum Id
        /// </summary>
        /// <param name="sessionId">current session id</param>
        /// <param name="enumName">name of the enum</param>
        /// <returns>Identifier</returns>
        public int EnumNameToId(Guid sessionId, string enumName)
        {
            return Proxy.EnumNameToId(sessionId, enumName);
        }

        /// <summary>
        ///     EnumValueNameToId
        /// </summary>
        /// <param name="sessionId">current session id</param>
        /// <param name="enumName">Name of the enum</param>
        /// <param name="enumValueName">Name of the enum value</param>
        /// <returns>Identifier</returns>
        public int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName)
        {
            return Proxy.EnumValueNameToId(sessionId, enumName, enumValueName);
        }

        /// <summary>
        ///     TypeNameToId
        /// </summary>
        /// <param name="sessionId">current session id</param>
        /// <param name="typeName">Name of the type</param>
        /// <returns>Identifier</returns>
        public int TypeNameToId(Guid sessionId, string typeName)
        {
            return Proxy.TypeNameToId(sessionId, typeName);
        }

        public Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria)
        {
            return Proxy.LabelSearch(sessionId, language, searchCriteria);
        }

        /// <summary>
        ///     Logging on to the service
        /// </summary>
        /// <param name="logonCredential">Logon Credential</param>
        /// <returns>Client session</returns>
        public Session Logon(LogonCredential logonCredential)
        {
            // Only Logon calls ShieldInstance before forwarding. The other forwarded members use
            // Proxy as it stands.
            ShieldInstance();
            return Proxy.Logon(logonCredential);
        }

        /// <summary>
        ///     Logoff from the service
        /// </summary>
        /// <param name="sessionId">current session id</param>
        /// <param name="updateManagementService">Flag for updating management service</param>
        public void Logoff(Guid sessionId, bool updateManagementService)
        {
            // Only CommunicationException is logged and swallowed, so the proxy is still closed
            // and cleared when the server cannot be reached. Any other exception skips the cleanup
            // below.
            try
            {
                Proxy.Logoff(sessionId, updateManagementService);
            }
            catch (CommunicationException ce)
            {
                AtlasEventLog.Write(ce);
            }

            CloseProxy();
            // Proxy stays null after logoff until InitializeAtlasServerClient builds a new client.
            Proxy = null;
        }

        public void LogoffService(Guid sessionId, Guid ServiceId)
        {
            // Same cleanup rule as Logoff: only CommunicationException is swallowed before the
            // proxy is closed and cleared.
            try
            {
                Proxy.LogoffService(sessionId, ServiceId);
            }
            catch (CommunicationException ce)
            {
                AtlasEventLog.Write(ce);
            }

            CloseProxy();
            Proxy = null;
        }

        /// <summary>
        ///     Labels by language
        /// </summary>
        /// <param name="sessionId">current session id</param>
        /// <param name="labelIdentifier">The list of Labels</param>
        /// <param name="language">The language</param>
        /// <returns>Dictionary</returns>
        public Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier, string language)
        {
            return Proxy.GetLabelsByLanguage(sessionId, labelIdentifier, language);
        }

        /// <summary>
        ///     Get Default Language Code
        /// </summary>
        /// <param name="sessionId">current session id</param>
        /// <returns>Default language code</returns>
        public string GetDefaultLanguageCode(Guid sessionId)
        {
            return Proxy.GetDefaultLanguageCode(sessionId);
        }

        public string CompanyDefaultGet(Guid sessionId)
        {
            return Proxy.CompanyDefaultGet(sessionId);
        }

        /// <summary>
        ///     Run query
        /// </summary>
        /// <param name="sessionId">current session id</param>
        /// <param name="query">Server Query</param>
        /// <returns>Query Reult</returns>
        public IQueryResult RunQuery(Guid sessionId, IServerQuery query)
        {
            return Proxy.RunQuery(sessionId, query);
        }

        #region Uploader

        /// <summary>
        ///     For uploading a single Query result
        /// </summary>
        /// <param name="sessionId">current session id</param>
        /// <param name="dataList">The list of data to upload</param>
        /// <returns>Transaction log</returns>
        public List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList)
        {
            return Proxy.UploadData(sessionId, dataList);
        }

        public string SharedDataPath()
        {
            return Proxy.SharedDataPath();
        }

        public IQueryResult GetDateInterval(Guid sessionId, string dataareaId)
        {
            return Proxy.GetDateInterval(sessionId, dataareaId);
        }

        public IQueryResult GetDateIntervalWithNewSystemDate(Guid sessionId, string dataareaId, DateTime systemDate)
        {
            return Proxy.GetDateIntervalWithNewSystemDate(sessionId, dataareaId, systemDate);
        }

        /// <summary>
        ///     Gets the Server's System Date.
        /// </summary>
        /// <param name="sessionId">Current Session Id</param>
        public DateTime GetSystemDate(Guid sessionId)
        {
            return Proxy.GetSystemDate(sessionId);
        }

        public void SetSystemDate(Guid sessionId, DateTime systemDate)
        {
            Proxy.SetSystemDate(sessionId, systemDate);
        }

        /// <summary>
        ///     Asks the server to save its cache.
        /// </summary>
        public void SaveServerCache()
        {
            Proxy.SaveServerCache();
        }

        /// <summary>
        ///     Get the data platform of the server
        /// </summary>
        /// <returns>Returns the data platform</returns>
        public DataPlatform GetDataPlatform()
        {
            return Proxy.GetDataPlatform();
        }

        #endregion

        #region private members

        /// <summary>
        ///     Initializatize atlas server client
        /// </summary>
        /// <param name="logonCredential"> logonCredential object</param>
        /// <param name="serverName">sever name</param>
        /// <param name="serverPort">server port</param>
        private void InitializeAtlasServerClient(LogonCredential logonCredential, string serverName, int serverPort)
        {
            if (_service == null)
            {
                throw new Exception("Connection settings has not been initialised. Unable to proceed.");
            }

            // InitializeServerBinding must return a NetTcpBinding. With as, any other type yields
            // null and the next line throws NullReferenceException.
            var binding = InitializeServerBinding() as NetTcpBinding;
            // Every size quota and timeout comes from the service's ConnectionSettings, so large
            // replies and slow calls are limited by those values.
            binding.MaxBufferPoolSize = _service.ConnectionSettings.MaxBufferPoolSize;
            binding.MaxReceivedMessageSize = _service.ConnectionSettings.MaxReceivedMessageSize;
            binding.MaxBufferSize = _service.ConnectionSettings.MaxBufferSize;
            binding.ReaderQuotas.MaxDepth = _service.ConnectionSettings.ReaderQuotasMaxDepth;
            binding.ReaderQuotas.MaxStringContentLength = _service.ConnectionSettings.ReaderQuotasMaxStringContentLength;
            binding.ReaderQuotas.MaxArrayLength = _service.ConnectionSettings.ReaderQuotasMaxArrayLength;
            binding.ReaderQuotas.MaxBytesPerRead = _service.ConnectionSettings.ReaderQuotasMaxBytesPerRead;
            binding.ReaderQuotas.MaxNameTableCharCount = _service.ConnectionSettings.ReaderQuotasMaxNameTableCharCount;
            binding.CloseTimeout = _service.ConnectionSettings.CloseTimeout;
            binding.OpenTimeout = _service.ConnectionSettings.OpenTimeout;
            binding.SendTimeout = _service.ConnectionSettings.SendTimeout;
            binding.ReceiveTimeout = _service.ConnectionSettings.ReceiveTimeout;

            var endpointAddress = new EndpointAddress(new Uri($"net.tcp://{serverName}:{serverPort}/AtlasServerService"),
                new SpnEndpointIdentity(""));
            Proxy = new AtlasServerServiceClient(binding, endpointAddress);
            // The channel authenticates with a Windows credential built from the logon user name,
            // password and domain.
            Proxy.ClientCredentials.Windows.ClientCredential = new NetworkCredential(logonCredential.UserName,
                logonCredential.Password, logonCredential.Domain);
            // This is applied after the client exists because it acts on the client's
            // ChannelFactory.
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(Proxy.ChannelFactory);
        }

        #endregion

        #region private members

        /// <summary>
        /// Kept so HandleFaultedInstance can rebuild the client with the same settings.
        /// </summary>
        private readonly LogonCredential _logonCredential;
        private readonly string _serverName;
        private readonly int _serverPort;
        private readonly Service _service;

        #endregion
    }
}
