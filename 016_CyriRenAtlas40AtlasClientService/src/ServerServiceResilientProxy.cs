/*
 * Wraps a WCF client for the Atlas server service so that a faulted connection is replaced by a
 * new one built from the same settings and credentials. InitializeAtlasServerClient builds the
 * client for the named server, choosing an HTTP or TCP binding, applying quotas and timeouts, and
 * swapping each operation's serializer behavior. ShieldInstance hooks the channel's Faulted event
 * to HandleFaultedInstance, which closes the old client, builds a new one and hooks it again. Most
 * contract members forward straight to the current client. DataServiceConnection groups a proxy
 * with its session and company data, UploadUtility checks uploaded values against lookup tables,
 * and IClientQueryRule describes rules applied to queries.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using CyriRen.Atlas40.AtlasContracts.Contract;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Type;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasContracts.Proxy;
using System.Security.Permissions;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using Perceiveit.Data;
using CyriRen.Atlas40.AtlasCommonClient;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Runtime.CompilerServices;

namespace CyriRen.Atlas40.AtlasClientServiceLibrary {
	/// <summary>
	/// Signal has an empty body, so calling it has no effect.
	/// </summary>
	public class ServerCallback {
		public void Signal()
		{
		}
	}
    /// <summary>
    /// Holds what one named connection needs together: the proxy, the client session, a company map
    /// and a time span, all assigned by callers except the name.
    /// </summary>
    public class DataServiceConnection {
        private String _name;
        private ServerServiceResilientProxy _serverService;
        private ClientSession _clientSession;
        /// <summary>
        /// Created empty in the constructor and exposed without a setter, so callers change its
        /// contents but never replace the dictionary.
        /// </summary>
        private Dictionary<string, List<string>> _companyList;
        /// <summary>
        /// Stays TimeSpan.Zero until a caller sets InitialTimeSpan.
        /// </summary>
        private TimeSpan _initialTimeSpan;

        public DataServiceConnection(String name) {
            _name = name;
            _companyList = new Dictionary<string, List<string>>();
        }

        public ServerServiceResilientProxy ServerService {
            get { return _serverService; }
            set { _serverService = value; }
        }

        public ClientSession ClientSession {
            get { return _clientSession; }
            set { _clientSession = value; }
        }

        public Dictionary<string, List<string>> CompanyList {
            get { return _companyList; }
        }

        public string Name {
            get { return _name; }
        }

        public TimeSpan InitialTimeSpan {
            get { return _initialTimeSpan; }
            set { _initialTimeSpan = value; }
        }
    }

    //This class serves as a proxy to handle bad connections
    public class ServerServiceResilientProxy : ResilientProxy, IAtlasServerService {
        /// <summary>
        /// Used as the key into the connection settings' Servers and ConnectionString lookups every
        /// time a client is built.
        /// </summary>
        private string _connectionName;
        /// <summary>
        /// Replaced on each rebuild, so any code holding the old reference keeps talking to the
        /// closed client.
        /// </summary>
        private AtlasServerServiceClient _server;
        /// <summary>
        /// The credentials are kept so that HandleFaultedInstance can rebuild the client under the
        /// same Windows identity.
        /// </summary>
        private readonly string _username;
        private readonly string _domain;
        private readonly string _password;
        private readonly AtlasConnectionSettings _connectionSettings;

        /// <summary>
        /// Create an instance of ServerServiceResilientProxy to enable resilience connection between the client and the server
        /// </summary>
        /// <param name="username">username for the connection</param> 
        /// <param name="domain">domain for the connection</param> 
        /// <param name="password">password for the connection</param> 
        /// <param name="connectionSettings">Connection settings for the server</param>
        /// <param name="connectionName">Name of connection to break to</param>
        public ServerServiceResilientProxy(string username, string domain, string password, AtlasConnectionSettings connectionSettings, string connectionName) {
            // The name and settings must be stored before InitializeAtlasServerClient runs,
            // because it reads both.
            _connectionName = connectionName;
            _username = username;
            _domain = domain;
            _password = password;
            _connectionSettings = connectionSettings;

            // Initialize AtlasServerService Web service client interface
            InitializeAtlasServerClient(_username, _domain, _password);
        }

        #region Instance
        /// <summary>
        /// Subscribes to the channel's Faulted event so that a fault rebuilds the client without
        /// waiting for a caller to notice.
        /// </summary>
        private void ShieldInstance (AtlasServerServiceClient server) {
            _server = server;

            // The lambda ignores sender and arguments, so every fault leads to the same full
            // rebuild of _server.
            _server.InnerChannel.Faulted += (f, g) => HandleFaultedInstance();
        }

        /// <summary>
        /// Closes the current client, builds a new one into _server, then hooks the new channel;
        /// without the last step a second fault would not trigger another rebuild.
        /// </summary>
        private void HandleFaultedInstance () {
            CloseProxy(_server);
            
            //reinstate the server
            InitializeAtlasServerClient(_username, _domain, _password);

            ShieldInstance(_server);
        }

        /// <summary>
        /// Only this getter checks the client state before use; the contract members below call
        /// _server directly and rely on the Faulted hook instead.
        /// </summary>
        public AtlasServerServiceClient Instance {
            get {
                // Closing and Closed are treated like Faulted, so a client that was shut down is
                // rebuilt on access, while Created and Opened clients are returned as they are.
                if (_server.State == CommunicationState.Faulted || _server.State == CommunicationState.Closed || _server.State == CommunicationState.Closing) {
                    HandleFaultedInstance();
                }

                return _server;
            }
        }
        #endregion

        public string ConnectionName {
            get { return _connectionName; }
        }

		/// <summary>
		/// Each forwarding member passes its arguments unchanged to the current client and returns
		/// its result, so WCF exceptions reach the caller.
		/// </summary>
		public bool IsServerBasedLicensing()
		{
			return _server.IsServerBasedLicensing();
		}

        public License ActivateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword, ConcurrentLicenseType concurrentLicenseType, Guid clientSessionId)
        {
            return _server.ActivateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, concurrentLicenseType, clientSessionId);
        }

        public bool LicenseExist(String userName)
        {
                return _server.LicenseExist(userName);
        }

        public License ValidateLicense(License licenseDetails, String userName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
        {
            return _server.ValidateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, clientSessionId);
        }

        /// <summary>
        /// These contract members are not offered through this client-side proxy and throw
        /// NotSupportedException whenever they are called.
        /// </summary>
        public void MarkUserAsInvalid(Guid clientSessionId)
        {
            throw new NotSupportedException();
        }

        public List<LicenseSession> GetValidUsers()
        {
            throw new NotSupportedException();
        }

        public List<Aot> AotTableList(Guid sessionId) {
            return _server.AotTableList(sessionId);
        }

        public List<Aot> AotEnumList(Guid sessionId) {
            return _server.AotEnumList(sessionId);
        }

        public List<Aot> AotExtendedDataTypesList(Guid sessionId) {
            return _server.AotExtendedDataTypesList(sessionId);
        }

        public Aot AotTable(Guid sessionId, string tableName, bool refresh) {
            return _server.AotTable(sessionId, tableName, refresh);
        }

        public Aot AotEnum(Guid sessionId, int enumId) {
            return _server.AotEnum(sessionId, enumId);
        }

        public Aot AotExtendedDataType(Guid sessionId, int edtId) {
            return _server.AotExtendedDataType(sessionId, edtId);
        }

        public Aot AotView(Guid sessionId, string viewName, bool refresh) {
            return _server.AotView(sessionId, viewName, refresh);
        }

        public Aot AotMainTable(Guid sessionId, string tableName, string fieldName) {
            return _server.AotMainTable(sessionId, tableName, fieldName);
        }

        public List<Aot> AotDisplayMenuItemsList(Guid sessionId) {
            return _server.AotDisplayMenuItemsList(sessionId);
        }

        public Aot AotDisplayMenuItem(Guid sessionId, string menuItemName) {
            return _server.AotDisplayMenuItem(sessionId, menuItemName);
        }

        public List<Aot> AotOutputMenuItemsList(Guid sessionId) {
            return _server.AotOutputMenuItemsList(sessionId);
        }

        public Aot AotOutputMenuItem(Guid sessionId, string menuItemName) {
            return _server.AotOutputMenuItem(sessionId, menuItemName);
        }

        public List<Aot> AotActionMenuItemsList(Guid sessionId) {
            return _server.AotActionMenuItemsList(sessionId);
        }

        public Aot AotActionMenuItem(Guid sessionId, string menuItemName) {
            return _server.AotActionMenuItem(sessionId, menuItemName);
        }

        public int EnumNameToId(Guid sessionId, string enumName) {
            return _server.EnumNameToId(sessionId, enumName);
        }

        public int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName) {
            return _server.EnumValueNameToId(sessionId, enumName, enumValueName);
        }

        public int TypeNameToId(Guid sessionId, string typeName) {
            return _server.TypeNameToId(sessionId, typeName);
        }

        public Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria) {
            return _server.LabelSearch(sessionId, language, searchCriteria);
        }

        public double Balance(Guid sessionId, Query query) {
            return _server.Balance(sessionId, query);
        }

        /// <summary>
        /// Logon is the point where the constructor-built client first gets its Faulted hook, since
        /// the constructor does not call ShieldInstance.
        /// </summary>
        public Session Logon(string machineUserName, string userName, string domain, bool isNamedUser, string password, Guid clientSessionId) {
            ShieldInstance(_server);

            return _server.Logon(machineUserName, userName, domain, isNamedUser, password, clientSessionId);
        }

        /// <summary>
        /// Only CommunicationException from the server call is logged and swallowed, so the proxy
        /// is still closed; any other exception propagates and skips the close.
        /// </summary>
        public void Logoff(Guid sessionId) {
            try {
                _server.Logoff(sessionId);
            }
            catch (CommunicationException err) {
                //Catch COmmunication errors - WCF
                AtlasEventLog.Write(err);
            }

            //Close the server connection
            ResilientProxy.CloseProxy(_server);
            // After this, no member here assigns _server again except InitializeAtlasServerClient,
            // reached only through HandleFaultedInstance.
            _server = null;
        }

        public string GetLabelByLanguage(Guid sessionId, string labelIdentifier, string language) {
            return _server.GetLabelByLanguage(sessionId, labelIdentifier, language);
        }

        public Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier, string language) {
            return _server.GetLabelsByLanguage(sessionId, labelIdentifier, language);
        }

        public string GetDefaultLanguageCode(Guid sessionId) { return _server.GetDefaultLanguageCode(sessionId); }

        public string CompanyDefaultGet(Guid sessionId) {
            return _server.CompanyDefaultGet(sessionId);
        }

        public QueryResult QueryGet(Guid sessionId, Query query) {
            return _server.QueryGet(sessionId, query);
        }

        public List<TransactionLog> UploadData(Guid sessionId, List<QueryResult> dataList) {
            return _server.UploadData(sessionId, dataList);
        }

        public string SharedDataPath() {
            return _server.SharedDataPath();
        }

        public QueryResult GetDateInterval(Guid sessionId, string dataareaId) {
            return _server.GetDateInterval(sessionId, dataareaId);
        }

        public QueryResult GetDateIntervalWithNewSystemDate(Guid sessionId, string dataareaId, DateTime systemDate) {
            return _server.GetDateIntervalWithNewSystemDate(sessionId, dataareaId, systemDate);
        }

        public DateTime GetSystemDate(Guid sessionId) {
            return _server.GetSystemDate(sessionId);
        }

        public void SetSystemDate(Guid sessionId, DateTime systemDate) {
            _server.SetSystemDate(sessionId, systemDate);
        }

        public void SaveServerCache() {
            _server.SaveServerCache();
        }

        public DataPlatform GetDataPlatform()
        {
            return _server.GetDataPlatform();
        }

        public void NotifyServerLicensingExistence(String licensingServerName, String licensingServerPort)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Initialize Atlas Server Web Client
        /// </summary>
        /// <param name="username">username for the connection</param> 
        /// <param name="domain">domain for the connection</param> 
        /// <param name="password">password for the connection</param> 
        private void InitializeAtlasServerClient(string username, string domain, string password)
        {
            // Both branches below read the settings, so a proxy built without them fails here
            // before any binding is created.
            if (_connectionSettings == null) throw new Exception("Connection settings has not been initialised. Unable to proceed.");

          // Declared as the common Binding base so the timeouts further down can be applied once,
          // whichever branch chose the binding.
          Binding binding;

          // Determine connection binding
          if (_connectionSettings.Servers[ConnectionName].IsWebService)
          {   
              // Initialize Http Binding
              var webBinding = (WSHttpBinding)InitializeServerHttpBinding();

              // Client specific: override connection details from settings
              webBinding.MaxBufferPoolSize = _connectionSettings.MaxBufferPoolSize;
              // These quotas replace the helper's defaults with client-side values from the
              // settings; a message larger than MaxReceivedMessageSize is rejected by WCF.
              webBinding.MaxReceivedMessageSize = _connectionSettings.MaxReceivedMessageSize;
              webBinding.ReaderQuotas.MaxDepth = _connectionSettings.ReaderQuotasMaxDepth;
              webBinding.ReaderQuotas.MaxStringContentLength = _connectionSettings.ReaderQuotasMaxStringContentLength;
              webBinding.ReaderQuotas.MaxArrayLength = _connectionSettings.ReaderQuotasMaxArrayLength;
              webBinding.ReaderQuotas.MaxBytesPerRead = _connectionSettings.ReaderQuotasMaxBytesPerRead;
              webBinding.ReaderQuotas.MaxNameTableCharCount = _connectionSettings.ReaderQuotasMaxNameTableCharCount;
              binding = webBinding;
          }
          else
          { 
              // Initialize TCP Binding
              var tcpBinding = InitializeServerTcpBinding();

              // Client specific: override connection details from settings
              tcpBinding.MaxBufferPoolSize = _connectionSettings.MaxBufferPoolSize;
              tcpBinding.MaxReceivedMessageSize = _connectionSettings.MaxReceivedMessageSize;
              // Only the TCP branch sets MaxBufferSize, since WSHttpBinding has no such property;
              // for buffered TCP transfer WCF expects it to equal MaxReceivedMessageSize.
              tcpBinding.MaxBufferSize = _connectionSettings.MaxBufferSize;
              tcpBinding.ReaderQuotas.MaxDepth = _connectionSettings.ReaderQuotasMaxDepth;
              tcpBinding.ReaderQuotas.MaxStringContentLength = _connectionSettings.ReaderQuotasMaxStringContentLength;
              tcpBinding.ReaderQuotas.MaxArrayLength = _connectionSettings.ReaderQuotasMaxArrayLength;
              tcpBinding.ReaderQuotas.MaxBytesPerRead = _connectionSettings.ReaderQuotasMaxBytesPerRead;
              tcpBinding.ReaderQuotas.MaxNameTableCharCount = _connectionSettings.ReaderQuotasMaxNameTableCharCount;
              binding = tcpBinding;
          }

          // The four timeouts are copied for both binding kinds.
          binding.CloseTimeout = _connectionSettings.CloseTimeout;
          binding.OpenTimeout = _connectionSettings.OpenTimeout;
          binding.SendTimeout = _connectionSettings.SendTimeout;
          binding.ReceiveTimeout = _connectionSettings.ReceiveTimeout;

          // The address comes from the connection string of the named server and must parse as an
          // absolute URI, or the Uri constructor throws; the identity is an SPN identity and no
          // address headers are added.
          EndpointAddress endpoint = new EndpointAddress(new Uri(_connectionSettings.ConnectionString(ConnectionName)), 
            EndpointIdentity.CreateSpnIdentity(""), 
            new AddressHeader[0]);

          _server = new AtlasServerServiceClient(binding, endpoint);
          // Windows credentials from the constructor arguments are attached to each newly built
          // client, so a rebuilt client authenticates as the first one did.
          _server.ClientCredentials.Windows.ClientCredential = new System.Net.NetworkCredential(username, password, domain);


          // Behaviors are changed on the factory's contract before any call opens the channel, and
          // this runs for every operation of the contract.
          foreach (System.ServiceModel.Description.OperationDescription op in _server.ChannelFactory.Endpoint.Contract.Operations)
          {
              //versioned behaviour
              System.ServiceModel.Description.DataContractSerializerOperationBehavior dataContractBehavior =
                  op.Behaviors.Find<System.ServiceModel.Description.DataContractSerializerOperationBehavior>() as
                  System.ServiceModel.Description.DataContractSerializerOperationBehavior;
              if (dataContractBehavior != null)
              {
                  // The default serializer behavior is removed when present, so the
                  // reference-preserving one added next replaces it rather than sitting beside it.
                  op.Behaviors.Remove(dataContractBehavior);
              }

              op.Behaviors.Add(new CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes.PreserveReferencesOperationBehavior(op));
          }
        }
    }

    public static class UploadUtility
    {

        /// <summary>
        /// Checks each row of an upload against lookup tables and records one error per value that
        /// finds no match, without stopping at the first error.
        /// </summary>
        public static void PerformMainTableValidation(QueryResult data, AtlasClientService client, TransactionLog log)
        {
            Query query = data.Query;

            // Get AOT fields
            List<Aot> aotFields = new List<Aot>();
            // Builds a list aligned with FieldKeys order: one entry per field, null where no check
            // is needed.
            foreach (string key in data.FieldKeys)
            {
                Field field = data.GetField(key);
                Aot aotField = client.AotMainTable(query.DataConnection.Name, field.DsName, field.Name);
                // A main-table entry whose Name equals the field's own data source is discarded,
                // so a field is not checked against the table it belongs to.
                if (aotField != null && aotField.Attributes["Name"].Equals(field.DsName))
                    aotField = null;

                aotFields.Add(aotField);
            }

            // Initialize
            data.InitReader();
            while (data.Read())
            {
                // Iterate through keys
                int i = 0;
                // This loop walks FieldKeys in the same order as the first loop, so index i picks
                // the matching entry from aotFields.
                foreach (string key in data.FieldKeys)
                {
                    // One server query runs per row and per checked field; for example, 100 rows
                    // with two checked fields issue 200 lookups.
                    if (aotFields[i] != null)
                    {
                        // Build query
                        var lookupQuery = new QueryImpl();
                        // The lookup targets the table named by the uploaded query's primary data
                        // source, on the same data connection.
                        lookupQuery.QueryType = QueryType.Table;
                        lookupQuery.DataConnection = new AtlasCommon.Type.DataConnection() { Name = query.DataConnection.Name };
                        var dataSource = new DataSource(DataSourceType.Table, query.PrimaryDataSource.Name);
                        lookupQuery.AddDataSource(dataSource);
                        // The lookup outputs a single column, the primary data source's
                        // OutputFieldKey0 field, with no aggregation.
                        var outputFieldOne = new FieldOutputField(
                                new FieldOutputField(query.PrimaryDataSource.OutputFields[query.PrimaryDataSource.OutputFieldKey0].Name, Aggregation.None, false, query.PrimaryDataSource.OutputFields[query.PrimaryDataSource.OutputFieldKey0].Type, dataSource)
                            );
                        dataSource.OutputFields.Add(outputFieldOne.Key, outputFieldOne);

                        // Create filter
                        Field rangeField = new FieldString(data.GetStringValue(key), dataSource, data.GetField(key).Name);
                        dataSource.RangeFields.Add(rangeField.Key, rangeField);


                        // Execute query
                        if (client.QueryGet(lookupQuery).Count() == 0)
                        {
                            // For example, a value X that finds no row logs "X does not exist in"
                            // followed by the entry's Label attribute, tagged with the row's
                            // index.
                            log.AddErrorMessage(data.Index, string.Format("{0} does not exist in {1}", data.GetStringValue(key), aotFields[i].Attributes["Label"]));
                        }
                    }
                    // The counter advances for every key, including skipped ones, which keeps it
                    // aligned with aotFields.
                    ++i;
                }
            }
        }
    }

    /// <summary>
    /// Splits a query rule into a check and an action: IsApplyRule says whether the rule concerns a
    /// query, and ApplyRule does the work and appends its messages to the caller's list.
    /// </summary>
    public interface IClientQueryRule
    {
        /// <summary>
        /// Checks if the pre-post query rule should be applied
        /// </summary>
        /// <param name="query">The query</param>
        /// <returns>Should the rule be applied or not</returns>
        bool IsApplyRule(Query query);

        /// <summary>
        /// Applies the extension
        /// </summary>
        /// <param name="query">The query</param>
        /// <param name="logs">Contains a list of the logs will be appended to this object</param>
        bool ApplyRule(Query query, List<string> logs);
    }
}
