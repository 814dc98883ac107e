/*
 * Base for Atlas server services that tracks logged-on users in two maps under one lock: server
 * sessions by their own Id, and license records by the client session id. Logon builds a
 * ServerSession. ValidateSession registers it with the management service through a short-lived
 * proxy and then records it locally. GetServerSession resolves the session id on later calls,
 * throwing a fault for unknown ids and resetting the management service's inactivity timer at most
 * once a minute per session. Logoff, LogoffService and MarkUserAsInvalid remove both local
 * entries, and the licensing server's record where asked. Most data and metadata operations are
 * virtual defaults that throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Client;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;

namespace CyriRen.Atlas6.CommonServer
{
    /// <summary>
    /// Derives from ServiceBase for the management proxy, service id and port that session
    /// validation sends.
    /// </summary>
    public abstract class ServerServiceBase : ServiceBase, IAtlasServerService
    {
        /// <summary>
        /// Text of the fault GetServerSession raises for an unknown session id; it is used both as
        /// the wrapped exception message and as the fault reason.
        /// </summary>
        public const string INVALID_SESSION_MSG = "Your session is invalid. Please logout and relogin.";

        protected const string CACHE_FILE_EXTENSION = ".cache";

        protected const string LABELS_LOCATION_NODE = "LabelsLocation";

        protected const string CONNECTION_STRING_NODE = "ConnectionString";

        protected const string ISCRMONLINE_NODE = "CrmOnline";

        /// <summary>
        /// Server sessions keyed by ServerSession.Id, which is the id handed to clients through
        /// GenerateClientSession and passed back on later calls.
        /// </summary>
        private readonly Dictionary<Guid, ServerSession> _sessions = new Dictionary<Guid, ServerSession>();

        /// <summary>
        /// License records keyed by the client session id from the logon credential; each record's
        /// ServerSessionId points back into _sessions, which is how MarkUserAsInvalid and
        /// duplicate-logon handling find the server session.
        /// </summary>
        private readonly Dictionary<Guid, LicenseSession> _sessionsByClientSessionId =
            new Dictionary<Guid, LicenseSession>();

        /// <summary>
        /// Guards both dictionaries; Monitor locks are re-entrant, so a method already holding it
        /// can call GetServerSession and Logoff, which take it again.
        /// </summary>
        private readonly object _sessionsLock = new object();

        protected ServerServiceBase()
        {
        }

        protected ServerServiceBase(string serviceName, string portNumber, string serviceDir)
            : base(serviceName, portNumber, serviceDir)
        {
        }

        protected Dictionary<Guid, LicenseSession> SessionsByClientSessionId => _sessionsByClientSessionId;

        /// <summary>
        /// Public, so code outside this class can lock on the same object while touching session
        /// state.
        /// </summary>
        public object SessionsLock => _sessionsLock;

        /// <summary>
        /// This and the other default bodies that throw NotImplementedException leave the operation
        /// to a derived service; calling one that is not overridden fails at run time.
        /// </summary>
        public virtual List<Entity> EntityList(Guid sessionId, bool refresh)
        {
            throw new NotImplementedException();
        }

        public virtual List<Entity> EnumList(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public virtual List<Entity> ExtendedDataTypesList(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public virtual Entity Entity(Guid sessionId, string tableName, bool refresh)
        {
            throw new NotImplementedException();
        }

        public virtual Entity Enum(Guid sessionId, int enumId)
        {
            throw new NotImplementedException();
        }

        public virtual Entity ExtendedDataType(Guid sessionId, int edtId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Unlike most metadata lookups here, the default returns null instead of throwing, so a
        /// caller must handle a null view.
        /// </summary>
        public virtual Entity View(Guid sessionId, string viewName, bool refresh)
        {
            return null;
        }

        public virtual Entity MainTable(Guid sessionId, string tableName, string fieldName)
        {
            return null;
        }

        public virtual int EnumNameToId(Guid sessionId, string enumName)
        {
            throw new NotImplementedException();
        }

        public virtual int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName)
        {
            throw new NotImplementedException();
        }

        public virtual int TypeNameToId(Guid sessionId, string typeName)
        {
            throw new NotImplementedException();
        }

        public virtual Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds the server session from the credential, validates and registers it, then returns
        /// a client session carrying the server session Id and the current thread's culture.
        /// </summary>
        public virtual Session Logon(LogonCredential logonCredential)
        {
            ServerSession session = new ServerSession(logonCredential);
            try
            {
                ValidateSession(session);
            }
            catch (FaultException<ServiceNotActivatedFault>)
            {
                // A not-activated fault is passed on without removing the user from the licensing
                // server.
                throw;
            }
            catch (Exception)
            {
                // the session is already created in the mgmt server so need to remove it
                RemoveUserFromLicensingServer(session);
                // Rethrows the original exception; RemoveUserFromLicensingServer logs and swallows
                // its own failures, so they never replace it.
                throw;
            }

            return session.GenerateClientSession(Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Asks the management service to validate the machine user, this machine, the port, the
        /// client session id, the service id and the device before anything is stored locally; if
        /// that call throws, it is logged and rethrown and the session is never registered.
        /// </summary>
        protected void ValidateSession(ServerSession session)
        {
            IManagementService proxy = GetManagementServiceProxy();
            try
            {
                proxy.ValidateSession(session.MachineUserName, session.MachineUserDomainName,
                    Environment.MachineName,
                    PortNumber, session.ClientSessionId, ServiceId, session.DeviceName);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                throw;
            }
            finally
            {
                // The proxy is closed on every path, success or failure.
                CloseMangementServiceProxy(proxy);
            }
            lock (SessionsLock)
            {
                // Indexer assignment overwrites instead of throwing if the same server Id is
                // already present.
                _sessions[session.Id] = session;

                // remove old session as a precautionary in case there are 2 users with the same clientSessionId
                if (SessionsByClientSessionId.ContainsKey(session.ClientSessionId))
                {
                    AtlasEventLog.Write(
                        $"Server session contains duplicate users. Logging {session.Username} off.",
                        EventLogEntryType.Information);
                    // Logoff takes SessionsLock again; that works because Monitor locks are
                    // re-entrant on the same thread. It is keyed by the old entry's server session
                    // id; the licensing server already holds the new session under this client id,
                    // so only the local entry goes.
                    Logoff(SessionsByClientSessionId[session.ClientSessionId].ServerSessionId, false);
                }
                // Add throws ArgumentException if the client id is still present, so the old entry
                // has to be gone by this point.
                SessionsByClientSessionId.Add(session.ClientSessionId, session.GenerateLicenseSession());
            }
        }

        /// <summary>
        /// Removes the session from both maps and, when updateManagementService is true, from the
        /// licensing server. An unknown session id makes GetServerSession throw; that fault, like
        /// any other failure, is logged and swallowed here, so callers see no error.
        /// </summary>
        public virtual void Logoff(Guid sessionId, bool updateManagementService)
        {
            try
            {
                ServerSession session = GetServerSession(sessionId);
                lock (SessionsLock)
                {
                    _sessions.Remove(sessionId);
                    SessionsByClientSessionId.Remove(session.ClientSessionId);
                }
                // Passing false drops only the local entries, as ValidateSession and
                // MarkUserAsInvalid do.
                if (updateManagementService)
                {
                    RemoveUserFromLicensingServer(session);
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to log a user off", ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Ends the user's session for one service. Local entries are dropped through Logoff
        /// without touching the licensing server, then the management service is told to remove
        /// only the given service's session for this client id. Failures are logged, not thrown.
        /// </summary>
        public void LogoffService(Guid sessionId, Guid ServiceId)
        {
            try
            {
                // Looked up before removal, because the session object is still needed for its
                // client id and for the management call afterwards.
                ServerSession session = GetServerSession(sessionId);
                lock (SessionsLock)
                {
                    Logoff(sessionId, false);
                    _sessions.Remove(sessionId);
                    SessionsByClientSessionId.Remove(session.ClientSessionId);
                }
                RemoveUserServiceSession(session, ServiceId);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to log a user off", ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Copies the values first because Logoff removes entries from _sessions while the loop
        /// runs; each user is also removed from the licensing server.
        /// </summary>
        public virtual void LogoffAllUsers()
        {
            // logoff all users        
            foreach (ServerSession session in _sessions.Values.ToList())
            {
                Logoff(session.Id, true);
            }
        }

        public virtual Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier, string language)
        {
            throw new NotImplementedException();
        }

        public virtual string GetDefaultLanguageCode(Guid sessionId)
        {
            // Fixed language code returned when a derived service does not supply one.
            return "EN-AU";
        }

        public virtual string CompanyDefaultGet(Guid sessionId)
        {
            return string.Empty;
        }

        public virtual IQueryResult RunQuery(Guid sessionId, IServerQuery query)
        {
            throw new NotImplementedException();
        }

        public virtual List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList)
        {
            throw new NotImplementedException();
        }

        public virtual string SharedDataPath()
        {
            throw new NotImplementedException();
        }

        public virtual IQueryResult GetDateInterval(Guid sessionId, string dataareaId)
        {
            // Default returns an empty result wrapping a new ServerQuery instead of throwing.
            return new QueryResult(new ServerQuery());
        }

        public virtual IQueryResult GetDateIntervalWithNewSystemDate(Guid sessionId, string dataareaId, DateTime systemDate)
        {
            throw new NotImplementedException();
        }

        public virtual DateTime GetSystemDate(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public virtual void SetSystemDate(Guid sessionId, DateTime systemDate)
        {
            throw new NotImplementedException();
        }

        public virtual void SaveServerCache()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Resolves a session id to its ServerSession under the lock, throwing
        /// FaultException&lt;ExceptionDetail&gt; with INVALID_SESSION_MSG for ids not in _sessions.
        /// </summary>
        public ServerSession GetServerSession(Guid sessionId)
        {
            ServerSession session;
            lock (SessionsLock)
            {
                if (_sessions.ContainsKey(sessionId))
                {
                    session = _sessions[sessionId];
                }
                else
                {
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(new Exception(INVALID_SESSION_MSG)),
                        new FaultReason(INVALID_SESSION_MSG));
                }

                // A stored null passes through unchanged and skips the timeout refresh.
                if (session != null)
                {
                    // Throttles inactivity resets to one per minute per session: a stamp 90
                    // seconds old gives 90 > 60, so the stamp moves to now and a reset is sent; at
                    // 45 seconds nothing is sent.
                    TimeSpan timeSinceLastUpdate = DateTime.Now.Subtract(session.LastUpdatedInactivityTimeout);
                    TimeSpan expiry = new TimeSpan(0, 1, 0); // 1min
                    if (timeSinceLastUpdate > expiry)
                    {
                        // The stamp is moved before the background call starts, so other calls
                        // within the same minute send no further resets; it stays moved even if
                        // the reset fails.
                        session.LastUpdatedInactivityTimeout = DateTime.Now;
                        // The reset runs on a background task with its own proxy; the caller does
                        // not wait, and any error from the management service is discarded.
                        Task.Factory.StartNew(() =>
                        {
                            IManagementService proxy = GetManagementServiceProxy();
                            try
                            {
                                proxy.ResetInactivityTimeout(session.ClientSessionId);
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                CloseMangementServiceProxy(proxy);
                            }
                        });
                    }
                }
            }
            return session;
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while sessions are
        /// added or removed.
        /// </summary>
        protected IEnumerable<ServerSession> GetAllServerSessions()
        {
            lock (SessionsLock)
            {
                return _sessions.Values.ToList();
            }
        }

        /// <summary>
        /// Maps a client session id to its server session through the license record and drops the
        /// local entries without notifying the licensing server. Unknown client ids are ignored.
        /// </summary>
        public override void MarkUserAsInvalid(Guid clientSessionId)
        {
            lock (SessionsLock)
            {
                if (SessionsByClientSessionId.ContainsKey(clientSessionId))
                {
                    // GetServerSession throws if the license record points at a server Id no
                    // longer in _sessions, and that exception reaches the caller.
                    ServerSession session =
                        GetServerSession(SessionsByClientSessionId[clientSessionId].ServerSessionId);
                    Logoff(session.Id, false);
                }
            }
        }

        public override List<LicenseSession> GetValidUsers()
        {
            // Returns a new list of the license records, one per client session id.
            return SessionsByClientSessionId.Values.ToList();
        }

        /// <summary>
        /// Clears the shared in-memory cache first, then deletes the disk cache file named after
        /// the service in the local Atlas IO location; for example, ServiceName "Sales" gives
        /// "Sales.cache". A missing file is skipped; a failed delete is logged and rethrown after
        /// the memory cache has already been cleared.
        /// </summary>
        public override void ClearCache()
        {
            // clear memory cache
            ServerCache.Instance.ClearCache();
            
            // clear disk cache
            string cacheFileName = ServiceName + CACHE_FILE_EXTENSION;
            if (AtlasFile.FileExists(cacheFileName, AtlasFile.AtlasIOLocation.Local))
            {
                try
                {
                    AtlasFile.Delete(cacheFileName, AtlasFile.AtlasIOLocation.Local);
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Tells the management service to drop this client's session for one service id. Null or
        /// Invalid sessions are skipped without any call. Errors are logged and not rethrown, and
        /// in that case the client id stays in SessionsByClientSessionId.
        /// </summary>
        protected void RemoveUserServiceSession(ServerSession session, Guid serviceId)
        {
            if (session != null && !session.Invalid)
            {
                IManagementService proxy = GetManagementServiceProxy();
                try
                {
                    proxy.RemoveUsersServiceSession(session.ClientSessionId, serviceId);
                    // remove session only after management service is updated
                    SessionsByClientSessionId.Remove(session.ClientSessionId);
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(ex);
                }
                finally
                {
                    CloseMangementServiceProxy(proxy);
                }
            }
        }

        /// <summary>
        /// Removes the client session id from the licensing server's user list and then from the
        /// local license map, skipping null or Invalid sessions. Failures are logged, not rethrown,
        /// and leave the local entry in place.
        /// </summary>
        protected void RemoveUserFromLicensingServer(ServerSession session)
        {
            if (session != null && !session.Invalid)
            {
                IManagementService proxy = GetManagementServiceProxy();
                try
                {
                    proxy.RemoveUsers(new List<Guid> { session.ClientSessionId });
                    // remove session only after management service is updated
                    SessionsByClientSessionId.Remove(session.ClientSessionId);
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(ex);
                }
                finally
                {
                    CloseMangementServiceProxy(proxy);
                }
            }
        }
    }
}
