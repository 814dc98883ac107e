/*
 * Handles licence activation and validation for users of the Atlas server services, keeps track of
 * which client sessions are online on which servers, and pushes changes to subscribed callback
 * channels. No settings are cached: each read goes back to config.xml or LicensePool.xml on disk,
 * so a value saved by one call is seen by the next. Concurrent calls share three dictionaries and
 * touch them only under _lock. Callbacks and calls to remote servers run outside the lock, on
 * snapshots taken inside it. Successful activations and validations, user removals and key changes
 * end by recomputing the concurrent seat counts and limits and raising the four count events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasContracts.Contract;

namespace CyriRen.Atlas40.AtlasServerLicensingServiceLibrary
{
    /// <summary>
    /// The Atlas 4.0 licensing server. One instance serves every client: the Atlas server services
    /// relay their users' activations and validations here, and the licensing app subscribes to
    /// the events. Settings live beside the service in config.xml and LicensePool.xml (the files
    /// the licensing app writes); user licences are the signed *.atlaslic files in the
    /// Configuration folder, named by machine user name.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        UseSynchronizationContext = false)]
    public class AtlasServerLicensingService : IAtlasServerLicensingService
    {
        /// <summary>
        /// These file names are resolved by SettingsPath against the folder of the executing
        /// assembly, not the current directory.
        /// </summary>
        private const string CONFIG_XML = "config.xml";
        private const string LICENSEPOOL_XML = "LicensePool.xml";
        /// <summary>
        /// Both messages go back to the caller in License.ErrorMsg when Validate refuses a
        /// concurrent licence that otherwise passed validation.
        /// </summary>
        private const string CONCURRENT_LIMIT_REACHED_MSG = "You have reached the concurrent license limit. Please purchase more concurrent licenses or log other users off.";
        private const string CONCURRENT_KEY_MISMATCH_MSG = "Your concurrent key must match the concurrent license key of the licensing server.";

        /// <summary>
        /// This location is passed to every LicUtil call and is also the folder that
        /// VerifiedLicenseFiles scans. Pool allocation and seat limits are therefore computed from
        /// the same files that validation reads.
        /// </summary>
        private const AtlasFile.AtlasIOLocation LicenseLocation = AtlasFile.AtlasIOLocation.Configuration;

        /// <summary>
        /// ConcurrencyMode.Multiple lets calls run in parallel. This monitor guards the three
        /// dictionaries and makes each load-modify-save of a settings file one step. C# lock is
        /// reentrant, so helpers that lock again while it is held do not deadlock.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Keyed by WCF session id, so each session has one event mask; a later Subscribe from the
        /// same session replaces it.
        /// </summary>
        private readonly Dictionary<string, CallbackInfo> _subscribers = new Dictionary<string, CallbackInfo>();
        /// <summary>
        /// Keyed by client session id. The list holds one User per server the session is logged on
        /// to (name compared without case, port exactly). Seats are counted per key, not per list
        /// entry.
        /// </summary>
        private readonly Dictionary<Guid, List<User>> _onlineUsers = new Dictionary<Guid, List<User>>();
        /// <summary>
        /// Keys are "name:port", compared without case, so "SRV:8000" and "srv:8000" share one
        /// proxy. A proxy that fails is dropped, so the next use builds a fresh one.
        /// </summary>
        private readonly Dictionary<string, ServerServiceResilientProxy> _serverList = new Dictionary<string, ServerServiceResilientProxy>(StringComparer.InvariantCultureIgnoreCase);

        #region Connection

        /// <summary>
        /// Tells every server of the server list that this machine and port is its licensing
        /// server, then takes over the users already logged on there. A user without a valid
        /// licence file is marked invalid on that server. An unreachable server is reported and
        /// skipped.
        /// </summary>
        public void ConnectToAtlasServerServices()
        {
            // ListeningPort reads OperationContext.Current, so this method only works while a
            // service call is in progress.
            string port = ListeningPort();
            foreach (XElement server in ServerElements())
            {
                string name = Attribute(server, "name");
                string serverPort = Attribute(server, "port");
                try
                {
                    // The webService attribute counts only when it equals "true" (any case); a
                    // missing attribute reads as "" and selects the non-web proxy.
                    ServerServiceResilientProxy proxy = ServerProxy(name, serverPort, Attribute(server, "webService").Equals("true", StringComparison.OrdinalIgnoreCase));
                    proxy.NotifyServerLicensingExistence(Environment.MachineName, port);
                    // Sessions already logged on to that server are checked against the licence
                    // file named by their user name.
                    foreach (LicenseSession licenseSession in proxy.GetValidUsers())
                    {
                        XmlDocument licenseFile = VerifiedLicenseFile(licenseSession.UserName);
                        // A file whose signature verifies but that contains the error element is
                        // also treated as invalid.
                        if (licenseFile == null || licenseFile.GetElementsByTagName(LicUtil.ERROR_MSG_XML_ELEMENT).Count > 0)
                        {
                            AtlasEventLog.Write(string.Format("License for user {0} does not exist or is not valid", licenseSession.UserName));
                            proxy.MarkUserAsInvalid(licenseSession.Id);
                        }
                        else
                        {
                            // The concurrent flag comes from the file's user limit. AddOnlineUser
                            // ignores a second entry for the same session and server, so
                            // reconnecting does not duplicate users.
                            AddOnlineUser(new User(licenseSession.UserName, name, serverPort, licenseSession.LogonDateTime,
                                new License(licenseFile.DocumentElement.OuterXml, null).LicenseKey, ConcurrentUserLimit(licenseFile) > 0, licenseSession.Id));
                        }
                    }
                    // This is reached only when every session was handled. An exception partway
                    // jumps to the catch, and users added before it stay online.
                    RaiseEvent(EventType.Info, c => c.OnInfoMsg(string.Format("Connected to {0}:{1}", name, serverPort)));
                }
                catch (Exception ex)
                {
                    // Unreachable shows as a CommunicationException on .NET and as a
                    // SocketException on Mono; either way the next server is tried.
                    DropServerProxy(name, serverPort);
                    AtlasEventLog.Write(ex);
                    RaiseEvent(EventType.Error, c => c.OnErrorMsg(string.Format("Unable to connect to {0}:{1}. {2}", name, serverPort, ex.Message)));
                }
            }
            // Raised once after all servers, whether each connection succeeded or failed.
            RaiseCountEvents();
        }

        public void Subscribe(EventType eventType)
        {
            // Read outside the lock; the session id and callback channel belong to the call in
            // progress.
            OperationContext context = OperationContext.Current;
            lock (_lock)
            {
                // The mask is tested bitwise in RaiseEvent, so one subscription can combine
                // several event types.
                _subscribers[context.SessionId] = new CallbackInfo(context.GetCallbackChannel<IAtlasServerLicensingEvents>(), eventType);
            }
        }

        public void Unsubscribe()
        {
            lock (_lock)
            {
                // Removing a session that never subscribed does nothing.
                _subscribers.Remove(OperationContext.Current.SessionId);
            }
        }

        /// <summary>
        /// The body is empty; the call makes no change to any state of this service.
        /// </summary>
        public void KeepConnection()
        {
        }

        #endregion

        #region Licensing

        /// <summary>
        /// Activates a server-based licence for the machine user through the vendor's licensing
        /// service. Without a key, a concurrent activation takes the designer concurrent key, a
        /// shared one the runtime concurrent key and a single-use one the first free key of the
        /// pool. Concurrent keys are bound to this machine, named keys to machine and user.
        /// </summary>
        public License ActivateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain,
            string proxyPassword, string serverName, string portNumber, ConcurrentLicenseType concurrentLicenseType, Guid clientSessionId)
        {
            try
            {
                // Any exception, including one thrown while choosing the key or preparing details,
                // is turned by Failed into a refused License, so no fault reaches the WCF caller.
                return Activate(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, concurrentLicenseType);
            }
            catch (Exception ex)
            {
                return Failed(ex, userName);
            }
        }

        private License Activate(License licenseDetails, string userName, string proxyUserName, string proxyDomain,
            string proxyPassword, ConcurrentLicenseType concurrentLicenseType)
        {
            // A key is chosen here only when the caller sent none; a key that was sent is used as
            // it is.
            if (string.IsNullOrEmpty(licenseDetails.LicenseKey))
            {
                switch (concurrentLicenseType)
                {
                    case ConcurrentLicenseType.Concurrent:
                        licenseDetails.LicenseKey = GetDesignerConcurrentKey();
                        break;
                    case ConcurrentLicenseType.Shared:
                        licenseDetails.LicenseKey = GetRuntimeConcurrentKey();
                        break;
                    default:
                        // Takes a key the pool reports as not held by any verified licence file.
                        // Example: with A held and B free, B is used. When every key is held, the
                        // key stays null.
                        licenseDetails.LicenseKey = GetLicenseKeysFromPool().Where(key => !key.Value).Select(key => key.Key).FirstOrDefault();
                        break;
                }
            }

            // Whether the key is concurrent depends on whether it matches a configured concurrent
            // key, not on the requested type. This choice decides the hardware binding in
            // PrepareDetails.
            bool concurrentKey = IsConcurrentKey(licenseDetails.LicenseKey);
            PrepareDetails(licenseDetails, userName, concurrentKey);
            License license = LicUtil.ActivateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword,
                LicenseLocation, true, ClientSideAuthenticationEnabled(), SecurityDisabled());

            if (string.IsNullOrEmpty(license.ErrorMsg))
            {
                // When a Concurrent or Shared request succeeds but the vendor's licence carries no
                // seat limit, it is refused after the fact. The pool refresh and count events
                // below still run, and no error event is raised for it.
                if (concurrentLicenseType != ConcurrentLicenseType.SingleUse && license.ConcurrentUserLimit < 1)
                {
                    license.ErrorMsg = LicUtil.CONCURRENT_LICENSE_MUST_BE_SERVER_BASED_LICENSING_MSG;
                }
                // The new licence file may now carry a pooled key, which turns that key to
                // allocated for subscribers.
                RefreshLicensePool();
                RaiseCountEvents();
            }
            else
            {
                RaiseEvent(EventType.Error, c => c.OnErrorMsg(string.Format("{0}: {1}", userName, license.ErrorMsg)));
            }
            return license;
        }

        public bool LicenseExist(string userName)
        {
            // Only checks that the file exists; its signature is not verified.
            return LicUtil.GetLicenseFile(userName, LicenseLocation) != null;
        }

        /// <summary>
        /// Validates the machine user's licence file (signature, hardware, user name, expiry,
        /// maintenance, and the vendor's answer when reachable). A concurrent licence must carry
        /// one of the concurrent keys and find a free seat. A valid user is added to the online
        /// users for the calling server.
        /// </summary>
        public License ValidateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain,
            string proxyPassword, string serverName, string portNumber, Guid clientSessionId)
        {
            try
            {
                return Validate(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, serverName, portNumber, clientSessionId);
            }
            catch (Exception ex)
            {
                return Failed(ex, userName);
            }
        }

        private License Validate(License licenseDetails, string userName, string proxyUserName, string proxyDomain,
            string proxyPassword, string serverName, string portNumber, Guid clientSessionId)
        {
            // The licence file is found by machine user name. The two early returns skip
            // PrepareDetails and LicUtil, and raise no event.
            XmlDocument licenseFile = LicUtil.GetLicenseFile(userName, LicenseLocation);
            if (licenseFile == null)
            {
                return new License(null, "Please activate your copy of Atlas.");
            }
            if (!LicUtil.VerifyXmlDocument(LicUtil.GetPublicKey(), licenseFile))
            {
                return new License(null, LicUtil.CORRUPTED_LICENSE_MSG);
            }

            // The limit signed into the file decides the binding. A limit above 0 validates
            // against the machine-only hash, the same hash a concurrent activation used.
            int concurrentUserLimit = ConcurrentUserLimit(licenseFile);
            PrepareDetails(licenseDetails, userName, concurrentUserLimit > 0);
            License license = LicUtil.ValidateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword,
                LicenseLocation, true, ClientSideAuthenticationEnabled(), SecurityDisabled());

            if (string.IsNullOrEmpty(license.ErrorMsg))
            {
                // Held across the seat check and the add, so two sessions cannot both take the
                // last seat.
                lock (_lock)
                {
                    if (concurrentUserLimit > 0)
                    {
                        if (!IsConcurrentKey(license.LicenseKey))
                        {
                            license.ErrorMsg = CONCURRENT_KEY_MISMATCH_MSG;
                        }
                        else if (!_onlineUsers.ContainsKey(clientSessionId) && ConcurrentUserCount(license.LicenseKey) >= concurrentUserLimit)
                        {
                            license.ErrorMsg = CONCURRENT_LIMIT_REACHED_MSG;
                        }
                    }
                    if (string.IsNullOrEmpty(license.ErrorMsg))
                    {
                        // The logon time is local time. A second validation of the same session on
                        // the same server adds nothing.
                        AddOnlineUser(new User(userName, serverName, portNumber, DateTime.Now, license.LicenseKey, concurrentUserLimit > 0, clientSessionId));
                    }
                }
                // Reached whenever LicUtil accepted the licence, including when the seat check
                // above refused it.
                RaiseCountEvents();
            }
            return license;
        }

        public void RemoveUsers(List<Guid> clientSessionIdList)
        {
            lock (_lock)
            {
                foreach (Guid clientSessionId in clientSessionIdList)
                {
                    // Ids that are not online are ignored.
                    _onlineUsers.Remove(clientSessionId);
                }
            }
            // Both events are raised even when no listed id was online.
            RaiseOnlineUserListChanged();
            RaiseCountEvents();
        }

        /// <summary>
        /// Ends the sessions: every server they were logged on to is told to mark them invalid,
        /// then they are removed here.
        /// </summary>
        public void RemoveUsersAndMarkInvalid(List<Guid> clientSessionIdList)
        {
            List<User> users;
            lock (_lock)
            {
                // Snapshot under the lock. Unknown ids are skipped, and a session on several
                // servers yields one User per server. The remote calls below then run without the
                // lock.
                users = clientSessionIdList.Where(_onlineUsers.ContainsKey).SelectMany(id => _onlineUsers[id]).ToList();
            }
            foreach (User user in users)
            {
                try
                {
                    // IsWebService re-reads config.xml; a server that has since left the list is
                    // contacted as non-web, unless a cached proxy already exists.
                    ServerProxy(user.ServerName, user.ServerPort, IsWebService(user.ServerName, user.ServerPort)).MarkUserAsInvalid(user.ClientSessionId);
                }
                catch (Exception ex)
                {
                    // A server that fails is reported, and the loop moves on to the remaining
                    // users.
                    DropServerProxy(user.ServerName, user.ServerPort);
                    AtlasEventLog.Write(ex);
                    RaiseEvent(EventType.Error, c => c.OnErrorMsg(string.Format("Unable to end the session of {0} on {1}:{2}. {3}", user.UserName, user.ServerName, user.ServerPort, ex.Message)));
                }
            }
            // Local removal covers every listed id, whether or not its servers were reached.
            RemoveUsers(clientSessionIdList);
        }

        public List<User> GetOnlineUsers()
        {
            lock (_lock)
            {
                // The result is flattened, so a session logged on to two servers appears twice.
                return _onlineUsers.Values.SelectMany(users => users).ToList();
            }
        }

        #endregion

        #region Server list and settings

        public List<ServerDetails> LoadServerList()
        {
            // Missing attributes come back as empty strings.
            return ServerElements().Select(server => new ServerDetails(Attribute(server, "name"), Attribute(server, "port"))).ToList();
        }

        /// <summary>
        /// Replaces the server list and the three switches in config.xml. A server already listed
        /// keeps its webService setting.
        /// </summary>
        public void SaveServerList(IList<ServerDetails> servers, bool clientSideAuthentication, bool disableSecurity, bool cloudBasedLicensing)
        {
            // The lock keeps this load-modify-save from interleaving with SaveConcurrentKey, which
            // writes the same file.
            lock (_lock)
            {
                XDocument config = LoadConfig();
                XElement atlasServers = Element(config.Root, "AtlasServers");
                // Captured before RemoveNodes so each server's webService value can be carried
                // over.
                List<XElement> previous = atlasServers.Elements("Server").ToList();
                atlasServers.RemoveNodes();
                foreach (ServerDetails server in servers)
                {
                    // Matched by name without case and port exactly. Example: old entry "SRV"/8000
                    // with webService true; saving "srv"/"8000" keeps true, while a new server
                    // gets "false".
                    XElement old = previous.FirstOrDefault(el => Attribute(el, "name").Equals(server.Name, StringComparison.InvariantCultureIgnoreCase) && Attribute(el, "port") == server.Port);
                    atlasServers.Add(new XElement("Server", new XAttribute("name", server.Name), new XAttribute("port", server.Port),
                        new XAttribute("webService", old != null ? Attribute(old, "webService") : "false")));
                }
                // Written lowercase; ConfigFlag parses with bool.TryParse, which accepts any case.
                SetKey(config, "ClientSideAuthentication", clientSideAuthentication.ToString().ToLower());
                SetKey(config, "DisableSecurity", disableSecurity.ToString().ToLower());
                SetKey(config, "CloudBasedLicensing", cloudBasedLicensing.ToString().ToLower());
                config.Save(SettingsPath(CONFIG_XML));
            }
            RaiseEvent(EventType.Info, c => c.OnInfoMsg("Server list saved"));
        }

        public bool ClientSideAuthenticationEnabled()
        {
            // A missing or unparsable setting gives false, as do the other two switches.
            return ConfigFlag("ClientSideAuthentication");
        }

        public bool SecurityDisabled()
        {
            return ConfigFlag("DisableSecurity");
        }

        public bool CloudBasedLicensing()
        {
            return ConfigFlag("CloudBasedLicensing");
        }

        #endregion

        #region License pool

        /// <summary>
        /// Adds licence keys to LicensePool.xml.
        /// </summary>
        public void ImportLicenses(List<string> licenseKeys)
        {
            lock (_lock)
            {
                XDocument pool = LoadLicensePool();
                // Null and empty keys are dropped before trimming. The duplicate test is
                // case-sensitive and sees keys added earlier in this loop, so repeats within the
                // input are added once.
                foreach (string licenseKey in licenseKeys.Where(key => !string.IsNullOrEmpty(key)).Select(key => key.Trim()))
                {
                    if (!pool.Root.Elements("License").Any(el => Attribute(el, "Key") == licenseKey))
                    {
                        pool.Root.Add(new XElement("License", new XAttribute("Key", licenseKey)));
                    }
                }
                pool.Save(SettingsPath(LICENSEPOOL_XML));
            }
            // Runs after the lock is released because it raises events.
            RefreshLicensePool();
        }

        /// <summary>
        /// Each pooled key maps to whether a valid licence file already carries it.
        /// </summary>
        public Dictionary<string, bool> GetLicenseKeysFromPool()
        {
            // Holds the keys of the verified licence files only. HashSet uses the default
            // comparer, so the match with pool keys is case-sensitive.
            HashSet<string> allocatedKeys = new HashSet<string>(VerifiedLicenseFiles().Select(doc => new License(doc.DocumentElement.OuterXml, null).LicenseKey).Where(key => key != null));
            Dictionary<string, bool> pool = new Dictionary<string, bool>();
            foreach (XElement license in LoadLicensePool().Root.Elements("License"))
            {
                string key = Attribute(license, "Key");
                // Entries without a key are skipped, and for a repeated key the first entry
                // counts.
                if (key.Length > 0 && !pool.ContainsKey(key))
                {
                    pool.Add(key, allocatedKeys.Contains(key));
                }
            }
            return pool;
        }

        public void RefreshLicensePool()
        {
            Dictionary<string, bool> pool = GetLicenseKeysFromPool();
            // The dictionary is built once, and every subscriber receives that same instance.
            RaiseEvent(EventType.LicensePoolChange, c => c.OnLicensePoolChange(pool));
        }

        #endregion

        #region Concurrent licences

        public void SaveConcurrentKey(string designerConcurrentKey, string runtimeConcurrentKey)
        {
            lock (_lock)
            {
                XDocument config = LoadConfig();
                // Null is stored as an empty string, which ConfigKey reads back as null, so
                // clearing a key makes it match no licence.
                SetKey(config, "DesignerConcurrentLicense", designerConcurrentKey ?? string.Empty);
                SetKey(config, "RuntimeConcurrentLicense", runtimeConcurrentKey ?? string.Empty);
                config.Save(SettingsPath(CONFIG_XML));
            }
            // Changing a key changes which online users count against it, so the counts are
            // resent.
            RaiseCountEvents();
        }

        public string GetDesignerConcurrentKey()
        {
            return ConfigKey("DesignerConcurrentLicense");
        }

        public string GetRuntimeConcurrentKey()
        {
            return ConfigKey("RuntimeConcurrentLicense");
        }

        public int GetDesignerConcurrentUserCount()
        {
            return ConcurrentUserCount(GetDesignerConcurrentKey());
        }

        public int GetDesignerMaxConcurrentUserLimit()
        {
            return MaxConcurrentUserLimit(GetDesignerConcurrentKey());
        }

        public int GetRuntimeConcurrentUserCount()
        {
            return ConcurrentUserCount(GetRuntimeConcurrentKey());
        }

        public int GetRuntimeMaxConcurrentUserLimit()
        {
            return MaxConcurrentUserLimit(GetRuntimeConcurrentKey());
        }

        /// <summary>
        /// A seat is one client session holding the key, however many servers it uses.
        /// </summary>
        private int ConcurrentUserCount(string licenseKey)
        {
            if (string.IsNullOrEmpty(licenseKey)) return 0;
            lock (_lock)
            {
                // Counts sessions, not entries. Example: session S1 on servers A and B and session
                // S2 on A, all holding key K, give 2. Keys are compared without case.
                return _onlineUsers.Values.Count(users => users.Any(user => licenseKey.Equals(user.LicenseKey, StringComparison.InvariantCultureIgnoreCase)));
            }
        }

        /// <summary>
        /// The seat limit is the one the vendor signed into the licences carrying the key; with
        /// no such valid licence it is 0.
        /// </summary>
        private int MaxConcurrentUserLimit(string licenseKey)
        {
            if (string.IsNullOrEmpty(licenseKey)) return 0;
            // Takes the highest limit among the verified files carrying the key. Example: files
            // with limits 5 and 10 give 10; with no such file, DefaultIfEmpty yields 0.
            return VerifiedLicenseFiles().Where(doc => licenseKey.Equals(new License(doc.DocumentElement.OuterXml, null).LicenseKey, StringComparison.InvariantCultureIgnoreCase))
                .Select(ConcurrentUserLimit).DefaultIfEmpty(0).Max();
        }

        private bool IsConcurrentKey(string licenseKey)
        {
            // Each call re-reads config.xml twice. An unset key comes back as null and never
            // equals a key.
            return !string.IsNullOrEmpty(licenseKey)
                   && (licenseKey.Equals(GetDesignerConcurrentKey(), StringComparison.InvariantCultureIgnoreCase)
                       || licenseKey.Equals(GetRuntimeConcurrentKey(), StringComparison.InvariantCultureIgnoreCase));
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A failure is answered as a refused licence carrying its message, so the server service
        /// can hand it on to the client as it does every other refusal.
        /// </summary>
        private License Failed(Exception ex, string userName)
        {
            AtlasEventLog.Write(ex);
            RaiseEvent(EventType.Error, c => c.OnErrorMsg(string.Format("{0}: {1}", userName, ex.Message)));
            // The refusal carries only the exception's message back to the caller.
            return new License(null, ex.Message);
        }

        /// <summary>
        /// Server-based licences are bound to this licensing server: concurrent ones to the
        /// machine, named ones to machine and user (without hardware values when cloud based).
        /// </summary>
        private void PrepareDetails(License licenseDetails, string userName, bool concurrent)
        {
            // The cloud switch is read once here, so both properties and the hash agree.
            bool cloud = CloudBasedLicensing();
            licenseDetails.ServerBasedLicensing = true;
            licenseDetails.CloudBasedLicensing = cloud;
            licenseDetails.MachineUserName = userName;
            if (concurrent)
            {
                licenseDetails.HardwareId = cloud ? MachineInfo.GenerateCloudMachineOnlyHash() : MachineInfo.GenerateMachineOnlyHash();
            }
            else
            {
                licenseDetails.HardwareId = cloud ? MachineInfo.GenerateCloudLicensingServerHash(userName) : MachineInfo.GenerateLicensingServerHash(userName);
            }
        }

        private void AddOnlineUser(User user)
        {
            lock (_lock)
            {
                List<User> users;
                // The list is created on the session's first server.
                if (!_onlineUsers.TryGetValue(user.ClientSessionId, out users))
                {
                    users = new List<User>();
                    _onlineUsers.Add(user.ClientSessionId, users);
                }
                // A repeat for the same server and port returns while still inside the lock, so no
                // event is raised for it.
                if (users.Any(u => u.ServerName.Equals(user.ServerName, StringComparison.InvariantCultureIgnoreCase) && u.ServerPort == user.ServerPort))
                {
                    return;
                }
                users.Add(user);
            }
            // Raised after the lock is released, so callbacks do not run while holding it.
            RaiseOnlineUserListChanged();
        }

        private void RaiseOnlineUserListChanged()
        {
            // A snapshot copied under the lock; subscribers get a list that later changes do not
            // affect.
            List<User> onlineUsers = GetOnlineUsers();
            RaiseEvent(EventType.OnlineUserListChange, c => c.OnOnlineUserListChanged(onlineUsers));
        }

        private void RaiseCountEvents()
        {
            // All four values are computed before any callback, so every subscriber receives the
            // same numbers. Each getter re-reads config.xml, and the two maxima also scan and
            // verify every licence file.
            int designerCount = GetDesignerConcurrentUserCount();
            int designerMax = GetDesignerMaxConcurrentUserLimit();
            int runtimeCount = GetRuntimeConcurrentUserCount();
            int runtimeMax = GetRuntimeMaxConcurrentUserLimit();
            RaiseEvent(EventType.DesignerConcurrentUserCountChange, c => c.OnDesignerConcurrentUserCountChange(designerCount));
            RaiseEvent(EventType.DesignerMaxConcurrentUserLimitChange, c => c.OnDesignerMaxConcurrentUserLimitChange(designerMax));
            RaiseEvent(EventType.RuntimeConcurrentUserCountChange, c => c.OnRuntimeConcurrentUserCountChange(runtimeCount));
            RaiseEvent(EventType.RuntimeMaxConcurrentUserLimitChange, c => c.OnRuntimeMaxConcurrentUserLimitChange(runtimeMax));
        }

        /// <summary>
        /// Calls every subscriber of the event type. A subscriber whose channel fails is dropped.
        /// </summary>
        private void RaiseEvent(EventType eventType, Action<IAtlasServerLicensingEvents> callback)
        {
            List<KeyValuePair<string, CallbackInfo>> subscribers;
            lock (_lock)
            {
                // A subscriber qualifies only when its mask contains every bit of eventType.
                // Example: a mask of Info|Error receives Error events.
                subscribers = _subscribers.Where(s => (s.Value.Subscriptions & eventType) == eventType).ToList();
            }
            foreach (KeyValuePair<string, CallbackInfo> subscriber in subscribers)
            {
                try
                {
                    // Calls run outside the lock on the snapshot, so a callback that blocks does
                    // not stall other service calls.
                    callback(subscriber.Value.Callback);
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(ex);
                    lock (_lock)
                    {
                        // The failing session is unsubscribed, and it gets no further events until
                        // it subscribes again.
                        _subscribers.Remove(subscriber.Key);
                    }
                }
            }
        }

        private ServerServiceResilientProxy ServerProxy(string serverName, string port, bool webService)
        {
            // The webService flag is used only when the proxy is created; a cached proxy keeps the
            // mode it was built with.
            string key = serverName + ":" + port;
            lock (_lock)
            {
                ServerServiceResilientProxy proxy;
                if (!_serverList.TryGetValue(key, out proxy))
                {
                    proxy = new ServerServiceResilientProxy(webService, serverName, port);
                    _serverList.Add(key, proxy);
                }
                return proxy;
            }
        }

        private void DropServerProxy(string serverName, string port)
        {
            ServerServiceResilientProxy proxy;
            lock (_lock)
            {
                // Removed under the lock and closed outside it, so the close, which may block,
                // does not hold the lock.
                if (_serverList.TryGetValue(serverName + ":" + port, out proxy))
                {
                    _serverList.Remove(serverName + ":" + port);
                }
            }
            try
            {
                if (proxy != null) ResilientProxy.CloseProxy(proxy.Instance);
            }
            catch (Exception ex)
            {
                // Getting Instance rebuilds a faulted client, which connects at once on Mono.
                AtlasEventLog.Write(ex);
            }
        }

        private bool IsWebService(string serverName, string port)
        {
            // Uses the same matching as SaveServerList: name without case, port exactly, and
            // webService equal to "true" in any case.
            return ServerElements().Any(el => Attribute(el, "name").Equals(serverName, StringComparison.InvariantCultureIgnoreCase)
                                              && Attribute(el, "port") == port
                                              && Attribute(el, "webService").Equals("true", StringComparison.OrdinalIgnoreCase));
        }

        private static string ListeningPort()
        {
            OperationContext context = OperationContext.Current;
            // Prefers the host's first base address and otherwise uses the address of the endpoint
            // that received the call.
            Uri address = context.Host.BaseAddresses.Count > 0 ? context.Host.BaseAddresses[0] : context.EndpointDispatcher.EndpointAddress.Uri;
            return address.Port.ToString();
        }

        private static XmlDocument VerifiedLicenseFile(string userName)
        {
            XmlDocument licenseFile = LicUtil.GetLicenseFile(userName, LicenseLocation);
            // Returns null both for a missing file and for one whose signature does not verify.
            return licenseFile != null && LicUtil.VerifyXmlDocument(LicUtil.GetPublicKey(), licenseFile) ? licenseFile : null;
        }

        /// <summary>
        /// The licence files of the Configuration folder whose signature verifies.
        /// </summary>
        private static List<XmlDocument> VerifiedLicenseFiles()
        {
            List<XmlDocument> licenseFiles = new List<XmlDocument>();
            string folder = AtlasFile.GetPath(LicenseLocation);
            if (Directory.Exists(folder))
            {
                // Every file with the licence extension is checked, whatever user it is named
                // after.
                foreach (string file in Directory.GetFiles(folder, "*" + LicUtil.DEFAULT_LICENSE_FILE_EXTENSION))
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        // With no resolver, loading does not fetch external DTDs or entities
                        // referenced by the file.
                        doc.XmlResolver = null;
                        doc.Load(file);
                        if (LicUtil.VerifyXmlDocument(LicUtil.GetPublicKey(), doc))
                        {
                            licenseFiles.Add(doc);
                        }
                    }
                    catch (XmlException ex)
                    {
                        // Only malformed XML is logged and skipped; any other exception, such as
                        // an I/O error, propagates to the caller.
                        AtlasEventLog.Write(ex);
                    }
                }
            }
            return licenseFiles;
        }

        private static int ConcurrentUserLimit(XmlDocument licenseFile)
        {
            // Uses the first element with that tag. A missing or non-numeric value gives 0, which
            // the rest of this service treats as a named, non-concurrent licence.
            XmlNode node = licenseFile.GetElementsByTagName(LicUtil.CONCURRENT_USER_LIMIT)[0];
            int limit;
            return node != null && int.TryParse(node.InnerText, out limit) ? limit : 0;
        }

        private IEnumerable<XElement> ServerElements()
        {
            XElement atlasServers = LoadConfig().Root.Element("AtlasServers");
            // Copied with ToList, so callers iterate a list detached from the loaded document; a
            // missing section gives an empty sequence.
            return atlasServers == null ? Enumerable.Empty<XElement>() : atlasServers.Elements("Server").ToList();
        }

        private bool ConfigFlag(string setting)
        {
            bool value;
            // False unless the stored value parses as true.
            return bool.TryParse(ConfigKey(setting), out value) && value;
        }

        private string ConfigKey(string setting)
        {
            XElement element = LoadConfig().Root.Element(setting);
            // Each setting is stored in the Key attribute of its element. A missing element or
            // attribute reads as "", which becomes null.
            string key = element == null ? string.Empty : Attribute(element, "Key");
            return key.Length == 0 ? null : key;
        }

        private static void SetKey(XDocument config, string setting, string value)
        {
            // Creates the setting's element under the root when it is missing.
            Element(config.Root, setting).SetAttributeValue("Key", value);
        }

        private static XElement Element(XElement parent, string name)
        {
            XElement element = parent.Element(name);
            if (element == null)
            {
                element = new XElement(name);
                parent.Add(element);
            }
            return element;
        }

        private static string Attribute(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? string.Empty : attribute.Value;
        }

        private static XDocument LoadConfig()
        {
            return LoadSettings(CONFIG_XML, "AtlasConfiguration");
        }

        private static XDocument LoadLicensePool()
        {
            return LoadSettings(LICENSEPOOL_XML, "LicensePool");
        }

        private static XDocument LoadSettings(string fileName, string rootName)
        {
            string path = SettingsPath(fileName);
            // A missing file gives an empty document. An existing file that is not well-formed XML
            // makes XDocument.Load throw.
            XDocument doc = File.Exists(path) ? XDocument.Load(path) : new XDocument();
            if (doc.Root == null)
            {
                // An empty document gets the root element, so callers can use Root without a null
                // check.
                doc.Add(new XElement(rootName));
            }
            return doc;
        }

        /// <summary>
        /// The settings sit in the folder of the service, where the licensing app writes them.
        /// </summary>
        private static string SettingsPath(string fileName)
        {
            // The folder of the executing assembly, independent of the process's current
            // directory.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
        }

        #endregion
    }
}
