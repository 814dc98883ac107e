/*
 * Serves as a base for server services: most operations, including Logon and the licensing event
 * callbacks, throw NotSupportedException until a derived class overrides them, while logoff and
 * server-based licensing are implemented here. Two dictionaries share one lock: server sessions
 * keyed by server session id, and license sessions keyed by client session id. Licensing counts as
 * server based only after NotifyServerLicensingExistence stores a non-empty name and port. Each
 * licensing call then opens its own ServerLicensingResilientProxy, makes one request, closes the
 * proxy and logs any failure. MarkUserAsInvalid flags a session, so a later Logoff skips both the
 * client-id removal and the licensing server notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Server;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasContracts.Contract;
using CyriRen.Atlas40.AtlasContracts.Proxy;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;

namespace CyriRen.Atlas.CommonServer
{
    public class ServerServiceBase : IAtlasServerService, IAtlasServerLicensingEvents
    {
        #region Fields

        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        private readonly string _serviceName;
        /// <summary>
        /// Sent to the licensing server by ActivateLicense and ValidateLicense along with the
        /// machine name, so it is null there if the parameterless constructor was used.
        /// </summary>
        private readonly string _portNumber;
        /// <summary>
        /// Server sessions keyed by server session id; Logoff requires the id to be present here.
        /// </summary>
        private readonly Dictionary<Guid, ServerSession> _sessions = new Dictionary<Guid, ServerSession>();
        /// <summary>
        /// License sessions keyed by client session id. Each entry's ServerSessionId points back
        /// into _sessions, which is how MarkUserAsInvalid finds the server session to flag.
        /// </summary>
        private readonly Dictionary<Guid, LicenseSession> _sessionsByClientSessionId = new Dictionary<Guid, LicenseSession>(); 
        /// <summary>
        /// Guards the paired updates of both dictionaries in Logoff and MarkUserAsInvalid.
        /// </summary>
        private readonly object _sessionsLock = new object();

        #endregion

        #region Constructors
        /// <summary>
        /// Leaves service name and port number null.
        /// </summary>
        public ServerServiceBase()
        {

        }

        public ServerServiceBase(string serviceName, string portNumber)
        {
            _serviceName = serviceName;
            _portNumber = portNumber;
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Logoff and MarkUserAsInvalid change this only while holding SessionsLock, together with
        /// SessionsByClientSessionId.
        /// </summary>
        protected Dictionary<Guid, ServerSession> Sessions
        {
            get { return _sessions; }
        }

        protected Dictionary<Guid, LicenseSession> SessionsByClientSessionId
        {
            get { return _sessionsByClientSessionId; }
        }

        protected object SessionsLock
        {
            get { return _sessionsLock; ; }
        }

        /// <summary>
        /// Both are filled by NotifyServerLicensingExistence; while either is null or empty,
        /// IsServerBasedLicensing returns false.
        /// </summary>
        protected string LicensingServerName { get; set; }
        protected string LicensingServerPort { get; set; }

        protected string PortNumber
        {
            get { return _portNumber; }
        }

        protected string ServiceName
        {
            get { return _serviceName; }
        }
        #endregion;

        /// <summary>
        /// Default implementation for services that do not serve metadata lists; the Aot and lookup
        /// members below follow the same pattern.
        /// </summary>
        public virtual List<Aot> AotTableList(Guid sessionId)
        {
            throw new NotSupportedException();
        }

        public virtual List<Aot> AotEnumList(Guid sessionId)
        {
            throw new NotSupportedException();
        }

        public virtual List<Aot> AotExtendedDataTypesList(Guid sessionId)
        {
            throw new NotSupportedException();
        }

        public virtual Aot AotTable(Guid sessionId, string tableName, bool refresh)
        {
            throw new NotSupportedException();
        }

        public virtual Aot AotEnum(Guid sessionId, int enumId)
        {
            throw new NotSupportedException();
        }

        public virtual Aot AotExtendedDataType(Guid sessionId, int edtId)
        {
            throw new NotSupportedException();
        }

        public virtual Aot AotView(Guid sessionId, string viewName, bool refresh)
        {
            throw new NotSupportedException();
        }

        public virtual Aot AotMainTable(Guid sessionId, string tableName, string fieldName)
        {
            throw new NotSupportedException();
        }

        public virtual List<Aot> AotDisplayMenuItemsList(Guid sessionId)
        {
            throw new NotSupportedException();
        }

        public virtual Aot AotDisplayMenuItem(Guid sessionId, string menuItemName)
        {
            throw new NotSupportedException();
        }

        public virtual List<Aot> AotOutputMenuItemsList(Guid sessionId)
        {
            throw new NotSupportedException();
        }

        public virtual Aot AotOutputMenuItem(Guid sessionId, string menuItemName)
        {
            throw new NotSupportedException();
        }

        public virtual List<Aot> AotActionMenuItemsList(Guid sessionId)
        {
            throw new NotSupportedException();
        }

        public virtual Aot AotActionMenuItem(Guid sessionId, string menuItemName)
        {
            throw new NotSupportedException();
        }

        public virtual int EnumNameToId(Guid sessionId, string enumName)
        {
            throw new NotSupportedException();
        }

        public virtual int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName)
        {
            throw new NotSupportedException();
        }

        public virtual int TypeNameToId(Guid sessionId, string typeName)
        {
            throw new NotSupportedException();
        }

        public virtual Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria)
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Not implemented in the base; callers get NotSupportedException unless a derived class
        /// overrides it.
        /// </summary>
        public virtual double Balance(Guid sessionId, Query query)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// No session entries are ever added in this base class, so Logoff and MarkUserAsInvalid
        /// only find sessions that an overriding Logon or other derived code placed in the
        /// dictionaries.
        /// </summary>
        public virtual Session Logon(string machineUserName, string userName, string domain, bool isNamedUser, string password, Guid clientSessionId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Default logoff routine. Destructs all information associate to this session.
        /// </summary>
        /// <param name="sessionId">Session's unique id.</param>
        public virtual void Logoff(Guid sessionId)
        {
            //Apply lock so no other apps can write to this list while we cleanup this client's session.
            var session = Sessions[sessionId];
            // The session object is looked up first, so an unknown sessionId throws
            // KeyNotFoundException from the indexer before anything is removed.
            lock (SessionsLock)
            {
                // The client-id entry is removed only for valid sessions, because
                // MarkUserAsInvalid has already removed it for invalid ones.
                Sessions.Remove(sessionId);
                //If server based licensing
                if (IsServerBasedLicensing() && session.Invalid == false)
                {
                    //Remove session from Session pool.
                    SessionsByClientSessionId.Remove(session.ClientSessionId);
                }
            }
            // Called after the lock is released, so the remote call to the licensing server never
            // holds SessionsLock. That method also skips invalid sessions and non-server
            // licensing.
            RemoveUserFromLicensingServer(session);
        }

        /// <summary>
        /// Label, company, query, upload and date members are stubs that a derived service must
        /// override.
        /// </summary>
        public virtual string GetLabelByLanguage(Guid sessionId, string labelIdentifier, string language)
        {
            throw new NotSupportedException();
        }

        public virtual Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier, string language)
        {
            throw new NotSupportedException();
        }

        public virtual string GetDefaultLanguageCode(Guid sessionId)
        {
            throw new NotSupportedException();
        }

        public virtual string CompanyDefaultGet(Guid sessionId)
        {
            throw new NotSupportedException();
        }

        public virtual QueryResult QueryGet(Guid sessionId, Query query)
        {
            throw new NotSupportedException();
        }

        public virtual List<TransactionLog> UploadData(Guid sessionId, List<QueryResult> dataList)
        {
            throw new NotSupportedException();
        }

        public virtual string SharedDataPath()
        {
            throw new NotSupportedException();
        }

        public virtual QueryResult GetDateInterval(Guid sessionId, string dataareaId)
        {
            throw new NotSupportedException();
        }

        public virtual QueryResult GetDateIntervalWithNewSystemDate(Guid sessionId, string dataareaId, DateTime systemDate)
        {
            throw new NotSupportedException();
        }

        public virtual DateTime GetSystemDate(Guid sessionId)
        {
            throw new NotSupportedException();
        }

        public virtual void SetSystemDate(Guid sessionId, DateTime systemDate)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stub; overrides decide how the server cache is saved.
        /// </summary>
        public virtual void SaveServerCache()
        {
            throw new NotSupportedException();
        }

        public virtual DataPlatform GetDataPlatform()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Turns server-based licensing on once both values are non-empty, and off again if either
        /// is later passed as null or empty.
        /// </summary>
        public virtual void NotifyServerLicensingExistence(string licensingServerName, string licensingServerPort)
        {
            LicensingServerName = licensingServerName;
            LicensingServerPort = licensingServerPort;
        }

        
        public virtual bool IsServerBasedLicensing()
        {
            // Both values must be non-empty, for example name "srv" with port "" gives false,
            // while name "srv" with port "8080" gives true.
            return (!string.IsNullOrEmpty(LicensingServerName) && !string.IsNullOrEmpty(LicensingServerPort));
        }

        /// <summary>
        /// Takes user details and license codes and validates and then activates license.
        /// </summary>
        public virtual License ActivateLicense(License licenseDetails, string userName, string proxyUserName,
            string proxyDomain, string proxyPassword, ConcurrentLicenseType concurrentLicenseType, Guid clientSessionId)
        {
            // Kept null until constructed so the catch blocks can close it with ?. even if the
            // proxy constructor itself threw.
            ServerLicensingResilientProxy licensingServerProxy = null;
            try
            {
                // A new proxy is created per call from the current name and port, passing this
                // service, which implements IAtlasServerLicensingEvents.
                licensingServerProxy = new ServerLicensingResilientProxy(this, LicensingServerName, LicensingServerPort);
                License licenseActivated =
                licensingServerProxy.ActivateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, Environment.MachineName, PortNumber, concurrentLicenseType, clientSessionId);
                // Closed on the success path before returning; each catch below closes it again on
                // failure.
                ResilientProxy.CloseProxy(licensingServerProxy.Instance);
                return licenseActivated;
            }
            catch (EndpointNotFoundException ex)
            {
                AtlasEventLog.Write(ex);
                ResilientProxy.CloseProxy(licensingServerProxy?.Instance);
                // A missing endpoint is logged and rethrown as a plain Exception with a readable
                // message, keeping the original as InnerException.
                throw new Exception("Unable to connect to your local licensing server. Please make sure that your Atlas Licensing Windows Service is started.", ex);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                ResilientProxy.CloseProxy(licensingServerProxy?.Instance);
                // Any other failure is logged and rethrown with throw, so the caller sees the
                // original exception and stack trace.
                throw;
            }
        }

        /// <summary>
        /// Checks if license already exists.
        /// </summary>
        /// <param name="userName">User name.</param>
        /// <returns>Whether the user's license exists</returns>
        public virtual bool LicenseExist(string userName)
        {
            // Same open, call, close and log pattern as ActivateLicense, with only the user name
            // sent.
            ServerLicensingResilientProxy licensingServerProxy = null;
            try
            {
                licensingServerProxy = new ServerLicensingResilientProxy(this, LicensingServerName, LicensingServerPort);
                bool licenseExist = licensingServerProxy.LicenseExist(userName);
                ResilientProxy.CloseProxy(licensingServerProxy.Instance);
                return licenseExist;
            }
            catch (EndpointNotFoundException ex)
            {
                AtlasEventLog.Write(ex);
                ResilientProxy.CloseProxy(licensingServerProxy?.Instance);
                throw new Exception("Unable to connect to your local licensing server. Please make sure that your Atlas Licensing Windows Service is started.", ex);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                ResilientProxy.CloseProxy(licensingServerProxy?.Instance);
                throw;
            }
        }

        /// <summary>
        /// Takes user details and license codes and validates license.
        /// </summary>
        public virtual License ValidateLicense(License licenseDetails, string userName, string proxyUserName,
            string proxyDomain, string proxyPassword, Guid clientSessionId)
        {
            // Same pattern as ActivateLicense, but it validates without a concurrent license type.
            ServerLicensingResilientProxy licensingServerProxy = null;
            try
            {
                licensingServerProxy = new ServerLicensingResilientProxy(this, LicensingServerName, LicensingServerPort);
                License licenseValidated =
                licensingServerProxy.ValidateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, Environment.MachineName, PortNumber, clientSessionId);
                ResilientProxy.CloseProxy(licensingServerProxy.Instance);
                return licenseValidated;
            }
            catch (EndpointNotFoundException ex)
            {
                AtlasEventLog.Write(ex);
                ResilientProxy.CloseProxy(licensingServerProxy?.Instance);
                throw new Exception("Unable to connect to your local licensing server. Please make sure that your Atlas Licensing Windows Service is started.", ex);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                ResilientProxy.CloseProxy(licensingServerProxy?.Instance);
                throw;
            }
        }

        /// <summary>
        /// Mark user as invalid.
        /// </summary>
        /// <param name="clientSessionId">Client's session id.</param>
        public virtual void MarkUserAsInvalid(Guid clientSessionId)
        {
            // An unknown client session id is ignored. A known one whose ServerSessionId is no
            // longer in Sessions throws KeyNotFoundException from the indexer.
            ServerSession session;
            lock (SessionsLock)
            {
                if (SessionsByClientSessionId.ContainsKey(clientSessionId))
                {
                    session = Sessions[SessionsByClientSessionId[clientSessionId].ServerSessionId];
                    // Flagging Invalid makes a later Logoff skip the client-id removal and
                    // RemoveUserFromLicensingServer.
                    session.Invalid = true;
                    // Removing the entry also drops this user from the list that GetValidUsers
                    // returns.
                    SessionsByClientSessionId.Remove(clientSessionId);
                }
            }
        }

        /// <summary>
        /// Gets list of users that was able to log on successfully.
        /// </summary>
        /// <returns>List of users</returns>
        public virtual List<LicenseSession> GetValidUsers()
        {
            // ToList copies the current values, so the returned list does not change with later
            // logons or logoffs.
            return SessionsByClientSessionId.Values.ToList();
        }

        /// <summary>
        /// Remove user session from the licensing server.
        /// This function is called everytime a user tries to logoff.
        /// </summary>
        protected void RemoveUserFromLicensingServer(ServerSession session)
        {
            // Does nothing when licensing is not server based, when session is null, or when the
            // session was marked invalid.
            if (IsServerBasedLicensing() && session != null && session.Invalid == false)
            {
                ServerLicensingResilientProxy licensingClient = null;
                try
                {
                    licensingClient = new ServerLicensingResilientProxy(this, LicensingServerName, LicensingServerPort);
                    // Sends a one-element list because the licensing call takes a batch of client
                    // session ids.
                    licensingClient.RemoveUsers(new List<Guid> {session.ClientSessionId});
                    ResilientProxy.CloseProxy(licensingClient.Instance);
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed, so Logoff still completes after the local
                    // session has been removed.
                    AtlasEventLog.Write(ex);
                    ResilientProxy.CloseProxy(licensingClient?.Instance);
                }
            }
        }

        /// <summary>
        /// Licensing event callbacks throw by default; a derived service that receives these events
        /// must override them.
        /// </summary>
        public virtual void OnOnlineUserListChanged(List<User> onlineUsers)
        {
            throw new NotSupportedException();
        }

        public virtual void OnErrorMsg(string errorMsg)
        {
            throw new NotSupportedException();
        }

        public virtual void OnInfoMsg(string infoMsg)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Receives the license pool as a name-to-flag map; the base does not handle it.
        /// </summary>
        public virtual void OnLicensePoolChange(Dictionary<string, bool> licensePool)
        {
            throw new NotSupportedException();
        }

        public virtual void OnDesignerConcurrentUserCountChange(int count)
        {
            throw new NotSupportedException();
        }

        public virtual void OnDesignerMaxConcurrentUserLimitChange(int max)
        {
            throw new NotSupportedException();
        }
        
        public virtual void OnRuntimeConcurrentUserCountChange(int count)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Last of the callback stubs; the runtime and designer count and limit notifications all
        /// need overrides to be handled.
        /// </summary>
        public virtual void OnRuntimeMaxConcurrentUserLimitChange(int max)
        {
            throw new NotSupportedException();
        }
    }
}
