/*
 * Wraps a WCF client for the Atlas client service, which is reached over a named pipe on this
 * machine, and exposes the service contract with one-shot recovery from communication errors. The
 * constructor builds the first client. Each new client has its operations switched to a
 * reference-preserving serializer behavior, and its channel's Faulted event is wired to close it
 * and build a replacement. The same rebuild also happens when Instance finds the client faulted,
 * closing or closed. Most contract methods call the service once; on a CommunicationException they
 * log a recovery message, ask the service whether the user is still logged on, and then either
 * call once more or throw LoginRequiredException. A few calls pass straight through or retry
 * without the logon check, and LabelToName works client side by chaining several of the lookups.
 */
#region using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasContracts.Contract;
using CyriRen.Atlas40.AtlasContracts.Proxy;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;

#endregion

namespace CyriRen.Atlas40.AtlasClientServiceAppShared
{
    /// <summary>
    /// Every contract call goes through the single _client field. After a fault that field is
    /// replaced rather than reopened, so callers keep the same proxy object across client rebuilds.
    /// </summary>
    public class ClientServiceResilientProxy : ResilientProxy, IAtlasClientService
    {
        /// <summary>
        /// Logged together with the caught exception before each recovery attempt, so the event log
        /// shows which failure led to a retry.
        /// </summary>
        const string RECOVERY_MESSAGE = "Trying to recover from a communication error/faulted state connection.";
        /// <summary>
        /// Current WCF client, reassigned by InitClient. Methods read the field afresh on each
        /// access, so a call made after a rebuild goes to the new client.
        /// </summary>
        private AtlasClientServiceClient _client;

        /// <summary>
        /// Builds and wires the first client right away, so _client is set once construction
        /// succeeds; any exception from InitClient propagates out of the constructor.
        /// </summary>
        public ClientServiceResilientProxy()
        {
            InitClient();
        }

        /// <summary>
        /// Stores the client and subscribes to its inner channel's Faulted event, so a channel
        /// fault triggers a close and rebuild without waiting for the next call. The handler is
        /// attached per client; each rebuild attaches a fresh one to the new channel.
        /// </summary>
        private void ShieldInstance(AtlasClientServiceClient client)
        {
            _client = client;
            _client.InnerChannel.Faulted += 
                (c, p) => HandleFaultedInstance();
        }

        /// <summary>
        /// Closes the current client and then builds a fresh one. The order matters: InitClient
        /// overwrites _client, after which the old client could no longer be reached to close it.
        /// </summary>
        private void HandleFaultedInstance()
        {
            CloseProxy(_client);
            InitClient();
        }

        /// <summary>
        /// Returns the client after replacing it if it is in the Faulted, Closing or Closed state.
        /// A client that is Created, Opening or Opened is returned as is, since a WCF client opens
        /// itself on its first call. The contract methods below read _client directly, so this
        /// state check applies only to callers that use the property.
        /// </summary>
        public AtlasClientServiceClient Instance
        {
            get
            {
                if (_client.State == CommunicationState.Faulted ||
                    _client.State == CommunicationState.Closed ||
                    _client.State == CommunicationState.Closing)
                {
                    HandleFaultedInstance();
                }
                return _client;
            }
        }

        /// <summary>
        /// Builds a named-pipe client for this machine's service address from the connection
        /// settings, replaces the serializer behavior on every operation, and registers the fault
        /// handler. Operation behaviors must be changed here, before the client opens on its first
        /// call, because WCF applies them when the channel factory opens.
        /// </summary>
        private void InitClient()
        {
            // determines the client app service url syntax
            string uri = ServiceUri;

            // Records the user and the pipe address that was tried, so a failed connection can be
            // traced to that address.
            AtlasEventLog.Write(string.Format("{0}:CyriRen.Atlas40.AtlasClientServiceApp.InitClient: Consuming Service '{1}'", MachineInfo.GetUserName(), uri));

            // Settings are read again on every rebuild and are not cached in this class.
            AtlasConnectionSettings cfg = ClientServiceIO.GetConnectionSettings();
            NetNamedPipeBinding binding = ClientService.NamedPipeBinding(cfg);
            EndpointAddress address = new EndpointAddress(uri);
            // _client is assigned here and again in ShieldInstance, with the same object.
            _client = new AtlasClientServiceClient(binding, address);
            //add PreserveReferencesOperationBehavior to all operations
            //DataContractSerializerOperationBehavior has preserve references shut off...so let's turn it on
            foreach (System.ServiceModel.Description.OperationDescription op in _client.ChannelFactory.Endpoint.Contract.Operations)
            {
                // Find returns null when the operation carries no
                // DataContractSerializerOperationBehavior, and the 'as' cast then also yields
                // null.
                var dataContractBehavior = op.Behaviors.Find<System.ServiceModel.Description.DataContractSerializerOperationBehavior>() as System.ServiceModel.Description.DataContractSerializerOperationBehavior;
                if (dataContractBehavior != null)
                {
                    // Without this removal, the operation would keep the default serializer
                    // behavior alongside the one added next.
                    op.Behaviors.Remove(dataContractBehavior);
                }
                // Added whether or not a default behavior was found, so every operation of this
                // client gets one.
                op.Behaviors.Add(new PreserveReferencesOperationBehavior(op));
            }

            // Fault handling is wired last, once the client is fully configured.
            ShieldInstance(_client);
        }

        /// <summary>
        /// Pipe address with a suffix from MachineInfo.GenerateHash, placed under the Global path
        /// segment. It is recomputed on every read, so each rebuild computes it again.
        /// </summary>
        private static string ServiceUri
        {
            get { return string.Format("net.pipe://localhost/Global/AtlasClientService/_{0}", MachineInfo.GenerateHash()); }
        }

        #region IAtlasClientService Members

        /// <summary>
        /// Passes straight through with no recovery, so a CommunicationException reaches the
        /// caller. The optional argument defaults to null and is forwarded unchanged.
        /// </summary>
        public string LabelPathDefault(string labelPathDefault = null)
        {
            return _client.LabelPathDefault(labelPathDefault);
        }

        /// <summary>
        /// Answers locally without calling the service: true if any process on this machine has the
        /// service host's exact process name or its .vshost variant. Names are compared
        /// case-sensitively. The second process list is fetched only when the first one has no
        /// match.
        /// </summary>
        public bool IsEndPointRunning()
        {
            return Process.GetProcesses().Any(p => p.ProcessName.Equals("CyriRen.Atlas40.AtlasClientServiceApp")) ||
                   Process.GetProcesses().Any(p => p.ProcessName.Equals("CyriRen.Atlas40.AtlasClientServiceApp.vshost"));
        }

        /// <summary>
        /// The service returns an IQueryResult, and the final 'as' cast turns any result that is
        /// not a QueryResult into null instead of throwing.
        /// </summary>
        public QueryResult GetDateInterval(string connectionName, string dataAreaId)
        {
            IQueryResult result;
            try
            {
                result = _client.GetDateInterval(connectionName, dataAreaId);
            }
            catch(CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                // This is the generated client's IsLoggedOn, not this class's wrapper, so an
                // EndpointNotFoundException here is not turned into false; it propagates, as does
                // any failure of the retried call.
                if (_client.IsLoggedOn())
                {
                    result = _client.GetDateInterval(connectionName, dataAreaId);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
            return result as QueryResult;
        }

        /// <summary>
        /// Unlike GetDateInterval, this retry runs without checking the logon state. A lost session
        /// therefore surfaces as whatever the second call throws, not as LoginRequiredException.
        /// </summary>
        public QueryResult GetDateIntervalWithNewSystemDate(string connectionName, string dataAreaId,
                                                            DateTime systemDate)
        {
            IQueryResult result;
            try
            {
                result = _client.GetDateIntervalWithNewSystemDate(connectionName, dataAreaId, systemDate);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                result = _client.GetDateIntervalWithNewSystemDate(connectionName, dataAreaId, systemDate);
            }
            return result as QueryResult;
        }

        /// <summary>
        /// Retries once, and only when the service still reports a logged-on user; a second
        /// communication failure is not caught.
        /// </summary>
        public DateTime GetSystemDate(string connectionName)
        {
            try
            {
                return _client.GetSystemDate(connectionName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if(_client.IsLoggedOn())
                {
                    return _client.GetSystemDate(connectionName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Same recovery as GetSystemDate, with nothing to return; the retry sends the same
        /// connection name and date unchanged.
        /// </summary>
        public void SetSystemDate(string connectionName, DateTime systemDate)
        {
            try
            {
                _client.SetSystemDate(connectionName, systemDate);
            }
            catch(CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    _client.SetSystemDate(connectionName, systemDate);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        /// <summary>
        /// EndpointNotFoundException derives from CommunicationException, so its catch must come
        /// first; when no service is listening, the answer is false. Any other communication error
        /// gets one unguarded retry, whose failure propagates.
        /// </summary>
        public bool IsLoggedOn()
        {
            try
            {
                return _client.IsLoggedOn();
            }
            catch (EndpointNotFoundException e)
            {
                AtlasEventLog.Write(e);
                return false;
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                return _client.IsLoggedOn();
            }
        }

        /// <summary>
        /// No recovery; a communication error during logoff propagates to the caller.
        /// </summary>
        public void Logoff()
        {
            _client.Logoff();
        }

        /// <summary>
        /// On retry the same list object is passed again, so the whole batch is sent a second time
        /// rather than only the unsent part.
        /// </summary>
        public List<TransactionLog> UploadData(List<QueryResult> data)
        {
            try
            {
                return _client.UploadData(data);
            }
            catch(CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.UploadData(data);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// The QueryResult is forwarded to the service and the service's TransactionLog is
        /// returned; no validation logic runs in this class.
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
        /// Forwards the value list and enum type name with the logon-checked single retry; the
        /// integers come back from the service as they are.
        /// </summary>
        public List<int> ResolveEnum(string connectionName, List<string> enumValue, string enumType)
        {
            try
            {
                return _client.ResolveEnum(connectionName, enumValue, enumType);
            }
            catch(CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.ResolveEnum(connectionName, enumValue, enumType);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Same logon-checked single retry; the DataPlatform value is returned exactly as the
        /// service sends it.
        /// </summary>
        public DataPlatform GetDataPlatform(string connectionName)
        {
            try
            {
                return _client.GetDataPlatform(connectionName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.GetDataPlatform(connectionName);
                }
                throw new LoginRequiredException();
            }

        }

        /// <summary>
        /// Returns the service's string unparsed, using the same logon-checked retry as
        /// GetDataPlatform.
        /// </summary>
        public string GetDataPlatforms()
        {
	        try
	        {
		        return _client.GetDataPlatforms();
	        }
	        catch(CommunicationException e)
	        {
				AtlasEventLog.Write(RECOVERY_MESSAGE, e);
		        if (_client.IsLoggedOn())
		        {
					return _client.GetDataPlatforms();
		        }
		        throw new LoginRequiredException();
	        }
		}

        /// <summary>
        /// Recovery as in the other lookups: one retry if still logged on, otherwise
        /// LoginRequiredException.
        /// </summary>
        public string GetServerVersionNumber()
        {
            try
            {
                return _client.GetServerVersionNumber();
            }
            catch(CommunicationException e)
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
        /// The license calls from here through ValidateLicense forward directly with no recovery,
        /// so any communication failure reaches the caller.
        /// </summary>
        public bool IsServerBasedLicensing(string connectionName, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return _client.IsServerBasedLicensing(connectionName, proxyUserName, proxyDomain, proxyPassword);
        }

        /// <summary>
        /// The license details, user name and proxy credentials are passed through unchanged and
        /// are not kept in this class.
        /// </summary>
        public string ActivateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword, ConcurrentLicenseType concurrentLicenseType)
        {
            return _client.ActivateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, concurrentLicenseType);
        }

        /// <summary>
        /// Forwards the connection name, user name and proxy credentials and returns the service's
        /// answer unchanged.
        /// </summary>
        public bool LicenseExist(string connectionName, string userName, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return _client.LicenseExist(connectionName, userName, proxyUserName, proxyDomain, proxyPassword);
        }
        #endregion
        #region IAtlasClientService Members


        /// <summary>
        /// Unlike the other license calls, this one takes no connection name.
        /// </summary>
        public License GetLicense()
        {
            return _client.GetLicense();
        }

        /// <summary>
        /// Forwards the license details with the connection name and credentials, returning the
        /// service's string as is.
        /// </summary>
        public string ValidateLicense(string connectionName, License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return _client.ValidateLicense(connectionName, licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword);
        }

        /// <summary>
        /// Returns the pattern string as the service sends it, with the logon-checked single retry.
        /// </summary>
        public string GetShortDatePattern(string connectionName)
        {
            try
            {
                return _client.GetShortDatePattern(connectionName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.GetShortDatePattern(connectionName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Retried once without a logon check, since this call is what sets up the session; a
        /// second failure propagates. The password is only passed along, not stored.
        /// </summary>
        public void Logon(string machineName, string username, string domain, bool isNamedUser, CultureInfo locale, string password, AtlasUserConfig config)
        {
            try
            {
                _client.Logon(machineName, username, domain, isNamedUser, locale, password, config);
            }
            catch(CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                _client.Logon(machineName, username, domain, isNamedUser, locale, password, config);
            }
        }

        /// <summary>
        /// Retried once with no logon check, so the retry does not depend on an existing session; a
        /// second failure propagates.
        /// </summary>
        public IList<DataConnection> DataConnections()
        {
            try
            {
                return _client.DataConnections();
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                return _client.DataConnections();   
            }
        }

        /// <summary>
        /// Fetches every connection through DataConnections, with its retry, and picks the first
        /// for which AreEqual matches the name. If nothing matches and exactly one connection
        /// exists, that one is returned: with connections [A] and name B the result is A; with [A,
        /// C] and name B, or with no connections, the result is null.
        /// </summary>
        public DataConnection GetDataConnection(string connectionName)
        {
            var result = DataConnections();
            var found = result.Where(con => con.AreEqual(connectionName)).FirstOrDefault();
            if(found == null && result.Count == 1)
            {
                // automatic assignment of the only thing available
                found = result.FirstOrDefault();
            }
            return found;
        }

        /// <summary>
        /// Like DataConnections, retried once without a logon check; the second call's result or
        /// exception goes to the caller.
        /// </summary>
        public bool DataConnectionAvailable(string connectionName)
        {
            try
            {
                return _client.DataConnectionAvailable(connectionName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                return _client.DataConnectionAvailable(connectionName);
            }
        }

        /// <summary>
        /// Forwards without recovery; null is passed through when no argument is given.
        /// </summary>
        public string UserLanguage(string userLanguage = null)
        {
            return _client.UserLanguage(userLanguage);
        }

        /// <summary>
        /// Retry without a logon check, like DataConnections; GetLabelsByLanguage's shorter
        /// overload does not use this wrapper.
        /// </summary>
        public string ConnectionNameDefault()
        {
            try
            {
                return _client.ConnectionNameDefault();
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                return _client.ConnectionNameDefault();
            }
        }

        /// <summary>
        /// Same unguarded single retry as ConnectionNameDefault.
        /// </summary>
        public string ConfigName()
        {
            try
            {
                return _client.ConfigName();
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                return _client.ConfigName();
            }
        }

        /// <summary>
        /// Single-label lookup with the logon-checked retry; GetLabelsByLanguage fetches many
        /// labels in one call.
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
                if(_client.IsLoggedOn())
                {
                    return _client.GetLabelByLanguage(labelIdentifier, language);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Reads the default connection name straight from the client, outside any recovery, so a
        /// communication error there propagates before the labels are asked for. The three-argument
        /// overload then supplies the retry.
        /// </summary>
        public Dictionary<string, string> GetLabelsByLanguage(List<string> labelIdentifier, string language)
        {
            return GetLabelsByLanguage(_client.ConnectionNameDefault(), labelIdentifier, language);
        }

        /// <summary>
        /// The identifier list is sent as is on both attempts, and the dictionary is returned as
        /// the service builds it.
        /// </summary>
        public Dictionary<string, string> GetLabelsByLanguage(string connectionName, List<string> labelIdentifier, string language)
        {
            try
            {
                return _client.GetLabelsByLanguage(connectionName, labelIdentifier, language);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.GetLabelsByLanguage(connectionName, labelIdentifier, language);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// The Aot lookups that follow all take the connection name first and use the logon-checked
        /// single retry, returning the service's objects unchanged.
        /// </summary>
        public List<AtlasCommon.AxType.Aot> AotTableList(string connectionName)
        {
            try
            {
                return _client.AotTableList(connectionName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotTableList(connectionName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// The criteria string is forwarded unchanged; no matching happens on this side.
        /// </summary>
        public List<AtlasCommon.AxType.Aot> AotTableSearch(string connectionName, string criteria)
        {
            try
            {
                return _client.AotTableSearch(connectionName, criteria);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotTableSearch(connectionName, criteria);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Lists enums; AotEnum then fetches one of them by numeric id.
        /// </summary>
        public List<AtlasCommon.AxType.Aot> AotEnumList(string connectionName)
        {
            try
            {
                return _client.AotEnumList(connectionName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotEnumList(connectionName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Same pattern for extended data types; AotExtendedDataType fetches one by id.
        /// </summary>
        public List<AtlasCommon.AxType.Aot> AotExtendedDataTypesList(string connectionName)
        {
            try
            {
                return _client.AotExtendedDataTypesList(connectionName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotExtendedDataTypesList(connectionName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// The refresh flag is passed unchanged on both the first call and the retry.
        /// </summary>
        public AtlasCommon.AxType.Aot AotTable(string connectionName, string tableName, bool refresh)
        {
            try
            {
                return _client.AotTable(connectionName, tableName, refresh);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotTable(connectionName, tableName, refresh);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Takes a numeric id; LabelToName gets that id from EnumNameToId before calling this.
        /// </summary>
        public AtlasCommon.AxType.Aot AotEnum(string connectionName, int enumId)
        {
            try
            {
                return _client.AotEnum(connectionName, enumId);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotEnum(connectionName, enumId);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Fetches one extended data type by numeric id, with the logon-checked retry.
        /// </summary>
        public AtlasCommon.AxType.Aot AotExtendedDataType(string connectionName, int edtId)
        {
            try
            {
                return _client.AotExtendedDataType(connectionName, edtId);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotExtendedDataType(connectionName, edtId);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Same shape as AotTable, for views; refresh is forwarded as given.
        /// </summary>
        public AtlasCommon.AxType.Aot AotView(string connectionName, string viewName, bool refresh)
        {
            try
            {
                return _client.AotView(connectionName, viewName, refresh);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotView(connectionName, viewName, refresh);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Forwards the table and field names; the returned Aot comes from the service unchanged.
        /// </summary>
        public AtlasCommon.AxType.Aot AotMainTable(string connectionName, string tableName, string fieldName)
        {
            try
            {
                return _client.AotMainTable(connectionName, tableName, fieldName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotMainTable(connectionName, tableName, fieldName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Menu item lookups come in list and single-item pairs for display, output and action
        /// items, all with the same recovery.
        /// </summary>
        public List<AtlasCommon.AxType.Aot> AotDisplayMenuItemsList(string connectionName)
        {
            try
            {
                return _client.AotDisplayMenuItemsList(connectionName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotDisplayMenuItemsList(connectionName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Single display menu item by name; the name is not checked here.
        /// </summary>
        public AtlasCommon.AxType.Aot AotDisplayMenuItem(string connectionName, string menuItemName)
        {
            try
            {
                return _client.AotDisplayMenuItem(connectionName, menuItemName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotDisplayMenuItem(connectionName, menuItemName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// List of output menu items, with the same recovery as the display list.
        /// </summary>
        public List<AtlasCommon.AxType.Aot> AotOutputMenuItemsList(string connectionName)
        {
            try
            {
                return _client.AotOutputMenuItemsList(connectionName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotOutputMenuItemsList(connectionName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Single output menu item by name.
        /// </summary>
        public AtlasCommon.AxType.Aot AotOutputMenuItem(string connectionName, string menuItemName)
        {
            try
            {
                return _client.AotOutputMenuItem(connectionName, menuItemName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotOutputMenuItem(connectionName, menuItemName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// List of action menu items.
        /// </summary>
        public List<AtlasCommon.AxType.Aot> AotActionMenuItemsList(string connectionName)
        {
            try
            {
                return _client.AotActionMenuItemsList(connectionName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotActionMenuItemsList(connectionName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Single action menu item by name.
        /// </summary>
        public AtlasCommon.AxType.Aot AotActionMenuItem(string connectionName, string menuItemName)
        {
            try
            {
                return _client.AotActionMenuItem(connectionName, menuItemName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotActionMenuItem(connectionName, menuItemName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// The DataSource object is sent again as is on retry.
        /// </summary>
        public string FieldNameToLabel(string connectionName, DataSource dataSource, string fieldName)
        {
            try
            {
                return _client.FieldNameToLabel(connectionName, dataSource, fieldName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.FieldNameToLabel(connectionName, dataSource, fieldName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Same arguments as FieldNameToLabel; returns the type string from the service.
        /// </summary>
        public string FieldNameToType(string connectionName, DataSource dataSource, string fieldName)
        {
            try
            {
                return _client.FieldNameToType(connectionName, dataSource, fieldName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.FieldNameToType(connectionName, dataSource, fieldName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Used by LabelToName to turn an enum type name into the id that AotEnum expects.
        /// </summary>
        public int EnumNameToId(string connectionName, string enumName)
        {
            try
            {
                return _client.EnumNameToId(connectionName, enumName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.EnumNameToId(connectionName, enumName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Resolves a single enum element by enum name and element name.
        /// </summary>
        public int EnumValueNameToId(string connectionName, string enumName, string enumValueName)
        {
            try
            {
                return _client.EnumValueNameToId(connectionName, enumName, enumValueName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.EnumValueNameToId(connectionName, enumName, enumValueName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Returns the service's id for a type name, with the logon-checked retry.
        /// </summary>
        public int TypeNameToId(string connectionName, string typeName)
        {
            try
            {
                return _client.TypeNameToId(connectionName, typeName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.TypeNameToId(connectionName, typeName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// The reverse of the enum labels the results show: range values of enum fields that are
        /// labels of the enum's elements become the elements' names (matched ignoring case, each of
        /// several comma-separated values, a leading "!" kept). Other values are left as they are.
        /// </summary>
        public void LabelToName(Query query)
        {
            // Every lookup for this query uses its data connection's name.
            string connectionName = query.DataConnection.Name;
            foreach (DataSource dataSource in query.DataSources)
            {
                // The table definition is fetched lazily, once per data source, and only when that
                // data source has a range with a non-empty string value. If AotByName returns
                // null, table stays null and the next such range asks again.
                AtlasCommon.AxType.Aot table = null;
                foreach (Field range in dataSource.RangeFields.Values)
                {
                    // Non-string values become null through the 'as' cast and are skipped like
                    // empty strings.
                    string value = range.Value as string;
                    if (string.IsNullOrEmpty(value))
                    {
                        continue;
                    }
                    if (table == null)
                    {
                        table = AotByName(connectionName, dataSource.Name);
                    }

                    AtlasCommon.AxType.AxField field;
                    string type, enumType;
                    // A range is left alone unless the table has a field of that name whose Type
                    // attribute is exactly "Enum" and which also has an EnumType attribute.
                    if (table == null || !table.Fields.TryGetValue(range.Name, out field)
                        || !field.Attributes.TryGetValue("Type", out type) || type != "Enum"
                        || !field.Attributes.TryGetValue("EnumType", out enumType))
                    {
                        continue;
                    }

                    // Labels are matched with a current-culture, case-insensitive comparison; when
                    // two elements share a label, the first one seen keeps it. The enum is fetched
                    // again for each matching range, at two service calls per range.
                    var names = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
                    foreach (var element in AotEnum(connectionName, EnumNameToId(connectionName, enumType)).Fields.Values)
                    {
                        string label, name;
                        if (element.Attributes.TryGetValue("Label", out label) && element.Attributes.TryGetValue("Name", out name) && !names.ContainsKey(label))
                        {
                            names.Add(label, name);
                        }
                    }

                    // Example with label "In stock" for element InStock: the value "in stock, !In
                    // Stock,Other" becomes "InStock,!InStock,Other". Only one leading "!" is set
                    // aside, so "!!x" looks up "!x". Parts that do not match keep their original
                    // text, spaces included.
                    string[] values = value.Split(',');
                    for (int i = 0; i < values.Length; i++)
                    {
                        string item = values[i].Trim();
                        string prefix = item.StartsWith("!") ? "!" : string.Empty;
                        string name;
                        if (names.TryGetValue(item.Substring(prefix.Length), out name))
                        {
                            values[i] = prefix + name;
                        }
                    }
                    // The value is always rewritten, joined with plain commas, even when no part
                    // matched.
                    range.Value = string.Join(",", values);
                }
            }
        }

        /// <summary>
        /// Forwards language and search text unchanged and returns the service's dictionary.
        /// </summary>
        public Dictionary<string, string> LabelSearch(string connectionName, string language, string searchCriteria)
        {
            try
            {
                return _client.LabelSearch(connectionName, language, searchCriteria);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.LabelSearch(connectionName, language, searchCriteria);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Also called by LabelToName, so a lost session there surfaces as LoginRequiredException
        /// from this method.
        /// </summary>
        public AtlasCommon.AxType.Aot AotByName(string connectionName, string aotName)
        {
            try
            {
                return _client.AotByName(connectionName, aotName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.AotByName(connectionName, aotName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Returns the cached result for the named cache as the service sends it, with the
        /// logon-checked retry.
        /// </summary>
        public QueryResult GetCacheData(string connectionName, string cacheName)
        {
            try
            {
                return _client.GetCacheData(connectionName, cacheName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.GetCacheData(connectionName, cacheName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Every path either assigns result or throws, so null is returned only when the service
        /// itself returns null.
        /// </summary>
        public AtlasCommon.AxType.Aot AotDataSourceGet(string connectionName, DataSource dataSource)
        {
            AtlasCommon.AxType.Aot result = null;
            try
            {
                result = _client.AotDataSourceGet(connectionName, dataSource);
            }
            catch(CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if(_client.IsLoggedOn())
                {
                    result = _client.AotDataSourceGet(connectionName, dataSource);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
            return result;
        }

        /// <summary>
        /// The query object is resent unchanged on retry; the string result is returned unparsed.
        /// </summary>
        public string RunCacheQuery(Query query)
        {
            try
            {
                return _client.RunCacheQuery(query);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.RunCacheQuery(query);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Retrying may run the same query on the service twice.
        /// </summary>
        public QueryResult QueryGet(Query query)
        {
            try
            {
                return _client.QueryGet(query);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.QueryGet(query);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Returns the service's path string; nothing is checked on disk here.
        /// </summary>
        public string SharedDataPath()
        {
            try
            {
                return _client.SharedDataPath();
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.SharedDataPath();
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Returns the Query stored for the named cache, with the usual logon-checked retry.
        /// </summary>
        public Query GetCacheQuery(string connectionName, string cacheName)
        {
            try
            {
                return _client.GetCacheQuery(connectionName, cacheName);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.GetCacheQuery(connectionName, cacheName);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// The snapshot location is forwarded, and the path comes back from the service unchanged.
        /// </summary>
        public string DataPath(Dataview.SnapshotLocation snapshotLocation)
        {
            try
            {
                return _client.DataPath(snapshotLocation);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.DataPath(snapshotLocation);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Returns the service's string array for the query as is.
        /// </summary>
        public string[] Table(Query query)
        {
            try
            {
                return _client.Table(query);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.Table(query);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Like QueryGet, but also forwards resolveEnum unchanged on both attempts.
        /// </summary>
        public QueryResult QueryGetOverload(Query query, bool resolveEnum)
        {
            try
            {
                return _client.QueryGetOverload(query, resolveEnum);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.QueryGetOverload(query, resolveEnum);
                }
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// The double is returned as the service computes it; no rounding happens here.
        /// </summary>
        public double Balance(Query query)
        {
            try
            {
                return _client.Balance(query);
            }
            catch (CommunicationException e)
            {
                AtlasEventLog.Write(RECOVERY_MESSAGE, e);
                if (_client.IsLoggedOn())
                {
                    return _client.Balance(query);
                }
                throw new LoginRequiredException();
            }
        }


        #endregion
    }
}
