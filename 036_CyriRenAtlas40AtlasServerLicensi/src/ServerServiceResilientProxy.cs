/*
 * Keeps a WCF client for the Atlas server service usable by replacing it when its channel faults.
 * The constructor stores the web-service flag, server name and port, then
 * InitializeAtlasServerClient builds the binding, endpoint address and client, swaps each
 * operation's serializer behavior, and passes the client to ShieldInstance, which hooks the
 * channel's Faulted event. Any of three things rebuilds the client: a fault, a read of Instance in
 * a Faulted, Closing or Closed state, or a MessageSecurityException in a call. Each goes through
 * HandleFaultedInstance, which closes the current client and builds a fresh one from the stored
 * settings. The only shared state is _server, which every rebuild overwrites in place.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasContracts.Contract;
using CyriRen.Atlas40.AtlasContracts.Proxy;

namespace CyriRen.Atlas40.AtlasServerLicensingServiceLibrary
{
    /// <summary>
    /// Implements IAtlasServerService over the client, and takes CloseProxy from the ResilientProxy
    /// base class.
    /// </summary>
    internal class ServerServiceResilientProxy : ResilientProxy, IAtlasServerService
    {
        /// <summary>
        /// The current client; a rebuild replaces it, so a reference taken earlier may point to a
        /// closed client afterwards.
        /// </summary>
        private AtlasServerServiceClient _server;
        /// <summary>
        /// These three settings are kept so every rebuild targets the same endpoint and binding
        /// kind as the first client.
        /// </summary>
        private readonly bool _webService;
        private readonly string _serverName;
        private readonly string _portNumber;

        /// <summary>
        /// Builds the first client at once, so a server name or port that cannot form a valid Uri
        /// throws here rather than on the first call; for example, port "abc" gives an invalid Uri.
        /// </summary>
        public ServerServiceResilientProxy(bool webService, string serverName, string portNumber)
        {
            _webService = webService;
            _serverName = serverName;
            _portNumber = portNumber;

            InitializeAtlasServerClient(_webService, _serverName, _portNumber);
        }

        /// <summary>
        /// Makes server the current client and subscribes to its channel's Faulted event; the
        /// handler ignores sender and arguments and simply rebuilds.
        /// </summary>
        private void ShieldInstance(AtlasServerServiceClient server)
        {
            _server = server;
            _server.InnerChannel.Faulted += (v, w) => HandleFaultedInstance();
        }

        /// <summary>
        /// Closes the current client through the base class's CloseProxy, then builds a new one
        /// from the stored settings; the new client replaces _server, so later calls reach it.
        /// </summary>
        private void HandleFaultedInstance()
        {
            CloseProxy(_server);

            InitializeAtlasServerClient(_webService, _serverName, _portNumber);

            ShieldInstance(_server);
        }

        /// <summary>
        /// Returns a client that is not faulted, closing or closed, rebuilding first when needed; a
        /// client in the Created, Opening or Opened state is returned unchanged.
        /// </summary>
        public AtlasServerServiceClient Instance
        {
            get
            {
                // Closing is treated like Closed, so a client that is shutting down is replaced
                // rather than handed out.
                if (_server.State == CommunicationState.Faulted
                    || _server.State == CommunicationState.Closed
                    || _server.State == CommunicationState.Closing)
                {
                    HandleFaultedInstance();
                }

                return _server;
            }
        }

        /// <summary>
        /// Chooses HTTP or TCP by webService, applies the shared timeouts and serializer behaviors,
        /// then installs the client through ShieldInstance.
        /// </summary>
        private void InitializeAtlasServerClient(bool webService, string serverName, string portNumber)
        {
            Binding binding;
            EndpointAddress address;

            if (webService)
            {
                binding = InitializeServerHttpBinding();

                address = new EndpointAddress(
                    new Uri(
                        string.Format("http://{0}:{1}/AtlasServerService",
                                      serverName, portNumber)),
                    EndpointIdentity.CreateSpnIdentity(""));
            }
            else
            {
                binding = InitializeServerTcpBinding();

                address = new EndpointAddress(
                    new Uri(
                        string.Format("net.tcp://{0}:{1}/AtlasServerService",
                                      serverName, portNumber)),
                    EndpointIdentity.CreateSpnIdentity(""));
            }

            // Opening, sending and closing each get five minutes (0 hours, 5 minutes, 0 seconds),
            // applied to whichever binding was chosen.
            binding.CloseTimeout = new TimeSpan(0, 5, 0);
            binding.OpenTimeout = new TimeSpan(0, 5, 0);
            binding.SendTimeout = new TimeSpan(0, 5, 0);
            // TimeSpan(23, 59, 0) is 23 hours 59 minutes, far longer than the five-minute limits
            // above.
            binding.ReceiveTimeout = new TimeSpan(23, 59, 0);

            // The client is created but not opened here; WCF opens it on its first call, which
            // leaves the operation behaviors below still changeable.
            _server = new AtlasServerServiceClient(binding, address);

            // On every contract operation, the default DataContractSerializerOperationBehavior is
            // removed and a PreserveReferencesOperationBehavior built for that operation is added,
            // so each operation serializes through the replacement. Removing first keeps the
            // default and the replacement from both being attached to the same operation.
            foreach (OperationDescription op in _server.ChannelFactory.Endpoint.Contract.Operations)
            {
                var dataContractBehavior =
                    op.Behaviors.Find<DataContractSerializerOperationBehavior>();

                if (dataContractBehavior != null)
                {
                    op.Behaviors.Remove(dataContractBehavior);
                }

                // This is added to every operation, whether or not a default behavior was found
                // and removed.
                op.Behaviors.Add(new PreserveReferencesOperationBehavior(op));
            }

            ShieldInstance(_server);
        }

        public bool IsServerBasedLicensing()
        {
            throw new NotImplementedException();
        }

        #region Licensing

        public License ActivateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain,
                                       string proxyPassword,
                                       ConcurrentLicenseType concurrentLicenseType, Guid clientSessionId)
        {
            throw new NotImplementedException();
        }

        public bool LicenseExist(string userName)
        {
            throw new NotImplementedException();
        }

        public License ValidateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain,
                                       string proxyPassword,
                                       Guid clientSessionId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The first attempt calls _server directly rather than Instance, so no state check runs
        /// before it.
        /// </summary>
        public void MarkUserAsInvalid(Guid clientSessionId)
        {
            try
            {
                _server.MarkUserAsInvalid(clientSessionId);
            }
            catch (MessageSecurityException)
            {
                // MessageSecurityException derives from CommunicationException, so this catch must
                // stay above the general one or C# rejects it. In this case the client is rebuilt
                // before the single retry.
                HandleFaultedInstance();
                _server.MarkUserAsInvalid(clientSessionId);
            }
            catch (CommunicationException)
            {
                // Any other communication error retries once without rebuilding; _server is read
                // again, so if the Faulted handler replaced it meanwhile, the retry uses the new
                // client. A failure of the retry is not caught and reaches the caller.
                _server.MarkUserAsInvalid(clientSessionId);
            }
        }

        #endregion

        #region User Administration

        /// <summary>
        /// Uses the same once-only retry pattern as MarkUserAsInvalid and returns the list from
        /// whichever attempt succeeds.
        /// </summary>
        public System.Collections.Generic.List<LicenseSession> GetValidUsers()
        {
            try
            {
                return _server.GetValidUsers();
            }
            catch (MessageSecurityException)
            {
                HandleFaultedInstance();
                return _server.GetValidUsers();
            }
            catch (CommunicationException)
            {
                return _server.GetValidUsers();
            }
        }
        #endregion

        #region Data Dictionary

        public System.Collections.Generic.List<Aot> AotTableList(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public System.Collections.Generic.List<Aot> AotEnumList(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public System.Collections.Generic.List<Aot> AotExtendedDataTypesList(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public Aot AotTable(Guid sessionId, string tableName, bool refresh)
        {
            throw new NotImplementedException();
        }

        public Aot AotEnum(Guid sessionId, int enumId)
        {
            throw new NotImplementedException();
        }

        public Aot AotExtendedDataType(Guid sessionId, int edtId)
        {
            throw new NotImplementedException();
        }

        public Aot AotView(Guid sessionId, string viewName, bool refresh)
        {
            throw new NotImplementedException();
        }

        public Aot AotMainTable(Guid sessionId, string tableName, string fieldName)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Display Menu Item

        public System.Collections.Generic.List<Aot> AotDisplayMenuItemsList(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public Aot AotDisplayMenuItem(Guid sessionId, string menuItemName)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Output Menu Item

        public System.Collections.Generic.List<Aot> AotOutputMenuItemsList(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public Aot AotOutputMenuItem(Guid sessionId, string menuItemName)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Action Menu Item

        public System.Collections.Generic.List<Aot> AotActionMenuItemsList(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public Aot AotActionMenuItem(Guid sessionId, string menuItemName)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Data Dictionary Lookups

        #region Id Convertor

        public int EnumNameToId(Guid sessionId, string enumName)
        {
            throw new NotImplementedException();
        }

        public int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName)
        {
            throw new NotImplementedException();
        }

        public int TypeNameToId(Guid sessionId, string typeName)
        {
            throw new NotImplementedException();
        }

        #endregion

        #endregion

        #region Label

        public System.Collections.Generic.Dictionary<string, string> LabelSearch(Guid sessionId, string language,
                                                                  string searchCriteria)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Balance 

        public double Balance(Guid sessionId, Query query)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Authentication

        public Session Logon(string machineUserName, string userName, string domain, bool isNamedUser, string password,
                             Guid clientSessionId)
        {
            throw new NotImplementedException();
        }

        public Session Logon(string machineUserName, string userName, string domain, bool isNamedUser, string password)
        {
            throw new NotImplementedException();
        }

        public Session Logon(string username, string domain, bool isNamedUser, string password)
        {
            throw new NotImplementedException();
        }


        public void Logoff(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Miscellaneous

        public string GetLabelByLanguage(Guid sessionId, string labelIdentifier, string language)
        {
            throw new NotImplementedException();
        }

        public System.Collections.Generic.Dictionary<string, string> GetLabelsByLanguage(Guid sessionId,
                                                                          System.Collections.Generic.
                                                                              List<
                                                                              string>
                                                                              labelIdentifier,
                                                                          string language)
        {
            throw new NotImplementedException();
        }

        public string GetDefaultLanguageCode(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public string CompanyDefaultGet(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Queries

        public QueryResult QueryGet(Guid sessionId, Query query)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region POS

        public System.Collections.Generic.List<TransactionLog> UploadData(Guid sessionId,
                                                            System.Collections.Generic.List<QueryResult> dataList)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Company Query

        public string SharedDataPath()
        {
            throw new NotImplementedException();
        }

        public QueryResult GetDateInterval(Guid sessionId, string dataareaId)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region System Date
        public QueryResult GetDateIntervalWithNewSystemDate(Guid sessionId, string dataareaId, DateTime systemDate)
        {
            throw new NotImplementedException();
        }

        public DateTime GetSystemDate(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public void SetSystemDate(Guid sessionId, DateTime systemDate)
        {
            throw new NotImplementedException();
        }
        #endregion

        public void SaveServerCache()
        {
            throw new NotImplementedException();
        }

        #region Data Platform

        /// <summary>
        /// Same pattern; the retry's result is returned directly, and an exception thrown by the
        /// retry is not caught.
        /// </summary>
        public DataPlatform GetDataPlatform()
        {
            try
            {
                return _server.GetDataPlatform();
            }
            catch (MessageSecurityException)
            {
                HandleFaultedInstance();
                return _server.GetDataPlatform();
            }
            catch (CommunicationException)
            {
                return _server.GetDataPlatform();
            }
        }
        #endregion

        /// <summary>
        /// Same pattern, passing the licensing server's name and port through unchanged on both
        /// attempts.
        /// </summary>
        public void NotifyServerLicensingExistence(string licensingServerName, string licensingServerPort)
        {
            try
            {
                _server.NotifyServerLicensingExistence(licensingServerName, licensingServerPort);
            }
            catch (MessageSecurityException)
            {
                HandleFaultedInstance();
                _server.NotifyServerLicensingExistence(licensingServerName, licensingServerPort);
            }
            catch (CommunicationException)
            {
                _server.NotifyServerLicensingExistence(licensingServerName, licensingServerPort);
            }
        }
    }
}
