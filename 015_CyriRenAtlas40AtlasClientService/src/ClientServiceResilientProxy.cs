using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasContracts.Contract;
using CyriRen.Atlas40.AtlasContracts.Proxy;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using AxType = CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Extension;
using System.Globalization;
namespace CyriRen.Atlas40.AtlasClientServiceApp
{
    /// <summary>
    /// Wraps the generated WCF client for the local service and forwards each IAtlasClientService
    /// call to it. Most calls are retried once after a CommunicationException, and only if the
    /// service still reports a logged-on session; otherwise LoginRequiredException is thrown so the
    /// caller can log on again. A second failure on the retry is not caught and reaches the caller.
    /// </summary>
    public class ClientServiceResilientProxy : ResilientProxy, IAtlasClientService
    {
        #region Constants

        /// <summary>
        /// Written to the event log together with the caught exception each time a call falls into
        /// its retry path.
        /// </summary>
        const string RECOVERY_MESSAGE =
            "Trying to recover from a communication error/faulted state connection.";

        #endregion

        #region Fields

        /// <summary>
        /// Replaced, not repaired, whenever the connection is rebuilt. Every method reads this
        /// field again inside its catch block, so the retry goes to whichever client is current at
        /// that moment.
        /// </summary>
        AtlasClientServiceClient _client;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientServiceResilientProxy"/> class.
        /// </summary>
        public ClientServiceResilientProxy()
        {
            // The client is built and subscribed to its Faulted event here, so _client is never
            // null once construction finishes.
            InitClient();
        }

        /// <summary>
        /// Shields the instance to manage faulted instance.
        /// </summary>
        /// <param name="client">The client.</param>
        private void ShieldInstance(AtlasClientServiceClient client)
        {
            //store the instance
            _client = client;

            //Recovery for faulted connections.
            _client.InnerChannel.Faulted += (a, c) =>
                                                {
                                                    // Fires when the channel enters the Faulted state
                                                    // and rebuilds the connection, so by the time a
                                                    // catch block retries, _client may already point to
                                                    // a new client.
                                                    HandleFaultedInstance();
                                                };
        }

        /// <summary>
        /// Handles the faulted instance by closing the current 
        /// and recreateing a new instance.
        /// </summary>
        private void HandleFaultedInstance()
        {
            // The old client is handed to CloseProxy before InitClient overwrites _client; in the
            // other order the reference to the faulted client would be lost.
            CloseProxy(_client);

            // Builds a new client on the same address and settings and subscribes to its Faulted
            // event, so the rebuilt client recovers the same way.
            InitClient();
        }

        /// <summary>
        /// return an healthy instance.
        /// </summary>
        public AtlasClientServiceClient Instance
        {
            get
            {
                // Only Faulted, Closed and Closing trigger a rebuild; Created, Opening and Opened
                // clients are returned as they are.
                if (_client.State == CommunicationState.Faulted ||
                    _client.State == CommunicationState.Closed
                    || _client.State == CommunicationState.Closing)
                {
                    // Rebuilds in place, so a caller that kept an earlier client keeps the old one
                    // and does not see the replacement.
                    HandleFaultedInstance();
                }

                // After a rebuild this is a new client in the Created state; WCF opens it on its
                // first call.
                return _client;
            }
        }

        /// <summary>
        /// Initiates the wcf client.
        /// Set up named pipe binding to 
        /// make a cross-process call.
        /// </summary>
        private void InitClient()
        {
            //Set up the address
            string address = string.Format(
                "net.pipe://localhost/Global/AtlasClientService/_{0}",
                MachineInfo.GenerateHash());

            // The logged address includes the machine hash, so the log shows which pipe this
            // process tried to reach.
            AtlasEventLog.Write(string.Format("{0}:CyriRen.Atlas40.AtlasClientServiceApp.InitClient: Consuming Service '{1}'", MachineInfo.GetUserName(), address));

            //get the last configuration
            AtlasConnectionSettings settings = ClientServiceIO.GetConnectionSettings();

            //Create the binding.
            NetNamedPipeBinding namedPipeBinding =
                ClientService.NamedPipeBinding(settings);

            //Set address to the endpoint.
            EndpointAddress endpointAddress =
                new EndpointAddress(address);

            //load the client.
            _client = new AtlasClientServiceClient(namedPipeBinding, endpointAddress);

            //Add behaviour here. As the generated class supports
            //partial based class.
            foreach (OperationDescription od in _client.ChannelFactory.Endpoint.Contract.Operations)
            {
                // WCF applies operation behaviors when the channel factory opens, so this swap
                // must happen before the first call on the new client to take effect.
                DataContractSerializerOperationBehavior dcsOperationBehavior = od.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
                if (dcsOperationBehavior != null)
                {
                    // The existing DataContractSerializer behavior is removed first so that only
                    // one serializer behavior is left on the operation.
                    od.Behaviors.Remove(dcsOperationBehavior);
                }
                // Added to every operation, including those that had no serializer behavior to
                // remove.
                od.Behaviors.Add(new PreserveReferencesOperationBehavior(od));
            }

            //Set up recovery here.
            ShieldInstance(_client);
        }

        /// <summary>
        /// Retries once without checking the logon state, unlike most other calls.
        /// </summary>
        public QueryResult GetDateIntervalWithNewSystemDate(string dataAreaId, DateTime systemDate)
        {
            // Typed as the interface because the client returns IQueryResult; the cast happens
            // only at the return.
            IQueryResult qr;
            try
            {
                qr = _client.GetDateIntervalWithNewSystemDate(dataAreaId, systemDate);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                // A second CommunicationException here is not caught and goes to the caller.
                qr = _client.GetDateIntervalWithNewSystemDate(dataAreaId, systemDate);
            }
            // The `as` cast gives null when the returned object is not a QueryResult, and also
            // when the service returned null.
            return qr as QueryResult;
        }

        /// <summary>
        /// Gets the system date.
        /// </summary>
        /// <returns></returns>
        public DateTime GetSystemDate()
        {
            // Pattern used by most methods below: one try, then on CommunicationException log it,
            // ask the current client whether the session is still logged on, and retry only in
            // that case.
            try
            {
                return _client.GetSystemDate();
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.GetSystemDate();
                }

                // Reached when the service answers but reports no session, so the caller has to
                // run Logon again before repeating the call.
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Sets the system date.
        /// </summary>
        /// <param name="systemDate">The system date.</param>
        public void SetSystemDate(DateTime systemDate)
        {
            // A void call that follows the same retry rule; no value is returned on either path.
            try
            {
                _client.SetSystemDate(systemDate);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(
                    RECOVERY_MESSAGE,
                    e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    // The date is sent a second time, so the service may receive the same
                    // SetSystemDate call twice.
                    _client.SetSystemDate(systemDate);
                }
                else
                {
                    // Thrown only when the retry was skipped because there is no session.
                    throw new LoginRequiredException();
                }
            }
        }

        /// <summary>
        /// Determines whether [is logged on].
        /// </summary>
        /// <returns></returns>
        public bool IsLoggedOn()
        {
            // There is no logon check before the retry, because the retry is the logon check.
            try
            {
                // Returns whatever the service reports; false does not throw here.
                return _client.IsLoggedOn();
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(
                    RECOVERY_MESSAGE,
                    e);

                //Used to set the userName and password
                //Causing an exception.
                return _client.IsLoggedOn();
            }
        }

        /// <summary>
        /// Closes Logon
        /// </summary>
        public void Logoff()
        {
            // No retry: a CommunicationException from Logoff goes straight to the caller.
            _client.Logoff();
        }

        /// <summary>
        /// Retried like the others, so the same list is sent again on the second attempt.
        /// </summary>
        public List<TransactionLog> UploadData(List<QueryResult> data)
        {
            try
            {
                // An empty list is passed on as it is; no check is made on this side.
                return _client.UploadData(data);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    // The retry sends the same data object reference that was sent in the first
                    // attempt.
                    return _client.UploadData(data);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Follows the same single retry, guarded by the logon check.
        /// </summary>
        public TransactionLog PerformClientSideValidation(QueryResult data)
        {
            try
            {
                return _client.PerformClientSideValidation(data);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.PerformClientSideValidation(data);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// The two lists are paired only by the service; this method forwards them without checking
        /// them.
        /// </summary>
        public List<int> ResolveEnum(List<string> enumValue, string enumType)
        {
            try
            {
                return _client.ResolveEnum(enumValue, enumType);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.ResolveEnum(enumValue, enumType);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Gets the data platform.
        /// </summary>
        /// <returns></returns>
        public DataPlatform GetDataPlatform()
        {
            try
            {
                return _client.GetDataPlatform();
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(
                    RECOVERY_MESSAGE,
                    e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.GetDataPlatform();
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Even this read of the server version needs a logged-on session before it is retried.
        /// </summary>
        public string GetServerVersionNumber()
        {
            try
            {
                return _client.GetServerVersionNumber();
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                if (_client.IsLoggedOn())
                {
                    return _client.GetServerVersionNumber();
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Determines whether server based licensing is used.
        /// </summary>
        /// <param name="proxyUserName">Name of the proxy user.</param>
        /// <param name="proxyDomain">The proxy domain.</param>
        /// <param name="proxyPassword">The proxy password.</param>
        /// <returns></returns>
        public bool IsServerBasedLicensing(string proxyUserName, string proxyDomain, string proxyPassword)
        {
            // The licensing calls below have no retry path; any CommunicationException reaches the
            // caller unchanged.
            return _client.IsServerBasedLicensing(proxyUserName, proxyDomain, proxyPassword);
        }

        /// <summary>
        /// Activates the license.
        /// </summary>
        /// <param name="licenseDetails">The license details.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="proxyUserName">Name of the proxy user.</param>
        /// <param name="proxyDomain">The proxy domain.</param>
        /// <param name="proxyPassword">The proxy password.</param>
        /// <param name="concurrentLicenseType">Type of the concurrent license.</param>
        /// <returns></returns>
        public string ActivateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword, ConcurrentLicenseType concurrentLicenseType)
        {
            // The proxy credentials are passed through as given; nothing here validates them.
            return _client.ActivateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, concurrentLicenseType);
        }

        /// <summary>
        /// Determines whether a license exists.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="proxyUserName">Name of the proxy user.</param>
        /// <param name="proxyDomain">The proxy domain.</param>
        /// <param name="proxyPassword">The proxy password.</param>
        /// <returns></returns>
        public bool LicenseExist(string userName, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            // Not retried, like the other licensing calls.
            return _client.LicenseExist(userName, proxyUserName, proxyDomain, proxyPassword);
        }

        /// <summary>
        /// Gets the license.
        /// </summary>
        /// <returns></returns>
        public License GetLicense()
        {
            // Not retried; the value comes directly from the current client.
            return _client.GetLicense();
        }

        /// <summary>
        /// Validates the license.
        /// </summary>
        /// <param name="licenseDetails">The license details.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="proxyUserName">Name of the proxy user.</param>
        /// <param name="proxyDomain">The proxy domain.</param>
        /// <param name="proxyPassword">The proxy password.</param>
        /// <returns></returns>
        public string ValidateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            // Not retried; the caller sees the first failure.
            return _client.ValidateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword);
        }

        /// <summary>
        /// Gets the short date pattern from the service.
        /// </summary>
        public string GetShortDatePattern()
        {
            // A logged-on session is required before the retry, although the call only reads a
            // format string.
            try
            {
                return _client.GetShortDatePattern();
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.GetShortDatePattern();
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Logons to Atlas Server.
        /// </summary>
        /// <param name="machineName">Current machine name.</param>
        /// <param name="username">Stores the user name.</param>
        /// <param name="domain">Stores domain name.</param>
        /// <param name="isNamedUser">Whether the user is a named user.</param>
        /// <param name="locale">Stores the current locale.</param>
        /// <param name="password">Stores the user password.</param>
        /// <param name="activeConfigName">Stores configuration name.</param>
        public void Logon(string machineName, string username, string domain, bool isNamedUser, CultureInfo locale, string password, string activeConfigName)
        {
            // Logon retries without a logon check, because the call is what establishes the
            // session.
            try
            {
                _client.Logon(machineName, username, domain, isNamedUser, locale, password, activeConfigName);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred, close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                // The same credentials are sent again on the retry; a second failure is not
                // caught.
                _client.Logon(machineName, username, domain, isNamedUser, locale, password, activeConfigName);
            }
        }

        /// <summary>
        /// A single label lookup, with the same retry rule as the batched version below.
        /// </summary>
        public string GetLabelByLanguage(string labelIdentifier, string language)
        {
            try
            {
                return _client.GetLabelByLanguage(labelIdentifier, language);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                if (_client.IsLoggedOn())
                {
                    return _client.GetLabelByLanguage(labelIdentifier, language);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// A batched lookup; the whole list is sent again if the call is retried.
        /// </summary>
        public Dictionary<string, string> GetLabelsByLanguage(List<string> labelIdentifier, string language)
        {
            try
            {
                return _client.GetLabelsByLanguage(labelIdentifier, language);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                if (_client.IsLoggedOn())
                {
                    return _client.GetLabelsByLanguage(labelIdentifier, language);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Balances the specified query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        public double Balance(Query query)
        {
            // A numeric result. There is no default on failure: the call either returns a value
            // from the service or throws.
            try
            {
                return _client.Balance(query);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.Balance(query);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Queries the get.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        public QueryResult QueryGet(Query query)
        {
            // Same retry rule as QueryGetOverload; the query object is sent again unchanged.
            try
            {
                return _client.QueryGet(query);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.QueryGet(query);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// resolveEnum is passed through as given; its effect is decided by the service.
        /// </summary>
        public QueryResult QueryGetOverload(Query query, bool resolveEnum)
        {
            try
            {
                return _client.QueryGetOverload(query, resolveEnum);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.QueryGetOverload(query, resolveEnum);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Aots the table list.
        /// </summary>
        /// <returns></returns>
        public List<AxType.Aot> AotTableList()
        {
            // The AOT list, search and lookup methods below all share the logon-guarded single
            // retry.
            try
            {
                return _client.AotTableList();
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.AotTableList();
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Performs a search for AOT tables that matches the searchCriteria
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        public List<AxType.Aot> AotTableSearch(string criteria)
        {
            // The criteria string is forwarded as given, null or empty included.
            try
            {
                return _client.AotTableSearch(criteria);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.AotTableSearch(criteria);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Retrieves the Ax Enums
        /// </summary>
        /// <returns></returns>
        public List<AxType.Aot> AotEnumList()
        {
            try
            {
                return _client.AotEnumList();
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.AotEnumList();
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Aots the extended data types list.
        /// </summary>
        /// <returns></returns>
        public List<AxType.Aot> AotExtendedDataTypesList()
        {
            try
            {
                return _client.AotExtendedDataTypesList();
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.AotExtendedDataTypesList();
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Gets the table of the given name.
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <returns></returns>
        public AxType.Aot AotTable(string tableName)
        {
            try
            {
                return _client.AotTable(tableName);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.AotTable(tableName);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Gets the table of the given name.
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <param name="refresh">refresh the table</param>
        /// <returns></returns>
        public AxType.Aot AotTableRefresh(string tableName, bool refresh)
        {
            // refresh is forwarded again unchanged on the retry.
            try
            {
                return _client.AotTableRefresh(tableName, refresh);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.AotTableRefresh(tableName, refresh);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Gets the enum by ID.
        /// </summary>
        /// <param name="enumId">Enum ID</param>
        /// <returns></returns>
        public AxType.Aot AotEnum(int enumId)
        {
            // The id is passed as it is; no range check is made on this side.
            try
            {
                return _client.AotEnum(enumId);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.AotEnum(enumId);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Gets the extended data type by ID.
        /// </summary>
        /// <param name="edtId">EDT ID</param>
        /// <returns></returns>
        public AxType.Aot AotExtendedDataType(int edtId)
        {
            try
            {
                return _client.AotExtendedDataType(edtId);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.AotExtendedDataType(edtId);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Gets an Aot View by its name.
        /// </summary>
        /// <param name="viewName">Name of the view.</param>
        /// <returns></returns>
        public AxType.Aot AotView(string viewName)
        {
            // Same pattern; the view name is not checked before the call.
            try
            {
                return _client.AotView(viewName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                if (_client.IsLoggedOn())
                {
                    return _client.AotView(viewName);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Both names go to the service as given.
        /// </summary>
        public AxType.Aot AotMainTable(string tableName, string fieldName)
        {
            try
            {
                return _client.AotMainTable(tableName, fieldName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                if (_client.IsLoggedOn())
                {
                    return _client.AotMainTable(tableName, fieldName);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// The menu item lookups below follow the same logon-guarded single retry.
        /// </summary>
        public List<AxType.Aot> AotDisplayMenuItemsList()
        {
            try
            {
                return _client.AotDisplayMenuItemsList();
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.AotDisplayMenuItemsList();
                }

                throw new LoginRequiredException();
            }
        }

        public AxType.Aot AotDisplayMenuItem(string menuItemName)
        {
            try
            {
                return _client.AotDisplayMenuItem(menuItemName);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.AotDisplayMenuItem(menuItemName);
                }

                throw new LoginRequiredException();
            }
        }

        public List<AxType.Aot> AotOutputMenuItemsList()
        {
            try
            {
                return _client.AotOutputMenuItemsList();
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.AotOutputMenuItemsList();
                }

                throw new LoginRequiredException();
            }
        }

        public AxType.Aot AotOutputMenuItem(string menuItemName)
        {
            try
            {
                return _client.AotOutputMenuItem(menuItemName);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.AotOutputMenuItem(menuItemName);
                }

                throw new LoginRequiredException();
            }
        }

        public List<AxType.Aot> AotActionMenuItemsList()
        {
            try
            {
                return _client.AotActionMenuItemsList();
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.AotActionMenuItemsList();
                }

                throw new LoginRequiredException();
            }
        }

        public AxType.Aot AotActionMenuItem(string menuItemName)
        {
            try
            {
                return _client.AotActionMenuItem(menuItemName);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.AotActionMenuItem(menuItemName);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Gets the label for a given field name.
        /// </summary>
        /// <param name="dataSource">Data Source</param>
        /// <param name="fieldName">Field Name</param>
        /// <returns></returns>
        public string FieldNameToLabel(DataSource dataSource, string fieldName)
        {
            // The data source is sent again unchanged on the retry.
            try
            {
                return _client.FieldNameToLabel(dataSource, fieldName);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.FieldNameToLabel(dataSource, fieldName);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Gets the name of the type for a given field.
        /// </summary>
        /// <param name="dataSource">Data Source.</param>
        /// <param name="fieldName">Field Name.</param>
        /// <returns></returns>
        public string FieldNameToType(DataSource dataSource, string fieldName)
        {
            try
            {
                return _client.FieldNameToType(dataSource, fieldName);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.FieldNameToType(dataSource, fieldName);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Get the ID of an AX enum.
        /// </summary>
        /// <param name="enumName">Enum Name.</param>
        /// <returns></returns>
        public int EnumNameToId(string enumName)
        {
            // The returned id comes from the service; this side never supplies a fallback value.
            try
            {
                return _client.EnumNameToId(enumName);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.EnumNameToId(enumName);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Get the ID of an enum value.
        /// </summary>
        /// <param name="enumName">Enum Name.</param>
        /// <param name="enumValueName">Enum Value Name.</param>
        /// <returns></returns>
        public int EnumValueNameToId(string enumName, string enumValueName)
        {
            try
            {
                return _client.EnumValueNameToId(enumName, enumValueName);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.EnumValueNameToId(enumName, enumValueName);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Get the ID of a data type.
        /// </summary>
        /// <param name="typeName">Type name</param>
        /// <returns></returns>
        public int TypeNameToId(string typeName)
        {
            try
            {
                return _client.TypeNameToId(typeName);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.TypeNameToId(typeName);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Searches a Label by the specified language.
        /// </summary>
        /// <param name="language">Language</param>
        /// <param name="searchCriteria">Search criteria</param>
        /// <returns></returns>
        public Dictionary<string, string> LabelSearch(string language, string searchCriteria)
        {
            // The language and criteria are forwarded in that order, which is not the order
            // GetLabelByLanguage uses.
            try
            {
                return _client.LabelSearch(language, searchCriteria);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.LabelSearch(language, searchCriteria);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Gets the Ax Data source object.
        /// </summary>
        /// <param name="dataSource">Data source</param>
        /// <returns></returns>
        public AxType.Aot AotDataSourceGet(DataSource dataSource)
        {
            try
            {
                return _client.AotDataSourceGet(dataSource);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.AotDataSourceGet(dataSource);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Executes and saves a query result on the server.
        /// </summary>
        /// <param name="query">The query</param>
        /// <returns></returns>
        public string RunCacheQuery(Query query)
        {
            // The query is run again on the retry, so the server may save its result a second
            // time.
            try
            {
                return _client.RunCacheQuery(query);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.RunCacheQuery(query);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Gets the saved query result on server.
        /// </summary>
        /// <param name="cacheName">Cache name</param>
        /// <returns></returns>
        public QueryResult GetCacheData(string cacheName)
        {
            // The cache name is forwarded as given; a name unknown to the service is handled
            // there.
            try
            {
                return _client.GetCacheData(cacheName);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.GetCacheData(cacheName);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Gets the shared data path in the active service instance.
        /// </summary>
        /// <returns></returns>
        public string SharedDataPath()
        {
            try
            {
                return _client.SharedDataPath();
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.SharedDataPath();
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        ///  Gets the data path in the active service instance with the active user.
        /// </summary>
        /// <param name="snapshotLocation">Including  Global shared folder, User shared folder and User repository folder</param>
        /// <returns></returns>
        public string DataPath(CyriRen.Atlas40.AtlasCommon.Type.Dataview.SnapshotLocation snapshotLocation)
        {
            // The location value is forwarded unchanged.
            try
            {
                return _client.DataPath(snapshotLocation);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.DataPath(snapshotLocation);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// It performs a search that matches the query and returns the objects as a string[] through the client.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public string[] Table(Query query)
        {
            // The returned array comes straight from the service, null included.
            try
            {
                return _client.Table(query);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.Table(query);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Gets the cache Query object
        /// </summary>
        /// <param name="cacheName">Cache name </param>
        /// <returns></returns>
        public Query GetCacheQuery(string cacheName)
        {
            try
            {
                return _client.GetCacheQuery(cacheName);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    return _client.GetCacheQuery(cacheName);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Gets the date interval in terms of first date and last date as query result.
        /// </summary>
        /// <param name="dataAreaId"></param>
        /// <returns></returns>
        public QueryResult GetDateInterval(string dataAreaId)
        {
            // Typed as the interface, as in GetDateIntervalWithNewSystemDate, with the cast at the
            // end.
            IQueryResult qr;
            try
            {
                qr = _client.GetDateInterval(dataAreaId);
            }
            catch (CommunicationException e)
            {
                //If an exception occurred,close the current
                //client and attempt to reestablish
                //a new connection to the service.
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);

                //Used to set the userName and password
                //Causing an exception.
                if (_client.IsLoggedOn())
                {
                    // Unlike GetDateIntervalWithNewSystemDate, this retry needs a logged-on
                    // session.
                    qr = _client.GetDateInterval(dataAreaId);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
            // Null when the result is not a QueryResult.
            return qr as QueryResult;
        }
    }
}
