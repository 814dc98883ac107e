/*
 * Serves add-in calls by forwarding them to data service connections and keeping per-connection
 * caches between calls. Logon fills a dictionary of connections keyed by service instance name,
 * and most later calls resolve a connection from a name (an empty name picks the first one) and
 * pass the session id with each server call. Metadata, labels, default companies and date
 * intervals are fetched on first use and kept until Logoff or a system date change. A master query
 * is split into server queries: each runs at its connection, after its range dates are converted,
 * or in a lazily created memory cache, and the results are mashed up in memory. Union results can
 * also be loaded into SQLite to evaluate a formula over them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using CyriRen.Atlas6.CacheManager;
using CyriRen.Atlas6.ClientServiceLibrary.Compiler;
using CyriRen.Atlas6.ClientServiceLibrary.Mashup;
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
using CyriRen.Atlas6.Common.Query;
using CyriRen.Atlas6.Common.SQLite;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Contracts.Contract;
using Perceiveit.Data;
using Perceiveit.Data.Query;

namespace CyriRen.Atlas6.ClientServiceLibrary
{
    /// <summary>
    /// The client-side host behind the client's named pipe. One instance serves every add-in call:
    /// it keeps one data service connection per service the user logged on to (keyed by the
    /// service's instance name, the connection name the queries carry), the per-connection
    /// metadata cache (ClientCache), the local caches (AtlasCacheManager) and the date intervals.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class AtlasClientService : IAtlasClientService
    {
        /// <summary>
        /// Never null: the constructor rejects null settings. The shown code only returns it from
        /// GetConnectionSettings.
        /// </summary>
        private readonly ConnectionSettings _connectionSettings;
        private readonly License _license;
        /// <summary>
        /// Lock taken around adding and removing entries of _dataServiceConnections in LogonService
        /// and LogoffServerServiceConnection.
        /// </summary>
        private readonly object _syncDataServiceConnections = new object();
        /// <summary>
        /// Keys are service instance names compared case-insensitively, so "Prod" and "PROD" name
        /// one connection. Logoff swaps in a fresh dictionary instead of clearing this one.
        /// </summary>
        private Dictionary<string, DataServiceConnection> _dataServiceConnections = DataServiceConnectionsNew();
        /// <summary>
        /// Keyed by connection name. A server answer of null is stored as an empty string, so a
        /// connection with no default company is not asked again.
        /// </summary>
        private readonly Dictionary<string, string> _defaultCompanies = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <remarks>
        /// Date intervals are cached per connection and company; a change of system date clears them.
        /// </remarks>
        private readonly Dictionary<string, Dictionary<string, IQueryResult>> _dateInterval = new Dictionary<string, Dictionary<string, IQueryResult>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Null until CacheManager() first creates a memory cache. Logoff disposes it and sets it
        /// back to null, so local cache tables do not survive a logoff.
        /// </summary>
        private AtlasCacheManager _cacheManager;
        private ApplicationConfig _applicationConfig;
        private ClientConfig _clientConfig;
        /// <summary>
        /// Starts as the thread's current culture until Logon sets the add-in's locale. It is used
        /// to read client dates in query ranges and to format TableUnion results.
        /// </summary>
        private CultureInfo _clientCulture = CultureInfo.CurrentCulture;
        /// <summary>
        /// Default language until UserLanguage is given a non-empty value. GetLabelsByLanguage
        /// falls back to it.
        /// </summary>
        private string _userLanguage = "en-us";
        /// <summary>
        /// Set by Logon even when every service failed to log on. Only Logoff clears it.
        /// </summary>
        private bool _loggedOn;

        public AtlasClientService(ConnectionSettings connectionSettings, Guid clientSessionId, License license)
        {
            // A null argument is rejected here, so the other members can use _connectionSettings
            // without a null check.
            if (connectionSettings == null)
            {
                throw new Exception("Connection settings must be specified.");
            }
            _connectionSettings = connectionSettings;
            ClientSessionId = clientSessionId;
            _license = license;
        }

        public Guid ClientSessionId { get; private set; }

        /// <summary>
        /// Keeps the field initializer and Logoff using the same case-insensitive comparer.
        /// </summary>
        private static Dictionary<string, DataServiceConnection> DataServiceConnectionsNew()
        {
            return new Dictionary<string, DataServiceConnection>(StringComparer.OrdinalIgnoreCase);
        }

        #region Session

        /// <summary>Logs on to every service of the client configuration; one result per service id.</summary>
        public Dictionary<Guid, LogonResult> Logon(CultureInfo locale, ApplicationConfig applicationConfig, ClientConfig clientConfig)
        {
            // The culture and configs are stored before any service logs on, so they are in place
            // even if a service logon fails.
            _clientCulture = locale;
            _applicationConfig = applicationConfig;
            _clientConfig = clientConfig;
            var logonResults = new Dictionary<Guid, LogonResult>();
            // A null service list is treated as empty, which gives an empty result, but the
            // service still counts as logged on.
            foreach (var service in clientConfig.ServiceLogonDetails.Services ?? new List<Service>())
            {
                // Results are keyed by service id, so of two services with the same id only the
                // later result remains.
                logonResults[service.Id] = LogonService(service, clientConfig.ServiceLogonDetails);
            }
            // Per-service failures are reported in the returned results and do not block this
            // flag.
            _loggedOn = true;
            return logonResults;
        }

        /// <summary>
        /// Opens a session at one data service with the service's own credential (or the shared
        /// logon details when it has none). A failed logon is reported in the result, not thrown.
        /// </summary>
        public LogonResult LogonService(Service service, ServicesLogonDetails servicesLogonDetails)
        {
            LogonCredential credential;
            // A credential stored for this service id wins. Otherwise one is built from the shared
            // user, machine and device details.
            if (!servicesLogonDetails.LogonCredentialsDictionary.TryGetValue(service.Id, out credential))
            {
                credential = new LogonCredential
                {
                    UserName = servicesLogonDetails.UserName,
                    Password = servicesLogonDetails.Password,
                    MachineUserName = servicesLogonDetails.MachineUserName,
                    MachineUserDomainName = servicesLogonDetails.MachineUserDomainName,
                    DeviceName = servicesLogonDetails.DeviceName,
                    ServiceId = service.Id,
                    ServiceDataPlatform = service.DataPlatform
                };
            }
            // This writes the session id onto the credential object itself, including one that
            // came from LogonCredentialsDictionary.
            credential.ClientSessionId = ClientSessionId;

            try
            {
                AtlasEventLog.Write(string.Format("AtlasClientService.LogonService: connecting '{0}' to {1} ({2}:{3})", credential.UserName, service.InstanceName, service.Server.ServerName, service.Port));
                // The connection takes the service's instance name as its name, which is the key
                // used later. The machine user and domain fall back to the shared details when the
                // credential leaves them null.
                var connection = new DataServiceConnection(service.InstanceName)
                {
                    Service = service,
                    Username = credential.UserName,
                    Domain = credential.Domain,
                    Password = credential.Password,
                    MachineUserName = credential.MachineUserName ?? servicesLogonDetails.MachineUserName,
                    MachineUserDomainName = credential.MachineUserDomainName ?? servicesLogonDetails.MachineUserDomainName,
                    DeviceName = credential.DeviceName,
                    IsMobileConnection = credential.Mobile,
                    ClientSessionId = ClientSessionId,
                    ServerService = new ServerServiceResilientProxy(credential, service, service.Server.ServerName, service.Port)
                };

                // The session property logs on (and loads the saved client cache) on first read.
                var session = connection.ClientSession;
                // This runs only after reading ClientSession succeeded, so a connection whose
                // logon threw is never stored. An existing connection with the same instance name
                // is replaced.
                lock (_syncDataServiceConnections)
                {
                    _dataServiceConnections[service.InstanceName] = connection;
                }
                return new LogonResult { LogonState = LogonState.LoggedIn };
            }
            catch (Exception ex)
            {
                // The error is logged and returned as a LoggedOut result, so one failing service
                // does not stop Logon from trying the others.
                AtlasEventLog.Write(string.Format("AtlasClientService.LogonService: Error connecting to {0}", service.InstanceName), ex, System.Diagnostics.EventLogEntryType.Error);
                return new LogonResult { LogonState = LogonState.LoggedOut, ErrorMsg = ex.Message, ErrorToString = ex.ToString() };
            }
        }

        public bool IsLoggedOn()
        {
            return _loggedOn;
        }

        /// <summary>Ends every session (saving the client caches where the service asks for it).</summary>
        public void Logoff()
        {
            // ToList takes a snapshot because LogoffServerServiceConnection removes entries from
            // the dictionary during the loop.
            foreach (var connection in _dataServiceConnections.Values.ToList())
            {
                // Connections are logged off by service id. That call finds the first connection
                // whose service has the id.
                LogoffServerServiceConnection(connection.Service.Id);
            }
            if (_cacheManager != null)
            {
                _cacheManager.Dispose();
                _cacheManager = null;
            }
            // The dictionary is replaced rather than cleared. The default companies and date
            // intervals are dropped as well, because they belong to the old sessions.
            _dataServiceConnections = DataServiceConnectionsNew();
            _defaultCompanies.Clear();
            _dateInterval.Clear();
            _loggedOn = false;
        }

        public bool LogoffServerServiceConnection(Guid serviceId)
        {
            // The lookup is by service id, not by name. If no connection matches, the method
            // returns false and leaves the dictionary unchanged.
            var connection = _dataServiceConnections.Values.FirstOrDefault(c => c.Service.Id == serviceId);
            if (connection == null)
            {
                return false;
            }
            // A failing disconnect is only logged, and the connection is removed anyway, so the
            // client does not keep a connection it tried to end.
            try
            {
                connection.SessionDisconnect(serviceId);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(string.Format("AtlasClientService.LogoffServerServiceConnection: {0}", connection.Name), ex, System.Diagnostics.EventLogEntryType.Error);
            }
            lock (_syncDataServiceConnections)
            {
                _dataServiceConnections.Remove(connection.Name);
            }
            return true;
        }

        public IList<Service> DataConnections()
        {
            // The list comes from the client configuration, not from the logged-on connections, so
            // it includes services whose logon failed. Before Logon it is an empty list.
            return _clientConfig != null && _clientConfig.ServiceLogonDetails.Services != null ? _clientConfig.ServiceLogonDetails.Services : new List<Service>();
        }

        public Service GetDataConnection(string connectionName)
        {
            // The name is resolved first, so an empty name matches the service of the first
            // logged-on connection. Null is returned when nothing matches.
            return DataConnections().FirstOrDefault(service => service.AreEqual(ConnectionName(connectionName)));
        }

        public ClientConfig GetClientConfig()
        {
            return _clientConfig;
        }

        public ApplicationConfig GetApplicationConfig()
        {
            return _applicationConfig;
        }

        public ConnectionSettings GetConnectionSettings()
        {
            return _connectionSettings;
        }

        public License GetLicense()
        {
            return _license;
        }

        public bool IsEndPointRunning()
        {
            return true;
        }

        public string GetAtlasRibbonText()
        {
            // Before Logon, the ribbon text of a default ApplicationConfig is returned.
            return _applicationConfig != null ? _applicationConfig.AtlasRibbonText : new ApplicationConfig().AtlasRibbonText;
        }

        public string UserLanguage(string userLanguage = null)
        {
            // A null or empty argument only reads the current language. Any other value replaces
            // it for later label lookups.
            if (!string.IsNullOrEmpty(userLanguage))
            {
                _userLanguage = userLanguage;
            }
            return _userLanguage;
        }

        /// <summary>The named connection, or the first one when no name is given.</summary>
        private string ConnectionName(string connectionName)
        {
            // An empty name picks the first connection the dictionary enumerates. With no
            // connections this gives an empty string, which Connection then cannot find.
            if (string.IsNullOrEmpty(connectionName))
            {
                var first = _dataServiceConnections.Values.FirstOrDefault();
                return first != null ? first.Name : string.Empty;
            }
            return connectionName;
        }

        private DataServiceConnection Connection(string connectionName)
        {
            DataServiceConnection connection;
            // An unknown name becomes a FaultException carrying a ServiceConnectionException, so
            // pipe clients get a typed fault rather than a generic one. The message quotes the
            // name as it was passed in, which may be empty.
            if (!_dataServiceConnections.TryGetValue(ConnectionName(connectionName), out connection))
            {
                var exception = new ServiceConnectionException(string.Format("AtlasClientService: no connection '{0}' is logged on.", connectionName));
                throw new FaultException<ServiceConnectionException>(exception, new FaultReason(exception.Message));
            }
            return connection;
        }

        #endregion

        #region Labels

        public string GetLabelByLanguage(string labelIdentifier, string language)
        {
            // One identifier is wrapped in a list and read back by its key. A label found neither
            // in the cache nor at the server makes the indexer throw KeyNotFoundException.
            return GetLabelsByLanguage(null, new List<string> { labelIdentifier }, language)[labelIdentifier];
        }

        /// <summary>
        /// Labels come from the cache of the connection, then from the Atlas label file of the
        /// language, then from the data service; what the service returns is cached.
        /// </summary>
        public Dictionary<string, string> GetLabelsByLanguage(string connectionName, List<string> labelIdentifier, string language)
        {
            var name = ConnectionName(connectionName);
            // The language is lowercased, so "EN-US" and "en-us" share one cache entry and one
            // label file name.
            language = (string.IsNullOrEmpty(language) ? UserLanguage() : language).ToLowerInvariant();

            var cache = ClientCache.Instance(name);
            // The label file of a language is read once per connection cache. When the file is
            // absent, an empty dictionary is stored, so the file is not looked for again.
            if (!cache.LanguageCodeToLabels.ContainsKey(language))
            {
                cache.AddLanguageCodeToLabels(language, LabelsGet(language));
            }
            var cachedLabels = cache.LanguageCodeToLabels[language];

            var labels = new Dictionary<string, string>();
            var missingLabels = new List<string>();
            // Distinct removes repeated identifiers so each one is looked up and asked for once.
            foreach (var identifier in labelIdentifier.Distinct())
            {
                string label;
                if (cachedLabels.TryGetValue(identifier, out label))
                {
                    labels[identifier] = label;
                }
                else
                {
                    missingLabels.Add(identifier);
                }
            }

            // Only the identifiers missing from the cache go to the server. Its answers are added
            // to both the result and the cached dictionary, so the next call finds them locally.
            // Identifiers the server does not return are absent from the result and are asked for
            // again next time.
            if (missingLabels.Count > 0)
            {
                try
                {
                    var connection = Connection(name);
                    foreach (var serverLabel in connection.ServerService.GetLabelsByLanguage(connection.ClientSession.Id, missingLabels, language))
                    {
                        labels[serverLabel.Key] = serverLabel.Value;
                        cachedLabels[serverLabel.Key] = serverLabel.Value;
                    }
                }
                catch (EndpointNotFoundException endpointNotFoundException)
                {
                    var exception = new ServiceConnectionException(string.Format("AtlasClientService.GetLabelsByLanguage: Connection='{0}'", name), endpointNotFoundException);
                    throw new FaultException<ServiceConnectionException>(exception, new FaultReason(exception.Message));
                }
            }
            return labels;
        }

        /// <summary>
        /// Reads the "@LBL1 text" lines of the Atlas label file of the language, which the installer
        /// writes to the Label folder of the program folder (Utils installlabels).
        /// </summary>
        private static Dictionary<string, string> LabelsGet(string language)
        {
            var labels = new Dictionary<string, string>();
            // The path is <base directory>\Label\<language>.lbl. For example, "en-us" reads
            // Label\en-us.lbl under the program folder.
            var fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Label", language + ".lbl");
            if (File.Exists(fileName))
            {
                foreach (var line in File.ReadAllLines(fileName))
                {
                    var space = line.IndexOf(' ');
                    // A line must start with "@" and have its first space at index 2 or later, so
                    // the key has at least one character after "@". For example, "@XY1 Sales
                    // order" gives the key "@XY1" and the value "Sales order". Other lines are
                    // skipped, and a repeated key keeps its last value.
                    if (line.StartsWith("@") && space > 1)
                    {
                        labels[line.Substring(0, space)] = line.Substring(space + 1).Trim();
                    }
                }
            }
            return labels;
        }

        public Dictionary<string, string> LabelSearch(string connectionName, string language, string searchCriteria)
        {
            var connection = Connection(connectionName);
            // Searches are not cached; each call goes to the server.
            return connection.ServerService.LabelSearch(connection.ClientSession.Id, language, searchCriteria);
        }

        #endregion

        #region Metadata

        public List<Entity> EntityList(string connectionName)
        {
            var connection = Connection(connectionName);
            var cache = ClientCache.Instance(connection.Name);
            // Null means the list has not been loaded for this connection. Once it is loaded,
            // later calls return the cached list without going to the server.
            if (cache.EntityList == null)
            {
                cache.EntityList = connection.ServerService.EntityList(connection.ClientSession.Id, false);
            }
            return cache.EntityList;
        }

        public List<Entity> EntitySearch(string connectionName, string criteria)
        {
            // The criteria is matched as a case-insensitive substring of the name or the label, so
            // an empty criteria matches every entity. Entities whose name or label starts with
            // "DEL_" (case-sensitive) are left out even when they match.
            return EntityList(connectionName).Where(entity =>
                (Attribute(entity, "Name").IndexOf(criteria, StringComparison.OrdinalIgnoreCase) >= 0 || Attribute(entity, "Label").IndexOf(criteria, StringComparison.OrdinalIgnoreCase) >= 0)
                && !Attribute(entity, "Name").StartsWith("DEL_") && !Attribute(entity, "Label").StartsWith("DEL_")).ToList();
        }

        /// <summary>
        /// A missing or null attribute reads as an empty string, so the IndexOf and StartsWith
        /// calls in EntitySearch never see null.
        /// </summary>
        private static string Attribute(Entity entity, string name)
        {
            string value;
            return entity.Attributes.TryGetValue(name, out value) && value != null ? value : string.Empty;
        }

        public List<Entity> EnumList(string connectionName)
        {
            var connection = Connection(connectionName);
            var cache = ClientCache.Instance(connection.Name);
            // Same lazy, per-connection loading as EntityList. A null cache field triggers one
            // server call.
            if (cache.EnumList == null)
            {
                cache.EnumList = connection.ServerService.EnumList(connection.ClientSession.Id);
            }
            return cache.EnumList;
        }

        public List<Entity> ExtendedDataTypesList(string connectionName)
        {
            var connection = Connection(connectionName);
            var cache = ClientCache.Instance(connection.Name);
            // Loaded once per connection like the entity and enum lists.
            if (cache.ExtendedDataTypesList == null)
            {
                cache.ExtendedDataTypesList = connection.ServerService.ExtendedDataTypesList(connection.ClientSession.Id);
            }
            return cache.ExtendedDataTypesList;
        }

        public Entity Entity(string connectionName, string tableName, bool refresh)
        {
            // An empty table name returns null without calling the server.
            if (string.IsNullOrEmpty(tableName))
            {
                return null;
            }
            var connection = Connection(connectionName);
            var entities = ClientCache.Instance(connection.Name).Entity;
            // A refresh always goes to the server and passes the refresh flag on. Otherwise the
            // server is asked only when the table is not cached.
            if (refresh || !entities.ContainsKey(tableName))
            {
                var entity = connection.ServerService.Entity(connection.ClientSession.Id, tableName, refresh);
                // A null answer is not cached, so an unknown name is asked for again on every
                // call. On a refresh, a null answer returns null but leaves the old cached entity
                // in place.
                if (entity == null)
                {
                    return null;
                }
                entities[tableName] = entity;
            }
            return entities[tableName];
        }

        public Entity Enum(string connectionName, int enumId)
        {
            var connection = Connection(connectionName);
            var enums = ClientCache.Instance(connection.Name).Enum;
            // Unlike Entity, the server's answer is cached here even when it is null.
            if (!enums.ContainsKey(enumId))
            {
                enums[enumId] = connection.ServerService.Enum(connection.ClientSession.Id, enumId);
            }
            return enums[enumId];
        }

        public Entity ExtendedDataType(string connectionName, int edtId)
        {
            var connection = Connection(connectionName);
            var extendedDataTypes = ClientCache.Instance(connection.Name).ExtendedDataType;
            if (!extendedDataTypes.ContainsKey(edtId))
            {
                extendedDataTypes[edtId] = connection.ServerService.ExtendedDataType(connection.ClientSession.Id, edtId);
            }
            return extendedDataTypes[edtId];
        }

        public Entity View(string connectionName, string viewName, bool refresh)
        {
            // Same behaviour as Entity: an empty name gives null, a refresh forces a server call,
            // and null answers are not cached.
            if (string.IsNullOrEmpty(viewName))
            {
                return null;
            }
            var connection = Connection(connectionName);
            var views = ClientCache.Instance(connection.Name).View;
            if (refresh || !views.ContainsKey(viewName))
            {
                var view = connection.ServerService.View(connection.ClientSession.Id, viewName, refresh);
                if (view == null)
                {
                    return null;
                }
                views[viewName] = view;
            }
            return views[viewName];
        }

        public Entity MainTable(string connectionName, string tableName, string fieldName)
        {
            var connection = Connection(connectionName);
            var mainTables = ClientCache.Instance(connection.Name).MainTable;
            // The cache key joins table and field with a dot, for example "SalesTable.CustId".
            var key = string.Concat(tableName, ".", fieldName);
            if (!mainTables.ContainsKey(key))
            {
                mainTables[key] = connection.ServerService.MainTable(connection.ClientSession.Id, tableName, fieldName);
            }
            return mainTables[key];
        }

        public int EnumNameToId(string connectionName, string enumName)
        {
            var connection = Connection(connectionName);
            var enumNameToId = ClientCache.Instance(connection.Name).EnumNameToId;
            // The server's id is cached by enum name per connection, so ResolveEnum and
            // ResolveEnumValuesToLabels reuse it.
            if (!enumNameToId.ContainsKey(enumName))
            {
                enumNameToId[enumName] = connection.ServerService.EnumNameToId(connection.ClientSession.Id, enumName);
            }
            return enumNameToId[enumName];
        }

        public int EnumValueNameToId(string connectionName, string enumName, string enumValueName)
        {
            var connection = Connection(connectionName);
            var enumValueNameToId = ClientCache.Instance(connection.Name).EnumValueNameToId;
            // The key is "enumName.valueName", so the same value name under two enums is cached
            // separately.
            var key = string.Concat(enumName, ".", enumValueName);
            if (!enumValueNameToId.ContainsKey(key))
            {
                enumValueNameToId[key] = connection.ServerService.EnumValueNameToId(connection.ClientSession.Id, enumName, enumValueName);
            }
            return enumValueNameToId[key];
        }

        public int TypeNameToId(string connectionName, string typeName)
        {
            var connection = Connection(connectionName);
            // This is not cached; each call asks the server.
            return connection.ServerService.TypeNameToId(connection.ClientSession.Id, typeName);
        }

        /// <summary>A local cache of that name first, then the table, then the view.</summary>
        public Entity EntityByName(string connectionName, string aotName)
        {
            // Local cache tables are checked only once the cache manager exists, and they shadow a
            // table or view of the same name. After that the table is tried, then the view, and
            // each miss costs a server call because null answers are not cached.
            var entity = _cacheManager != null ? _cacheManager.TryGetEntity(aotName) : null;
            return entity ?? Entity(connectionName, aotName, false) ?? View(connectionName, aotName, false);
        }

        public Entity EntityDataSourceGet(string connectionName, DataSource dataSource)
        {
            // Tables and views are looked up directly. Any other data source type goes through
            // EntityByName, which tries the local cache, then the table, then the view.
            switch (dataSource.DataSourceType)
            {
                case DataSourceType.Table:
                    return Entity(connectionName, dataSource.Name, false);
                case DataSourceType.View:
                    return View(connectionName, dataSource.Name, false);
                default:
                    return EntityByName(connectionName, dataSource.Name);
            }
        }

        public string FieldNameToLabel(string connectionName, DataSource dataSource, string fieldName)
        {
            // The data source must resolve to an entity that has the field with a Label attribute;
            // otherwise the lookup throws.
            return EntityDataSourceGet(connectionName, dataSource).Fields[fieldName].Attributes["Label"];
        }

        public string FieldNameToType(string connectionName, DataSource dataSource, string fieldName)
        {
            // Same precondition as FieldNameToLabel, here for the Type attribute.
            return EntityDataSourceGet(connectionName, dataSource).Fields[fieldName].Attributes["Type"];
        }

        /// <summary>
        /// Each value is matched against the enum's labels, then its names, then read as a number;
        /// a value that matches nothing gives -1, so positions are kept.
        /// </summary>
        public List<int> ResolveEnum(string connectionName, List<string> enumValue, string enumType)
        {
            // The enum type name is turned into an id and then into the enum entity. Both steps
            // use the per-connection cache.
            var enumEntity = Enum(connectionName, EnumNameToId(connectionName, enumType));
            var fields = enumEntity.Fields.Values.ToList();
            var result = new List<int>();
            foreach (var value in enumValue)
            {
                var trimmed = value.Trim();
                // Labels are compared before names, both ignoring case in the current culture, and
                // the value is trimmed first. For an enum value with Label "Open order", Name
                // "Open" and EnumValue "0", the inputs " open order ", "Open", "5" and "x" give 0,
                // 0, 5 and -1.
                var field = fields.FirstOrDefault(f => trimmed.Equals(FieldAttribute(f, "Label"), StringComparison.CurrentCultureIgnoreCase))
                    ?? fields.FirstOrDefault(f => trimmed.Equals(FieldAttribute(f, "Name"), StringComparison.CurrentCultureIgnoreCase));
                int number;
                // A matched field whose EnumValue attribute is missing or not a number also yields
                // -1.
                result.Add(int.TryParse(field != null ? FieldAttribute(field, "EnumValue") : trimmed, out number) ? number : -1);
            }
            return result;
        }

        private static string FieldAttribute(EntityField field, string name)
        {
            string value;
            // A missing attribute gives null, unlike Attribute, which gives an empty string.
            // Callers here test for null.
            return field.Attributes.TryGetValue(name, out value) ? value : null;
        }

        #endregion

        #region Server properties

        public DataPlatform GetDataPlatform(string connectionName)
        {
            return Connection(connectionName).ServerService.GetDataPlatform();
        }

        public string GetDataPlatforms()
        {
            // Entries are "name:platform" pieces joined with no separator. Each one calls its
            // server.
            var builder = new StringBuilder();
            foreach (var connection in _dataServiceConnections.Values)
            {
                builder.AppendFormat("{0}:{1}", connection.Name, connection.ServerService.GetDataPlatform());
            }
            return builder.ToString();
        }

        public string GetServerVersionNumber()
        {
            var builder = new StringBuilder();
            foreach (var connection in _dataServiceConnections.Values)
            {
                // Built the same way as GetDataPlatforms, but from each session's server version
                // number.
                builder.AppendFormat("{0}:{1}", connection.Name, connection.ClientSession.ServerVersionNumber);
            }
            return builder.ToString();
        }

        public string GetShortDatePattern(string connectionName)
        {
            return Connection(connectionName).ClientSession.ServerShortDatePattern;
        }

        private string GetDefaultCompany(DataServiceConnection connection)
        {
            string defaultCompany;
            // The first call per connection asks the server. Later calls, including ones that got
            // an empty answer, use the stored value.
            if (!_defaultCompanies.TryGetValue(connection.Name, out defaultCompany))
            {
                defaultCompany = connection.ServerService.CompanyDefaultGet(connection.ClientSession.Id) ?? string.Empty;
                _defaultCompanies[connection.Name] = defaultCompany;
            }
            return defaultCompany;
        }

        private Dictionary<string, IQueryResult> GetDateIntervals(string connectionName)
        {
            Dictionary<string, IQueryResult> dateIntervals;
            // An empty inner dictionary is created and registered on first access, so callers can
            // add to the returned dictionary and have the entries kept.
            if (!_dateInterval.TryGetValue(connectionName, out dateIntervals))
            {
                dateIntervals = new Dictionary<string, IQueryResult>(StringComparer.OrdinalIgnoreCase);
                _dateInterval[connectionName] = dateIntervals;
            }
            return dateIntervals;
        }

        public IQueryResult GetDateInterval(string connectionName, string dataAreaId)
        {
            var connection = Connection(connectionName);
            // An empty dataAreaId means the connection's default company, so intervals are cached
            // under a real company key.
            var company = string.IsNullOrEmpty(dataAreaId) ? GetDefaultCompany(connection) : dataAreaId;
            var dateIntervals = GetDateIntervals(connection.Name);
            if (!dateIntervals.ContainsKey(company))
            {
                // Each company's interval is fetched once and kept until Logoff, SetSystemDate or
                // GetDateIntervalWithNewSystemDate clears them.
                dateIntervals[company] = connection.ServerService.GetDateInterval(connection.ClientSession.Id, company);
            }
            return dateIntervals[company];
        }

        public IQueryResult GetDateIntervalWithNewSystemDate(string connectionName, string dataAreaId, DateTime systemDate)
        {
            // All cached intervals of every connection are dropped first, because they were
            // computed from the old system date.
            _dateInterval.Clear();
            var connection = Connection(connectionName);
            var dateInterval = connection.ServerService.GetDateIntervalWithNewSystemDate(connection.ClientSession.Id, dataAreaId, systemDate);
            // The new result is stored under dataAreaId exactly as passed, with no default-company
            // substitution.
            GetDateIntervals(connection.Name)[dataAreaId] = dateInterval;
            return dateInterval;
        }

        public DateTime GetSystemDate(string connectionName)
        {
            var connection = Connection(connectionName);
            return connection.ServerService.GetSystemDate(connection.ClientSession.Id);
        }

        public void SetSystemDate(string connectionName, DateTime systemDate)
        {
            // The cache is cleared before the server call, so even a failed call leaves the next
            // GetDateInterval to fetch fresh intervals.
            _dateInterval.Clear();
            var connection = Connection(connectionName);
            connection.ServerService.SetSystemDate(connection.ClientSession.Id, systemDate);
        }

        #endregion

        #region Queries

        public IQueryResult RunQuery(IMasterQuery query, bool resolveEnum)
        {
            // Calls with two arguments land on this overload, which passes smallDataSet as false,
            // so the results are always mashed up.
            return RunQuery(query, resolveEnum, false);
        }

        /// <summary>
        /// Runs each server query at its data service (or in the local cache) and joins their
        /// results into the master query's columns in memory (MashupOperation). A small data set
        /// of one server query comes back as the server query's own result.
        /// </summary>
        public IQueryResult RunQuery(IMasterQuery query, bool resolveEnum = false, bool smallDataSet = false)
        {
            // Server queries run one after another, in the order of ServerQueries, and the results
            // keep that order for the mashup.
            var results = query.ServerQueries.Select(serverQuery => RunServerQuery(serverQuery, resolveEnum)).ToList();
            // A small data set with one server query skips the mashup. The server result is
            // returned with the master query attached.
            if (smallDataSet && results.Count == 1)
            {
                results[0].MasterQuery = query;
                return results[0];
            }
            return new MashupOperation().PerformMashup(query, results);
        }

        private IQueryResult RunServerQuery(IServerQuery serverQuery, bool resolveEnum)
        {
            // Cache queries run in the memory cache, which is created on demand. They get no date
            // conversion and no enum label resolution.
            if (AtlasCacheManager.IsCacheQuery(serverQuery))
            {
                return CacheManager().RunQuery(serverQuery);
            }
            var connection = Connection(serverQuery.DataConnection.Name);
            // This rewrites the range fields of the server query in place before the query is
            // sent.
            ConvertDateRanges(serverQuery, connection);
            var result = connection.ServerService.RunQuery(connection.ClientSession.Id, serverQuery);
            if (resolveEnum)
            {
                ResolveEnumValuesToLabels(result, connection.Name);
            }
            return result;
        }

        /// <summary>Results of the master queries, one after another under the union's columns.</summary>
        public IQueryResult RunUnionQuery(IUnionQuery query, bool resolveEnum)
        {
            // Each master query goes through RunQuery, and the results are stacked in the order of
            // MasterQueries.
            return new QueryResult(query, query.MasterQueries.Select(master => RunQuery(master, resolveEnum)).ToList());
        }

        /// <summary>The formula summed over the rows of the union result.</summary>
        public double BalanceUnion(IUnionQuery query, string formula)
        {
            // The formula is wrapped in SUM. No rows, or only null values, give a null scalar,
            // which becomes 0.
            return Convert.ToDouble(RunFormula(query, formula, clause => DBAggregate.Aggregate(AggregateFunction.Sum, clause)) ?? 0d);
        }

        /// <summary>The formula on the first row of the union result, as text.</summary>
        public string TableUnion(IUnionQuery unionQuery, string formula)
        {
            // No aggregate is used, so ExecuteScalar gives the formula's value on the first row. A
            // null result becomes an empty string, and other values are formatted with the client
            // culture.
            return Convert.ToString(RunFormula(unionQuery, formula, clause => clause), _clientCulture);
        }

        /// <summary>
        /// Puts the union result in an in-memory SQLite table and selects the formula, compiled to
        /// SQL over the table's columns.
        /// </summary>
        private object RunFormula(IUnionQuery query, string formula, Func<DBClause, DBClause> select)
        {
            string tableName;
            // The union runs without enum resolution, so the formula sees raw enum values rather
            // than labels. The connection, and the table it holds, are disposed once the value has
            // been read.
            using (DbConnection connection = QueryResultOperations.ToSQLite(RunUnionQuery(query, false), out tableName))
            {
                // The SQLite columns are named by position: c0, c1 and so on. For union columns
                // labelled "Amount" and "Qty", a formula using Amount reads c0.
                var columns = query.Columns.Select((column, index) => (DBClause)DBField.Field(tableName, "c" + index));
                // The formula's column labels are compiled to those positional fields, using each
                // column's computed type.
                var clause = new DbClauseEvaluator().BuildDbClause(formula, query.Columns.Select(column => column.Label), columns, query.Columns.Select(column => column.GetComputedType()));
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = DBQuery.Select(select(clause)).From(tableName).ToSQL();
                    var value = command.ExecuteScalar();
                    // DBNull is turned into null so that the ?? in BalanceUnion and
                    // Convert.ToString in TableUnion can handle it.
                    return value is DBNull ? null : value;
                }
            }
        }

        /// <summary>
        /// Runs the union query and keeps its result as a local cache named by the primary master
        /// query's CacheName attribute; returns the cache name.
        /// </summary>
        public string RunCacheQuery(IUnionQuery query)
        {
            string cacheName;
            // The name comes from the first master query's CacheName attribute. If the attribute
            // is absent, cacheName stays null and is passed on as null.
            query.MasterQueries.First().Attributes.TryGetValue(AtlasQueryAttributeName.CacheName, out cacheName);
            // Enum values are resolved to labels before the result is cached. The cast relies on
            // RunUnionQuery building a QueryResult.
            var queryResult = (QueryResult)RunUnionQuery(query, true);
            var usedEntities = new Dictionary<string, Dictionary<string, Entity>>(StringComparer.OrdinalIgnoreCase);
            // This collects the entity of each data source, grouped by connection name, so the
            // cache table keeps the metadata of its sources. A data source used by several server
            // queries is looked up again and overwritten with the same entity.
            foreach (var serverQuery in query.MasterQueries.SelectMany(master => master.ServerQueries))
            {
                var connectionName = serverQuery.DataConnection.Name;
                if (!usedEntities.ContainsKey(connectionName))
                {
                    usedEntities[connectionName] = new Dictionary<string, Entity>(StringComparer.OrdinalIgnoreCase);
                }
                foreach (var dataSource in serverQuery.DataSourcesList)
                {
                    usedEntities[connectionName][dataSource.Name] = EntityDataSourceGet(connectionName, dataSource);
                }
            }
            CacheManager().AddTable(cacheName, query, queryResult, usedEntities);
            return cacheName;
        }

        public void CreateCache(Entity entity, List<object[]> data)
        {
            // Adds a local cache table from the given entity and rows. The memory cache is created
            // first if needed.
            CacheManager().AddTable(entity, data);
        }

        private AtlasCacheManager CacheManager()
        {
            // The memory cache is created on first use. Logoff disposes it and resets the field to
            // null.
            return _cacheManager ?? (_cacheManager = AtlasCacheManager.CreateMemoryCache());
        }

        /// <summary>
        /// Range fields get the type of their entity field, and date ranges (interval codes,
        /// client-culture dates) are rewritten to the server's date format.
        /// </summary>
        private void ConvertDateRanges(IServerQuery query, DataServiceConnection connection)
        {
            // A range field without a Type attribute gets the type of its entity field. The type
            // is set to null when the entity or field is unknown, so the key exists and the field
            // is not looked up again.
            foreach (var field in query.DataSourcesList.SelectMany(ds => ds.RangeFields.Values))
            {
                if (!field.Attributes.ContainsKey("Type"))
                {
                    var entity = EntityByName(connection.Name, field.DsName);
                    EntityField entityField;
                    field.Attributes["Type"] = entity != null && entity.Fields.TryGetValue(field.Name, out entityField) ? FieldAttribute(entityField, "Type") : null;
                }
            }

            // Connections in the CRM platform group use a separate converter that needs only the
            // client culture, not date intervals.
            if (DataPlatforms.DataPlatformGroup(connection.Service.DataPlatform) == DataPlatformGroup.CRM)
            {
                CrmRangeDateConverter.Conver(query, _clientCulture);
                return;
            }
            var dataAreaId = string.IsNullOrEmpty(query.DataAreaId) ? GetDefaultCompany(connection) : query.DataAreaId;
            // Called for its side effect: it makes sure the company's interval is cached before
            // the whole interval set is handed to the converter.
            GetDateInterval(connection.Name, dataAreaId);
            var session = connection.ClientSession;
            // The converter gets all cached intervals of the connection, the server's date and
            // date-time patterns, and both the client and the invariant culture.
            RangeDateConverter.Convert(query, GetDateIntervals(connection.Name), session.ServerShortDatePattern, session.ServerDateTimePattern, _clientCulture, dataAreaId, CultureInfo.InvariantCulture);
        }

        /// <summary>Replaces the values of enum fields by the labels of their enum values.</summary>
        private void ResolveEnumValuesToLabels(IQueryResult result, string connectionName)
        {
            var enumLabels = new Dictionary<string, Dictionary<string, string>>();
            // Only query fields that appear as result columns are considered. A field is resolved
            // only if its entity field has Type "Enum" and an EnumType.
            foreach (var field in result.ServerQuery.Fields.Where(f => result.ColumnNames.Contains(f.Key)))
            {
                var entity = EntityByName(connectionName, field.DsName);
                EntityField entityField;
                if (entity == null || !entity.Fields.TryGetValue(field.Name, out entityField) || FieldAttribute(entityField, "Type") != "Enum" || FieldAttribute(entityField, "EnumType") == null)
                {
                    continue;
                }
                var enumEntity = Enum(connectionName, EnumNameToId(connectionName, FieldAttribute(entityField, "EnumType")));
                var labels = new Dictionary<string, string>();
                foreach (var value in enumEntity.Fields.Values)
                {
                    var label = FieldAttribute(value, "Label");
                    if (label != null)
                    {
                        // Both the numeric EnumValue and the Name point to the label. For
                        // EnumValue "1", Name "Closed" and Label "Closed order", a cell holding 1
                        // or "Closed" is given "Closed order". Enum values with no label are
                        // skipped.
                        foreach (var key in new[] { FieldAttribute(value, "EnumValue"), FieldAttribute(value, "Name") }.Where(key => key != null))
                        {
                            labels[key] = label;
                        }
                    }
                }
                enumLabels[field.Key] = labels;
            }
            // With no enum columns, the result's reader is left untouched.
            if (enumLabels.Count == 0)
            {
                return;
            }
            // The reader is reset so the walk starts at the first row. Each matched cell value is
            // handed to result.Add with its label, and unmatched values are left as they are.
            result.InitReader();
            while (result.Read())
            {
                foreach (var pair in enumLabels)
                {
                    var value = result.GetValue(pair.Key);
                    string label;
                    if (value != null && pair.Value.TryGetValue(value.ToString(), out label))
                    {
                        result.Add(pair.Key, label);
                    }
                }
            }
            // The reader is reset again so the caller reads the result from its first row.
            result.InitReader();
        }

        #endregion

        #region Upload

        /// <summary>Uploads the results at the data service of the first one, with the service's upload timeout.</summary>
        public List<TransactionLog> UploadData(List<IQueryResult> data)
        {
            // data must not be empty. Every result is sent to the connection of the first result,
            // whatever connections the others name.
            var connection = Connection(data[0].ServerQuery.DataConnection.Name);
            foreach (var queryResult in data)
            {
                // Ranges are converted for each result's server query, but against the first
                // result's connection.
                ConvertDateRanges(queryResult.ServerQuery, connection);
            }
            // The cast relies on ServerService being the ServerServiceResilientProxy that
            // LogonService creates. The operation timeout is raised to the service's upload
            // timeout for this call only.
            var channel = ((ServerServiceResilientProxy)connection.ServerService).Proxy.InnerChannel;
            var timeout = channel.OperationTimeout;
            channel.OperationTimeout = connection.Service.ConnectionSettings.UploadTimeout;
            try
            {
                return connection.ServerService.UploadData(connection.ClientSession.Id, data);
            }
            finally
            {
                // The previous timeout is restored even when the upload throws, so other calls
                // keep their normal limit.
                channel.OperationTimeout = timeout;
            }
        }

        public TransactionLog PerformClientSideValidation(IQueryResult data)
        {
            // A fresh log is passed, together with this service, to
            // UploadUtility.PerformMainTableValidation, and the same log is returned.
            var transactionLog = new TransactionLog();
            UploadUtility.PerformMainTableValidation(data, this, transactionLog);
            return transactionLog;
        }

        #endregion
    }
}
