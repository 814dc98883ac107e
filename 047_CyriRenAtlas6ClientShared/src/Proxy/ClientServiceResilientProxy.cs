/*
 * Wraps a WCF client for the local Atlas client service, reached over a named pipe whose address
 * ends in a machine-derived hash, and exposes the same IAtlasClientService operations to callers.
 * Construction and fault recovery both go through InitClient. On its first run, InitClient opens a
 * short-lived client with a 10-second receive timeout only to fetch the service's connection
 * settings, caches them, and then builds the working client from them. Most operations call the
 * inner client and, on a CommunicationException, log a shared recovery message and call it a
 * second time; many first check that a session is still logged on and throw LoginRequiredException
 * when it is not. A few operations, such as logon, licence and cache creation, pass straight
 * through with no second attempt, and logging goes through three WriteLog overloads gated by one
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Client;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.Common.CustomWCFAttributes;

namespace CyriRen.Atlas6.Client.Shared.Proxy
{
    /// <summary>
    /// Resilient proxy (restores faulted channel, tries-again to connection... etc)
    /// </summary>
    public class ClientServiceResilientProxy : ResilientProxy<AtlasClientServiceClient, IAtlasClientService>, IAtlasClientService
    {
        /// <summary>
        /// Settings returned by the service on the first InitClient run. Once set, they are reused
        /// by every later rebuild, so a client recreated after a fault gets the same binding values
        /// without another settings request; nothing in this class resets the field.
        /// </summary>
        ConnectionSettings _connectionSettings;
        /// <summary>
        /// Written together with the caught exception each time an operation is about to make its
        /// second attempt.
        /// </summary>
        private const string RECOVERY_MESSAGE = "Trying to recover from a communication error/faulted state connection.";

        /// <summary>
        /// Gates all three WriteLog overloads; it starts out true.
        /// </summary>
        private bool IsEnableLogging { get; set; } = true;

        #region Constructors/Destructors
        public ClientServiceResilientProxy()
        {
            // The working client is built here, and InitClient's settings request runs during
            // construction, so a service that cannot be reached makes the constructor itself
            // throw.
            InitClient();
        }

        /// <summary>
        /// Base-class hook for a faulted instance. The old client is closed before InitClient
        /// replaces Proxy, and because _connectionSettings is already set by then, the rebuild
        /// skips the bootstrap settings request and goes straight to the working client.
        /// </summary>
        protected override void HandleFaultedInstance()
        {
            CloseProxy();
            InitClient();
        }

        #endregion
        #region Private methods

        private void InitClient()
        {
            // Read once so the log line and both clients built below use the same address value.
            var uri = ServiceUri;
            // Records the current user name and the pipe address each time a client is built, both
            // at construction and on a fault rebuild.
            string text = string.Format("{0}:CyriRen.Atlas6.Client.InitClient: Consuming Service '{1}'", MachineInfo.GetUserName(), uri);
            WriteLog(text);

            // Only the first run takes this path. The real binding needs the service's own
            // settings, so a temporary client connects with settings whose only assigned value is
            // a receive timeout of 0 h, 0 min, 10 s.
            if (_connectionSettings == null)
            {
                Proxy = new AtlasClientServiceClient(ClientService.NamedPipeBinding(new ConnectionSettings { ReceiveTimeout = new TimeSpan(0, 0, 10) }), new EndpointAddress(uri));
                // If this request throws, the exception leaves InitClient with _connectionSettings
                // still null, so the next InitClient run attempts the bootstrap again.
                _connectionSettings = Proxy.GetConnectionSettings();
                // The temporary client is closed before Proxy is reassigned below, so it is not
                // left open next to the working client.
                CloseProxy();
            }

            // Working client: the same pipe address, but its binding is now built from the
            // settings the service returned.
            Proxy = new AtlasClientServiceClient(ClientService.NamedPipeBinding(_connectionSettings), new EndpointAddress(uri));

            // Applied to the new client's channel factory before ShieldInstance runs and before
            // any operation is called through this client.
            Proxy.ChannelFactory.ApplyMaxItemsInObjectGraphBehavior();

            // Runs last, once Proxy refers to the fully configured client.
            ShieldInstance();
        }

        #region Properties
        /// <summary>
        /// Generate WCF URL's on the fly; to prevent port sharing...
        /// </summary>
        private static String ServiceUri { get { return string.Format("net.pipe://localhost/Global/Atlas6/ClientService/_{0}", MachineInfo.GenerateHash()); } }


        #endregion

        #endregion
        #region Public methods
        public bool IsEndPointRunning()
        {
            // Looks only for a local process by name, either the client executable or its Visual
            // Studio hosting process, and never touches the pipe endpoint. The process list is
            // fetched once per name, and the second fetch is skipped when the first one already
            // finds a match.
            return Process.GetProcesses().Any(p => p.ProcessName.Equals("CyriRen.Atlas6.Client"))
                || Process.GetProcesses().Any(p => p.ProcessName.Equals("CyriRen.Atlas6.Client.vshost"));
        }

        public ConnectionSettings GetConnectionSettings()
        {
            // No login check on this path: a CommunicationException is logged and the call is
            // repeated once, and an exception from that second call reaches the caller.
            try
            {
                return Proxy.GetConnectionSettings();
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                return Proxy.GetConnectionSettings();

            }
        }

        public DateTime GetSystemDate(string connectionName)
        {
            // Shape shared by most operations below. Example: the first GetSystemDate throws a
            // CommunicationException; the error is logged; if IsLoggedOn then returns true, the
            // result of the second GetSystemDate is returned, and if it returns false,
            // LoginRequiredException is thrown instead.
            try
            {
                return Proxy.GetSystemDate(connectionName);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                // The check goes to the inner client directly rather than through this class's
                // IsLoggedOn, so a communication error raised by the check itself reaches the
                // caller instead of becoming false.
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetSystemDate(connectionName);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public void SetSystemDate(string connectionName, DateTime systemDate)
        {
            try
            {
                // Same two-attempt shape as GetSystemDate, with no value to return; an exception
                // from the second SetSystemDate is not caught.
                Proxy.SetSystemDate(connectionName, systemDate);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    Proxy.SetSystemDate(connectionName, systemDate);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public bool IsLoggedOn()
        {
            try
            {
                // Unlike the other operations, an unreachable endpoint is answered with false
                // instead of an exception.
                return Proxy.IsLoggedOn();
            }
            catch (EndpointNotFoundException ex)
            {
                // EndpointNotFoundException derives from CommunicationException, so this clause
                // has to stay above the general one. It logs the exception without the recovery
                // message.
                WriteLog(ex);
                return false;
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                // Any other communication error gets one more attempt, and an exception from that
                // attempt is not caught here.
                return Proxy.IsLoggedOn();
            }
        }

        public void Logoff()
        {
            try
            {
                // Logoff retries without a login check, so the second attempt is made even when no
                // session is active.
                Proxy.Logoff();
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                Proxy.Logoff();
            }
        }

        /// <summary>
        /// Proxy function
        /// </summary>
        /// <returns></returns>
        public bool LogoffServerServiceConnection(Guid serviceId)
        {
            // Each path either assigns result from a service call or throws, so the initial false
            // is not what gets returned.
            bool result = false;
            try
            {
                result = Proxy.LogoffServerServiceConnection(serviceId);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                // Second attempt without a login check; its exception propagates.
                result = Proxy.LogoffServerServiceConnection(serviceId);
            }
            return result;
        }

        /// <summary>
        /// Proxy function
        /// </summary>
        /// <param name="data"></param>
        public List<TransactionLog> UploadData(List<IQueryResult> data)
        {
            try
            {
                // Returns the transaction logs from whichever attempt succeeds; the same data list
                // is passed to both attempts.
                return Proxy.UploadData(data);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                // The upload is repeated only when a logged-on session remains; otherwise the
                // caller gets LoginRequiredException and no second upload is sent.
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.UploadData(data);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public TransactionLog PerformClientSideValidation(IQueryResult data)
        {
            try
            {
                // Validation result from the first successful attempt; the second attempt depends
                // on the login check.
                return Proxy.PerformClientSideValidation(data);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.PerformClientSideValidation(data);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public List<int> ResolveEnum(string connectionName, List<string> enumValue, string enumType)
        {
            try
            {
                // The value names and type name go to the service unchanged on both attempts.
                return Proxy.ResolveEnum(connectionName, enumValue, enumType);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.ResolveEnum(connectionName, enumValue, enumType);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public DataPlatform GetDataPlatform(string connectionName)
        {
            try
            {
                // Logged-on check before the second attempt, as in GetSystemDate.
                return Proxy.GetDataPlatform(connectionName);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetDataPlatform(connectionName);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public string GetDataPlatforms()
        {
            try
            {
                // Takes no connection name, but still needs a logged-on session for its second
                // attempt.
                return Proxy.GetDataPlatforms();
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetDataPlatforms();
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public string GetServerVersionNumber()
        {
            try
            {
                // Version text from the service, retried once while logged on.
                return Proxy.GetServerVersionNumber();
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetServerVersionNumber();
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public License GetLicense()
        {
            // No try/catch here: any communication error goes to the caller unchanged and nothing
            // is logged.
            return Proxy.GetLicense();
        }

        public string GetShortDatePattern(string connectionName)
        {
            try
            {
                // Pattern text for the named connection, retried once while logged on.
                return Proxy.GetShortDatePattern(connectionName);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetShortDatePattern(connectionName);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public virtual Dictionary<Guid, LogonResult> Logon(CultureInfo locale, ApplicationConfig applicationConfig, ClientConfig clientConfig)
        {
            // Passed straight through with no second attempt and no logging; virtual, so a
            // subclass can replace it.
            return Proxy.Logon(locale, applicationConfig, clientConfig);
        }

        /// <summary>
        /// Proxy function
        /// </summary>
        /// <param name="service"></param>
        /// <param name="servicesLogonDetails"></param>
        /// <returns></returns>
        public LogonResult LogonService(Service service, ServicesLogonDetails servicesLogonDetails)
        {
            // Passed straight through with no second attempt and no logging.
            return Proxy.LogonService(service, servicesLogonDetails);
        }

        /// <summary>
        /// Proxy function
        /// </summary>
        /// <returns></returns>
        public IList<Service> DataConnections()
        {
            try
            {
                // Retried without a login check, so a connection list can still be fetched with no
                // active session.
                return Proxy.DataConnections();
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                return Proxy.DataConnections();
            }
        }

        /// <summary>
        /// Proxy function
        /// </summary>
        /// <returns></returns>
        public ClientConfig GetClientConfig()
        {
            try
            {
                // Retried without a login check; the second call's exception propagates.
                return Proxy.GetClientConfig();
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                return Proxy.GetClientConfig();
            }
        }

        /// <summary>
        /// Proxy function
        /// </summary>
        /// <returns></returns>
        public ApplicationConfig GetApplicationConfig()
        {
            try
            {
                // Retried without a login check, as with GetClientConfig.
                return Proxy.GetApplicationConfig();
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                return Proxy.GetApplicationConfig();
            }
        }

        /// <summary>
        /// Proxy function
        /// </summary>
        /// <param name="connectionName"></param>
        /// <returns></returns>
        public Service GetDataConnection(string connectionName)
        {
            try
            {
                // Retried without a login check; a second failure reaches the caller.
                return Proxy.GetDataConnection(connectionName);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                return Proxy.GetDataConnection(connectionName);
            }
        }

        public string GetAtlasRibbonText()
        {
            // Passed straight through; failures are neither logged nor retried.
            return Proxy.GetAtlasRibbonText();
        }

        public void CreateCache(Entity entity, List<object[]> data)
        {
            // Passed straight through with no second attempt, so a failed cache creation is
            // reported once, to the caller.
            Proxy.CreateCache(entity, data);
        }

        public string UserLanguage(string userLanguage = null)
        {
            // The null default is forwarded to the service as it is.
            return Proxy.UserLanguage(userLanguage);
        }

        public string GetLabelByLanguage(string labelIdentifier, string language)
        {
            try
            {
                // Single label lookup, retried once while a session is logged on.
                return Proxy.GetLabelByLanguage(labelIdentifier, language);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetLabelByLanguage(labelIdentifier, language);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }
        public Dictionary<string, string> GetLabelsByLanguage(List<string> labelIdentifier, string language)
        {
            // Forwards a null connection name to the three-argument overload, so it shares that
            // method's retry and login check.
            return GetLabelsByLanguage(null, labelIdentifier, language);
        }

        public Dictionary<string, string> GetLabelsByLanguage(string connectionName, List<string> labelIdentifier, string language)
        {
            try
            {
                // Both attempts receive the same identifier list and language.
                return Proxy.GetLabelsByLanguage(connectionName, labelIdentifier, language);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetLabelsByLanguage(connectionName, labelIdentifier, language);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public double BalanceUnion(IUnionQuery query, string formula)
        {
            try
            {
                // Numeric result from the service for the query and formula, retried once while
                // logged on.
                return Proxy.BalanceUnion(query, formula);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.BalanceUnion(query, formula);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public IQueryResult RunUnionQuery(IUnionQuery query, bool resolveEnum)
        {
            try
            {
                // The resolveEnum flag is passed to both attempts unchanged.
                return Proxy.RunUnionQuery(query, resolveEnum);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.RunUnionQuery(query, resolveEnum);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public IQueryResult RunQuery(IMasterQuery query, bool resolveEnum)
        {
            try
            {
                // Same as RunUnionQuery, but for a master query.
                return Proxy.RunQuery(query, resolveEnum);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.RunQuery(query, resolveEnum);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public List<Entity> EntityList(string connectionName)
        {
            try
            {
                // Entity list for the named connection, retried once while logged on.
                return Proxy.EntityList(connectionName);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.EntityList(connectionName);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public List<Entity> EntitySearch(string connectionName, string criteria)
        {
            try
            {
                // The search criteria string goes to the service unchanged on both attempts.
                return Proxy.EntitySearch(connectionName, criteria);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.EntitySearch(connectionName, criteria);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public List<Entity> EnumList(string connectionName)
        {
            try
            {
                // Retried once while logged on, like EntityList.
                return Proxy.EnumList(connectionName);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.EnumList(connectionName);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public List<Entity> ExtendedDataTypesList(string connectionName)
        {
            try
            {
                // Retried once while logged on, like EntityList.
                return Proxy.ExtendedDataTypesList(connectionName);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.ExtendedDataTypesList(connectionName);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public Entity Entity(string connectionName, string tableName, bool refresh)
        {
            try
            {
                // The refresh flag is forwarded unchanged on both attempts.
                return Proxy.Entity(connectionName, tableName, refresh);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.Entity(connectionName, tableName, refresh);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public Entity Enum(string connectionName, int enumId)
        {
            try
            {
                // Lookup by numeric enum id, retried once while logged on.
                return Proxy.Enum(connectionName, enumId);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.Enum(connectionName, enumId);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public Entity ExtendedDataType(string connectionName, int edtId)
        {
            try
            {
                // Lookup by numeric id, retried once while logged on.
                return Proxy.ExtendedDataType(connectionName, edtId);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.ExtendedDataType(connectionName, edtId);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public Entity View(string connectionName, string viewName, bool refresh)
        {
            try
            {
                // Same shape as Entity, for a view name.
                return Proxy.View(connectionName, viewName, refresh);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.View(connectionName, viewName, refresh);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public Entity MainTable(string connectionName, string tableName, string fieldName)
        {
            try
            {
                // All three names go to both attempts unchanged.
                return Proxy.MainTable(connectionName, tableName, fieldName);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.MainTable(connectionName, tableName, fieldName);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public string FieldNameToLabel(string connectionName, DataSource dataSource, string fieldName)
        {
            try
            {
                // Label text for the field, retried once while logged on.
                return Proxy.FieldNameToLabel(connectionName, dataSource, fieldName);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.FieldNameToLabel(connectionName, dataSource, fieldName);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public string FieldNameToType(string connectionName, DataSource dataSource, string fieldName)
        {
            try
            {
                // Type text for the field, retried once while logged on.
                return Proxy.FieldNameToType(connectionName, dataSource, fieldName);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.FieldNameToType(connectionName, dataSource, fieldName);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public int EnumNameToId(string connectionName, string enumName)
        {
            try
            {
                // Id returned by the service for the enum name; on a failed login check the caller
                // gets LoginRequiredException instead of an id.
                return Proxy.EnumNameToId(connectionName, enumName);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.EnumNameToId(connectionName, enumName);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public int EnumValueNameToId(string connectionName, string enumName, string enumValueName)
        {
            try
            {
                // Id lookup for one value within the named enum, retried once while logged on.
                return Proxy.EnumValueNameToId(connectionName, enumName, enumValueName);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.EnumValueNameToId(connectionName, enumName, enumValueName);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public int TypeNameToId(string connectionName, string typeName)
        {
            try
            {
                // Id returned by the service for the type name, retried once while logged on.
                return Proxy.TypeNameToId(connectionName, typeName);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.TypeNameToId(connectionName, typeName);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }


        public Dictionary<string, string> LabelSearch(string connectionName, string language, string searchCriteria)
        {
            try
            {
                // Dictionary returned by the service for the search, retried once while logged on.
                return Proxy.LabelSearch(connectionName, language, searchCriteria);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.LabelSearch(connectionName, language, searchCriteria);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public Entity EntityDataSourceGet(string connectionName, DataSource dataSource)
        {
            // Each path either assigns result from the service or throws, so this initial null is
            // not what gets returned.
            Entity result = null;
            try
            {
                result = Proxy.EntityDataSourceGet(connectionName, dataSource);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    result = Proxy.EntityDataSourceGet(connectionName, dataSource);
                }
                else
                    throw new LoginRequiredException();
            }
            return result;
        }

        public Entity EntityByName(string connectionName, string aotName)
        {
            try
            {
                // Lookup by aotName as given, retried once while logged on.
                return Proxy.EntityByName(connectionName, aotName);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.EntityByName(connectionName, aotName);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public String RunCacheQuery(IUnionQuery query)
        {
            try
            {
                // Text result of the cache query, retried once while logged on.
                return Proxy.RunCacheQuery(query);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.RunCacheQuery(query);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public IQueryResult GetDateInterval(string connectionName, string dataAreaId)
        {
            try
            {
                // Query result for the connection and data area, retried once while logged on.
                return Proxy.GetDateInterval(connectionName, dataAreaId);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetDateInterval(connectionName, dataAreaId);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public IQueryResult GetDateIntervalWithNewSystemDate(string connectionName, string dataAreaId, DateTime systemDate)
        {
            try
            {
                // Same as GetDateInterval, with the given system date also passed to both
                // attempts.
                return Proxy.GetDateIntervalWithNewSystemDate(connectionName, dataAreaId, systemDate);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetDateIntervalWithNewSystemDate(connectionName, dataAreaId, systemDate);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        public string TableUnion(IUnionQuery unionQuery, string formula)
        {
            try
            {
                // Text result for the union query and formula, retried once while logged on.
                return Proxy.TableUnion(unionQuery, formula);
            }
            catch (CommunicationException error)
            {
                WriteLog(RECOVERY_MESSAGE, error);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.TableUnion(unionQuery, formula);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }
        }

        #endregion
        #region logging...
        private void WriteLog(string message, Exception exception)
        {
            // Used on every retry path shown above; the message and the exception are written as
            // an Error entry.
            if (IsEnableLogging)
                AtlasEventLog.Write(message, exception, EventLogEntryType.Error);
        }

        /// <summary>
        /// Write to the log...
        /// </summary>
        /// <param name="exception"></param>
        private void WriteLog(Exception exception)
        {
            // Used only for the unreachable-endpoint case in IsLoggedOn; the entry type is left to
            // AtlasEventLog.
            if (IsEnableLogging)
                AtlasEventLog.Write(exception);
        }

        private void WriteLog(string message)
        {
            // Used by InitClient to record the user name and pipe address each time a client is
            // built.
            if (IsEnableLogging)
                AtlasEventLog.Write(message);
        }
        #endregion
    }

}
