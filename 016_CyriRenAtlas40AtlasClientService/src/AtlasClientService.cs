/*
 * Relays a client's queries, metadata lookups, label lookups, uploads and licensing calls to one
 * or more server service connections, which are opened together at logon and keyed by connection
 * name. Most lookups are memoized. Per-connection metadata and labels live in ClientCache objects
 * that are saved to disk at logoff and reloaded at logon, while enum, type, menu-item and
 * date-interval lookups sit in static dictionaries that outlive a session. A query goes either to
 * a local AtlasCacheManager, when it names an existing cache, or to the server after rule
 * preprocessing, company expansion and date-range conversion. Logon must come before almost every
 * other call, because those calls index the connection dictionary that Logon fills and Logoff
 * clears.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Text;
using System.Threading.Tasks;
using CyriRen.Atlas40.AtlasClientServiceLibrary.CacheManager;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommon.Type;
using static CyriRen.Atlas40.AtlasCommon.Type.Dataview;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasContracts.Contract;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;

namespace CyriRen.Atlas40.AtlasClientServiceLibrary
{
    /// <summary>
    /// Single instance mode means one object of this class serves every call to the host. The
    /// session id, culture, license, caches and connection dictionary are therefore shared by all
    /// callers, and only the connection dictionary is locked, and only while the parallel logons
    /// fill it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class AtlasClientService : IAtlasClientService
    {
        /// <summary>
        /// Composite format for the per-connection client cache file: {0} is the escaped config
        /// title, {1} the escaped connection name and {2} a language suffix. For example, title
        /// "Sales", connection "Main" and session language "en-us" give
        /// Cache\Sales_Main_en-us.cache, and a null language gives Cache\Sales_Main.cache.
        /// </summary>
        public const string CACHE_FILENAME = @"Cache\{0}_{1}{2}.cache";
        public const string PIPENAME = @"net.pipe://localhost/Global/AtlasClientService/_{0}";
        // <connection name, service>
        private Dictionary<string, DataServiceConnection> _dataServiceConnections;
        private DataServiceConnection _defaultDataServiceConnection;

        /// <summary>
        /// These lists are filled once from whichever connection is first passed to the matching
        /// getter. They are static, so every instance and every connection sees the same list, and
        /// Logoff does not clear them.
        /// </summary>
        private static List<Aot> _displayMenuItemsList;
        private static List<Aot> _outputMenuItemsList;
        private static List<Aot> _actionMenuItemsList;

        /// <summary>
        /// Set only after all logons have been attempted, and reset to null by Logoff. It supplies
        /// the date patterns and culture used when queries are answered from a local cache rather
        /// than from the server.
        /// </summary>
        private CultureInfo _clientCulture;

        /// <summary>
        /// Both rule objects receive this service, so they can call back into it while rewriting a
        /// query. PreprocessQuery asks the 2009 rule first and applies at most one of the two.
        /// </summary>
        private Ax2009TotalAccountRule _ax2009TotalAccounts;
        private Ax2012TotalAccountRule _ax2012TotalAccounts;

        /// <summary>
        /// Uppercase form of the user language, filled lazily by GetLabelsByLanguage. A later
        /// change through UserLanguage is not seen until Logoff sets this back to null.
        /// </summary>
        private string _userLanguageCode;

        private readonly AtlasConnectionSettings _connectionSettings;
        private AtlasUserConfig _config;

        private string _defaultConnectionName = string.Empty;

        private static readonly object _syncDataServiceConnections = new object();

        /// <summary>
        /// One cache manager per connection name, created lazily by GetCacheManager. Name matching
        /// ignores case, so "Main" and "main" share a manager.
        /// </summary>
        private readonly Dictionary<string, AtlasCacheManager> _cacheManager = new Dictionary<string, AtlasCacheManager>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Default company per connection, fetched from the server once and then reused until
        /// Logoff clears the dictionary.
        /// </summary>
        private readonly Dictionary<string, string> _defaultCompanies = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// The four-argument TimeSpan constructor reads days, hours, minutes, seconds, so this is
        /// one day. UploadData applies it for the length of a single upload call.
        /// </summary>
        private readonly TimeSpan _timeoutUpload = new TimeSpan(1, 0, 0, 0);
        /// <summary>
        /// The three-argument constructor reads hours, minutes, seconds, so this is one minute. It
        /// applies only while a logon call runs and is replaced by the binding's send timeout
        /// afterwards.
        /// </summary>
        private readonly TimeSpan _timeoutLogon = new TimeSpan(0, 1, 0);

        private string _userLanguage = "en-us";
        private string _labelPathDefault = string.Empty;

        /// <summary>
        /// These static caches are keyed as "connection.name" strings with the default ordinal
        /// comparer, so key case matters. They are never cleared in this class, so they persist
        /// across logoff and logon.
        /// </summary>
        private static readonly Dictionary<string, int> _enumNameToId = new Dictionary<string, int>();
        private static readonly Dictionary<string, int> _typeNameToId = new Dictionary<string, int>();

        /// <summary>
        /// Static menu item caches keyed "connection.menuItemName", so unlike the list fields above
        /// they keep connections apart.
        /// </summary>
        private static readonly Dictionary<string, Aot> _displayMenuItems = new Dictionary<string, Aot>();
        private static readonly Dictionary<string, Aot> _outputMenuItems = new Dictionary<string, Aot>();
        private static readonly Dictionary<string, Aot> _actionMenuItems = new Dictionary<string, Aot>();
        private static readonly Dictionary<string, int> _enumValueNameToId = new Dictionary<string, int>();

        /// <remarks>
        /// Date intervals are cached to prevent performance penalty.
        /// <para>
        /// The AtlasCashManager needs to know if the date intervals change,
        /// in which case the cache must be cleared.
        /// This information only travels up through system date getters and setters.
        /// Therefore the cache only needs to be cleared within these systemdate getters and setters.
        /// </para>
        /// </remarks>
        private static readonly Dictionary<string, Dictionary<string, IQueryResult>> _dateInterval = new Dictionary<string, Dictionary<string, IQueryResult>>(StringComparer.InvariantCultureIgnoreCase);
        // if system date change clear the cache above. 

        public AtlasClientService(AtlasConnectionSettings connectionSettings)
        {
            // The rule objects are built before the settings are checked, so a null argument still
            // throws after they exist. Each instance gets a fresh session GUID, which is later
            // passed to every server logon and license call.
            _ax2009TotalAccounts = new Ax2009TotalAccountRule(this);
            _ax2012TotalAccounts = new Ax2012TotalAccountRule(this);
            ClientSessionId = Guid.NewGuid();
            if (connectionSettings == null)
            {
                throw new Exception("Connection settings must be specified.");
            }
            _connectionSettings = connectionSettings;
        }

        /// <summary>
        /// The default connection is the name of the first entry in the settings' Servers values,
        /// taken in the dictionary's enumeration order. It is computed once and then kept, and an
        /// empty Servers collection makes the [0] index throw.
        /// </summary>
        public string ConnectionNameDefault()
        {
            if (_defaultConnectionName.Length.Equals(0))
            {
                _defaultConnectionName = _connectionSettings.Servers.Values.ToList()[0].Name;
            }
            return _defaultConnectionName;
        }

        /// <summary>
        /// Identifies this client service instance to the server. It is generated once in the
        /// constructor and never changes.
        /// </summary>
        private Guid ClientSessionId { get; set; }

        private Dictionary<string, DataServiceConnection> DataServiceConnections
        {
            get { return _dataServiceConnections; }
        }

        /// <summary>
        /// Acts as a getter and an optional setter in one call. A null or empty argument only
        /// reads, and any other value replaces the stored language before it is returned.
        /// </summary>
        public string UserLanguage(string userLanguage = null)
        {
            if (!string.IsNullOrEmpty(userLanguage))
            {
                _userLanguage = userLanguage;
            }
            return _userLanguage;
        }

        /// <summary>
        /// Same getter/setter pattern as UserLanguage. The value is handed to LabelsGet when a
        /// language's labels are first loaded.
        /// </summary>
        public string LabelPathDefault(string labelPathDefault = null)
        {
            if (!string.IsNullOrEmpty(labelPathDefault))
            {
                _labelPathDefault = labelPathDefault;
            }
            return _labelPathDefault;
        }

        /// <summary>
        /// Returns labels for the requested identifiers in the chosen language. It reads first from
        /// a per-connection, per-language dictionary seeded from a local label file, and asks the
        /// server only for identifiers that dictionary lacks. Server answers are added to the
        /// dictionary, so later calls do not ask again. An identifier that neither source knows is
        /// simply absent from the result.
        /// </summary>
        public Dictionary<string, string> GetLabelsByLanguage(string connectionName, List<string> labelIdentifier, string language)
        {
            var result = new Dictionary<string, string>();
            var name = string.IsNullOrEmpty(connectionName) ? ConnectionNameDefault() : connectionName;
            try
            {
                if (string.IsNullOrEmpty(language))
                {
                    // With no language given, the user language is used. It is uppercased once and
                    // cached, so "en-us" becomes the key "EN-US" in the per-connection label
                    // store.
                    if (string.IsNullOrEmpty(_userLanguageCode))
                    {
                        _userLanguageCode = UserLanguage().ToUpper();
                    }
                    language = _userLanguageCode;
                }
                else
                {
                    language = language.ToUpper();
                }

                Dictionary<string, string> cachedLabels;
                // On the first request for a language on a connection, the local label file is
                // parsed and stored under the uppercased code. That dictionary becomes the working
                // cache for that connection and language.
                if (ClientCache.Instance(name).LanguageCodeToLabels.ContainsKey(language))
                {
                    cachedLabels = ClientCache.Instance(name).LanguageCodeToLabels[language];
                }
                else
                {
                    cachedLabels = LabelsGet(language, LabelPathDefault());
                    ClientCache.Instance(name).LanguageCodeToLabels.Add(language, cachedLabels);
                }

                var labels = new Dictionary<string, string>();
                var missingLabels = new List<string>();
                // Repeated identifiers are collapsed. For example, ["A","A","B"] with only "A"
                // cached yields labels {A} and missing [B], so each id is looked up or requested
                // once.
                foreach (var identifier in labelIdentifier)
                {
                    if (cachedLabels.ContainsKey(identifier))
                    {
                        if (!labels.ContainsKey(identifier))
                        {
                            labels.Add(identifier, cachedLabels[identifier]);
                        }
                    }
                    else if (!missingLabels.Contains(identifier))
                    {
                        missingLabels.Add(identifier);
                    }
                }

                // One batched server call fetches all missing identifiers. Each answer is written
                // both to the result and to the shared cached dictionary, and Add throws if the
                // server returns a key already present in either.
                if (missingLabels.Count > 0)
                {
                    var serverLabels = DataServiceConnections[name].ServerService.GetLabelsByLanguage(DataServiceConnections[name].ClientSession.Id, missingLabels, language);
                    foreach (var serverLabel in serverLabels)
                    {
                        labels.Add(serverLabel.Key, serverLabel.Value);
                        cachedLabels.Add(serverLabel.Key, serverLabel.Value);
                    }
                }
                result = labels;
            }
            catch (EndpointNotFoundException endpointNotFoundException)
            {
                // An unreachable endpoint is turned into a typed fault carrying the connection
                // name, so the caller receives a ServiceConnectionException fault rather than the
                // raw transport exception.
                var exception = new ServiceConnectionException(string.Format("AtlasClientService.GetLabelsByLanguage: Connection='{0}'", name), endpointNotFoundException);
                throw new FaultException<ServiceConnectionException>(exception, new FaultReason(exception.Message));
            }
            return result;
        }

        /// <summary>
        /// Reads a "&lt;language&gt;.lbl" file from the first of two candidate folders that exists:
        /// a Label folder one level above the executable, then a resource folder three levels up. A
        /// missing file is logged and yields an empty dictionary, so every label then has to come
        /// from the server. The path argument plays no part in choosing the file.
        /// </summary>
        private static Dictionary<string, string> LabelsGet(string language, string path = null)
        {
            var labels = new Dictionary<string, string>();
            var fileName = string.Empty;
            var candidateFileNames = new[]
            {
                Path.Combine(CurrentPath(), "..", "Label", language) + ".lbl",
                Path.Combine(new[] { CurrentPath(), "..", "..", "..", "CyriRen.Atlas40.Utils", "CyriRen.Atlas40.Utils", "Resources", language }) + ".lbl"
            };
            foreach (var candidateFileName in candidateFileNames)
            {
                if (File.Exists(candidateFileName))
                {
                    fileName = candidateFileName;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(fileName))
            {
                foreach (var line in File.ReadAllLines(fileName))
                {
                    // Each usable line is "<id> <text>", and the first space must sit at index 2
                    // or later. For example, "LB1 Account name" gives id "LB1" and text "Account
                    // name", while lines that are empty or have no space are skipped. Add throws
                    // if an id repeats within the file.
                    if (!string.IsNullOrEmpty(line) && line.IndexOf(' ') > 1 && !line.IndexOf(' ').Equals(line.Length))
                    {
                        var labelId = line.Substring(0, line.IndexOf(' '));
                        labels.Add(labelId, line.Substring(labelId.Length + 1).Trim());
                    }
                }
            }
            else
            {
                // Only the first candidate path is named in the log entry, even though both were
                // tried.
                AtlasEventLog.Write(string.Format("{0}: Label file '{1}' not found.", Assembly.GetExecutingAssembly().GetName(), candidateFileNames[0]));
            }
            return labels;
        }

        private static string CurrentPath()
        {
            // A host without an entry program (a test runner, IIS) has no entry assembly; the
            // application's base folder is taken then.
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            return entryAssembly != null ? Path.GetDirectoryName(entryAssembly.Location) : AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Returns a single number for the query. With no matching connection the result is 0, and
        /// a cache query whose cache does not exist also stays 0. Otherwise the query runs through
        /// one of three paths chosen by its company attribute, and every server path runs the
        /// total-account rules and date conversion first.
        /// </summary>
        public double Balance(Query query)
        {
            var balance = 0d;
            var serverServiceConnection = ServerServiceConnectionGet(query);
            if (serverServiceConnection != null)
            {
                // A cache query is answered locally. Field types are filled in, date ranges are
                // converted with the client's own patterns and culture, and the query then runs
                // against the cached rows.
                if (AtlasCacheManager.IsCacheQuery(query))
                {
                    var connectionName = serverServiceConnection.Name;
                    var cacheManager = GetCacheManager(connectionName);
                    var cacheName = AtlasCacheManager.GetCacheName(query);
                    if (cacheManager.CacheExists(cacheName))
                    {
                        ResolveQueryFieldTypes(query);
                        var dateInterval = GetDateIntervals(query.DataConnection.Name);
                        RangeDateConverter.Convert(query, dateInterval, GetCacheShortDatePattern(), GetCacheDateTimePattern(), _clientCulture, GetDefaultCompany(query.DataConnection.Name), _clientCulture);
                        var queryResult = cacheManager.RunQuery(query);
                        balance = queryResult.RunBalance(query);
                    }
                }
                else
                {
                    // With no company or an empty company attribute, the query goes to the server
                    // unchanged, and the server's session defaults decide which company applies.
                    if (!query.Attributes.ContainsKey(AtlasQueryAttributeName.DataAreaId) || query.Attributes[AtlasQueryAttributeName.DataAreaId].Length.Equals(0))
                    {
                        balance = Balance(query, serverServiceConnection.ServerService, serverServiceConnection.ClientSession.Id);
                    }
                    else
                    {
                        // If the data platform supports this query across companies, the company
                        // string is expanded into a plain comma list and sent in one call. For
                        // example, "c*" might become "c1,c2".
                        if (query.IsCrossCompany(serverServiceConnection.ServerService.GetDataPlatform()))
                        {
                            query.Attributes[AtlasQueryAttributeName.DataAreaId] = string.Join(",", CompanyList(query).ToArray());
                            balance = Balance(query, serverServiceConnection.ServerService, serverServiceConnection.ClientSession.Id);
                        }
                        else
                        {
                            // Otherwise one cloned query per company is sent and the results are
                            // added up. For example, companies c1 and c2 returning 10 and 5 give a
                            // balance of 15.
                            foreach (var q in QueryList(query))
                            {
                                balance += Balance(q, serverServiceConnection.ServerService, serverServiceConnection.ClientSession.Id);
                            }
                        }
                    }
                }
            }
            return balance;
        }

        /// <summary>
        /// Joins the client culture's short date and long time patterns. For en-US this gives
        /// "M/d/yyyy h:mm:ss tt". It throws until Logon has set the culture.
        /// </summary>
        private string GetCacheDateTimePattern()
        {
            return string.Format("{0} {1}", GetCacheShortDatePattern(), _clientCulture.DateTimeFormat.LongTimePattern);
        }

        private string GetCacheShortDatePattern()
        {
            return _clientCulture.DateTimeFormat.ShortDatePattern;
        }

        /// <summary>
        /// The default company is asked of the server once per connection name and then served from
        /// _defaultCompanies, which ignores case. The connection must be logged on, or the
        /// dictionary index throws.
        /// </summary>
        private string GetDefaultCompany(string connectionName)
        {
            string defaultCompany;
            if (!_defaultCompanies.TryGetValue(connectionName, out defaultCompany))
            {
                var dataServiceConnection = DataServiceConnections[connectionName];
                defaultCompany = dataServiceConnection.ServerService.CompanyDefaultGet(dataServiceConnection.ClientSession.Id);
                _defaultCompanies[connectionName] = defaultCompany;
            }
            return defaultCompany;
        }

        /// <summary>
        /// Resolves the query's connection by name, ignoring case. An empty name, or a name that is
        /// not found while exactly one connection exists, falls back to the default connection.
        /// Otherwise null is returned, which callers must handle.
        /// </summary>
        private DataServiceConnection ServerServiceConnectionGet(Query query)
        {
            DataServiceConnection serverServiceConnection = null;
            if (DataServiceConnections.ContainsKey(query.DataConnection.Name))
            {
                serverServiceConnection = DataServiceConnections[query.DataConnection.Name];
            }
            else if (query.DataConnection.Name.Length.Equals(0) || DataServiceConnections.Count.Equals(1))
            {
                serverServiceConnection = DataServiceConnections[ConnectionNameDefault()];
                // The query is rewritten to name the resolved connection, because later steps such
                // as GetDefaultCompany and ConvertDateRanges look the connection up again by
                // query.DataConnection.Name.
                query.DataConnection = new AtlasCommon.Type.DataConnection { Name = serverServiceConnection.Name };
            }
            return serverServiceConnection;
        }

        /// <summary>
        /// The order matters. Rules run first, so the date ranges they add or change are converted
        /// to the server's formats before the call is sent.
        /// </summary>
        private double Balance(Query query, ServerServiceResilientProxy server, Guid sessionId)
        {
            PreprocessQuery(query);
            return server.Balance(sessionId, ConvertDateRanges(query));
        }

        /// <summary>
        /// At most one total-account rule is applied, and the 2009 rule takes precedence. The
        /// default company is filled in beforehand, since the rules operate on a specific company.
        /// Messages the rules collect stay local to this method.
        /// </summary>
        private void PreprocessQuery(Query query)
        {
            var messages = new List<string>();
            if (_ax2009TotalAccounts.IsApplyRule(query))
            {
                SetQueryDefaultCompany(query);
                _ax2009TotalAccounts.ApplyRule(query, messages);
            }
            else if (_ax2012TotalAccounts.IsApplyRule(query))
            {
                SetQueryDefaultCompany(query);
                _ax2012TotalAccounts.ApplyRule(query, messages);
            }
        }

        /// <summary>
        /// Writes the default company only when the query has none. An existing company is never
        /// overwritten.
        /// </summary>
        private void SetQueryDefaultCompany(Query query)
        {
            if (string.IsNullOrEmpty(query.DataAreaId))
            {
                query.Attributes[AtlasQueryAttributeName.DataAreaId] = GetDefaultCompany(query.DataConnection.Name);
            }
        }

        /// <summary>
        /// Produces one deep copy of the query per company, each with a single company in its
        /// attribute. The original query is left unchanged.
        /// </summary>
        private IEnumerable<Query> QueryList(Query query)
        {
            var queryList = new List<Query>();
            foreach (var company in CompanyList(query))
            {
                var companyQuery = CloneQuery(query);
                companyQuery.Attributes[AtlasQueryAttributeName.DataAreaId] = company;
                queryList.Add(companyQuery);
            }
            return queryList;
        }

        /// <summary>
        /// Turns the company attribute into individual company ids. Wildcard or range syntax is
        /// resolved through the server's company table. A plain list is split on commas and
        /// trimmed, so "c1, c2" gives ["c1","c2"].
        /// </summary>
        private List<string> CompanyList(IQuery query)
        {
            var companyList = new List<string>();
            if (IsComplexCompany(query.Attributes[AtlasQueryAttributeName.DataAreaId]))
            {
                companyList = ComplexCompanyList(query.DataConnection.Name, query.Attributes[AtlasQueryAttributeName.DataAreaId]);
            }
            else
            {
                companyList.AddRange(query.Attributes[AtlasQueryAttributeName.DataAreaId].Split(','));
                for (var index = 0; index < companyList.Count; index++)
                {
                    companyList[index] = companyList[index].Trim();
                }
            }
            return companyList;
        }

        /// <summary>
        /// A BinaryFormatter round trip makes a full deep copy, so per-company edits in QueryList
        /// never touch the shared query. This requires Query and everything it references to be
        /// serializable.
        /// </summary>
        private static Query CloneQuery(Query query)
        {
            Query clone;
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, query);
                stream.Position = 0L;
                clone = (Query)formatter.Deserialize(stream);
            }
            return clone;
        }

        /// <summary>
        /// Resolves a pattern such as "c*" or "a..d" by querying the DataArea table for id and
        /// isVirtual, with the pattern as the range on id. The result is memoized per connection
        /// and exact pattern string in the connection's CompanyList. Because the built query has no
        /// company attribute, QueryGet sends it once without expanding it again.
        /// </summary>
        private List<string> ComplexCompanyList(string connectionName, string companyString)
        {
            if (!DataServiceConnections[connectionName].CompanyList.ContainsKey(companyString))
            {
                Query query = new QueryImpl();
                query.DataConnection = new AtlasCommon.Type.DataConnection { Name = connectionName };
                var dataSource = new DataSource(DataSourceType.Table, "DataArea");
                var idField = new FieldOutputField("id", SortOrder.None, dataSource, "String");
                dataSource.OutputFields.Add(idField.Key, idField);
                var isVirtualField = new FieldOutputField("isVirtual", SortOrder.None, dataSource, "Integer");
                dataSource.OutputFields.Add(isVirtualField.Key, isVirtualField);
                Field rangeField = new FieldString(companyString, dataSource, "id");
                dataSource.RangeFields.Add(rangeField.Key, rangeField);
                query.AddDataSource(dataSource);

                var queryResult = QueryGet(query);
                var companies = new List<string>();
                queryResult.InitReader();
                while (queryResult.Read())
                {
                    // Virtual companies are left out, so only real company ids are returned. For
                    // example, rows (c1,0), (v1,1), (c2,0) give [c1, c2].
                    if (!Convert.ToBoolean(queryResult.GetValue(isVirtualField.Key)))
                    {
                        companies.Add(queryResult.GetStringValue(idField.Key));
                    }
                }
                DataServiceConnections[connectionName].CompanyList.Add(companyString, companies);
            }
            return DataServiceConnections[connectionName].CompanyList[companyString];
        }

        /// <summary>
        /// Any of the characters * ? &lt; &gt; ! or the sequence ".." marks range or pattern
        /// syntax. For example, "c1..c3" or "!c1" is complex, while "c1,c2" is a plain list.
        /// </summary>
        private static bool IsComplexCompany(string companyString)
        {
            return companyString.Contains("*") || companyString.Contains("?") || companyString.Contains("..") || companyString.Contains("<") || companyString.Contains(">") || companyString.Contains("!");
        }

        // Session

        /// <summary> Obtain a service endpoint for each Dynamics AX system, then open a session at each. </summary>
        public void Logon(string machineUserName, string username, string domain, bool isNamedUser, CultureInfo locale, string password, AtlasUserConfig config)
        {
            // A second Logon while logged on does nothing, so new credentials or configuration are
            // ignored until Logoff.
            if (IsLoggedOn()) { return; }

            // A fresh, case-insensitive dictionary is created before any connection is attempted,
            // because the parallel logons add to it under _syncDataServiceConnections.
            _dataServiceConnections = DataServiceConnectionsNew();

            try
            {
                _config = config;
                // Each configured connection logs on in parallel. LogonServerServiceConnection
                // catches its own failures and records them in the connection's ExceptionMessage,
                // so one bad server does not stop the others.
                Parallel.ForEach(config.DataConnections, dataConnection => LogonServerServiceConnection(dataConnection, username, domain, password, machineUserName, isNamedUser));
                _clientCulture = locale;
                _loggedOn = true;
            }
            catch (EndpointNotFoundException)
            {
                var exception = new ServiceConnectionException();
                throw new FaultException<ServiceConnectionException>(exception, new FaultReason(exception.Message));
            }
            catch (SecurityNegotiationException)
            {
                _dataServiceConnections = null;
                throw;
            }
            catch (CommunicationException)
            {
                Logoff();
                throw;
            }
            finally
            {
                // Every connection that did log on gets its operation timeout restored from the
                // one-minute logon value to its binding's send timeout. If the connection
                // dictionary was dropped, the configuration is cleared as well.
                if (DataServiceConnections != null)
                {
                    Parallel.ForEach(DataServiceConnections.Values, ResetTimeOut); 
                }
                else
                {
                    _config = null;
                }

                // If any data connection failed, logoff.
                if (!config.DataConnections.Where(dc => !string.IsNullOrEmpty(dc.ExceptionMessage)).Count().Equals(0))
                {
                    var builder = new StringBuilder();
                    builder.Append("Connection to Atlas Windows Service was successful, login(s) to AX failed.\n\r\n\r");
                    foreach (var message in config.DataConnections.Where(dc => !string.IsNullOrEmpty(dc.ExceptionMessage)).Select(dc => dc.ExceptionMessage))
                    {
                        builder.AppendFormat("{0}\n\r", message);
                    }
                    builder.Append("\n\rContact your Administrator to ensure:\n\r\t- The Microsoft Dynamics AX Windows Service is running\n\r\t- The Atlas Windows Service settings are correct");
                    Logoff();

                    throw new Exception(builder.ToString());
                }
            }
        }

        /// <summary>
        /// Connection names are matched with OrdinalIgnoreCase, so a query naming "MAIN" finds the
        /// connection "Main".
        /// </summary>
        private static Dictionary<string, DataServiceConnection> DataServiceConnectionsNew()
        {
            return new Dictionary<string, DataServiceConnection>(StringComparer.OrdinalIgnoreCase);
        }

        public string ConfigName()
        {
            return _config != null ? _config.Title : string.Empty;
        }

        /// <summary>Examine DataConnections.</summary>
        /// <remarks>Connection name should be enough if only connect to instance.</remarks>
        public bool DataConnectionAvailable(string connectionName)
        {
            // Matches by DataConnection.AreEqual against the configured connections.
            // SingleOrDefault throws if more than one configured connection matches the name.
            // Before Logon, the list is empty and the answer is false.
            return DataConnections().Where(dc => dc.AreEqual(connectionName)).SingleOrDefault() != null;
        }

        public IList<DataConnection> DataConnections()
        {
            return _config != null ? _config.DataConnections : new List<DataConnection>();
        }

        /// <summary>
        /// Puts back the timeout captured before logon, undoing the one-minute logon timeout.
        /// </summary>
        private void ResetTimeOut(DataServiceConnection serverServiceConnection)
        {
            serverServiceConnection.ServerService.Instance.InnerChannel.OperationTimeout = serverServiceConnection.InitialTimeSpan;
        }

        // ReSharper disable RedundantStringFormatCall
        private void LogonServerServiceConnection(DataConnection dataConnection, string username, string domain, string password, string machineUserName, bool isNamedUser)
        {
            // The log entry names the Windows identity of this service process together with the
            // domain and user being logged on.
            AtlasEventLog.Write(string.Format("AtlasClientService.LogonServerServiceConnection: connecting '{0}' as '{1}\\{2}' to {3}", WindowsIdentity.GetCurrent().Name, domain, username, dataConnection.Description));

            try
            {
                // The previous error is cleared first, so a configuration reused across logons
                // reports only this attempt's failure to Logon's final check.
                dataConnection.ExceptionMessage = string.Empty;
                var dataServiceConnection = new DataServiceConnection(dataConnection.ConnectionName);
                dataServiceConnection.ServerService = new ServerServiceResilientProxy(username, domain, password, _connectionSettings, dataConnection.ConnectionName);
                // The binding's send timeout is saved as the normal operation timeout, and the
                // shorter logon timeout is then applied to the logon call. ResetTimeOut restores
                // the saved value afterwards.
                dataServiceConnection.InitialTimeSpan = dataServiceConnection.ServerService.Instance.ChannelFactory.Endpoint.Binding.SendTimeout;
                dataServiceConnection.ServerService.Instance.InnerChannel.OperationTimeout = _timeoutLogon;
                dataServiceConnection.ClientSession = (ClientSession)dataServiceConnection.ServerService.Logon(machineUserName, username, domain, isNamedUser, password, ClientSessionId);
                // Parallel logons add to the same dictionary, and Dictionary is not thread-safe,
                // so the Add is locked. A duplicate connection name in the configuration makes the
                // Add throw, and that is recorded as a failure.
                lock (_syncDataServiceConnections) { DataServiceConnections.Add(dataConnection.ConnectionName, dataServiceConnection); }

                var message = string.Format("AtlasClientService.LogonServerServiceConnection: connected '{0}' as '{1}\\{2}' to {3}", WindowsIdentity.GetCurrent().Name, domain, username, dataConnection.Description);
                AtlasEventLog.Write(message);
                // The saved client cache is loaded only after the session exists, because its file
                // name includes the session's language.
                LoadClientCache(dataConnection, dataServiceConnection);
            }
            catch (Exception exception)
            {
                var errorMessage = string.Format("AtlasClientService.LogonServerServiceConnection: Error connecting '{0}' as '{1}\\{2}' to {3}\n\r{4}", WindowsIdentity.GetCurrent().Name, domain, username, dataConnection.Description, exception.Message);
                AtlasEventLog.Write(errorMessage, EventLogEntryType.Error);
                // The error is stored on the DataConnection, not thrown. This is how Logon learns
                // that this connection failed.
                dataConnection.ExceptionMessage = exception.Message;
            }
        }
        // ReSharper restore RedundantStringFormatCall

        private void LoadClientCache(DataConnection dataConnection, DataServiceConnection serverServiceConnection)
        {
            // Restores the ClientCache that SaveClientCache wrote at the last logoff for the same
            // config title, connection and session language, and hands it to ClientCache.Instance
            // for this connection. With no file, nothing is loaded.
            var fileName = CacheFileName(dataConnection.ConnectionName, serverServiceConnection);
            if (AtlasFile.FileExists(fileName))
            {
                using (var fileStream = AtlasFile.OpenStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    var formatter = new BinaryFormatter();
                    ClientCache.Instance(dataConnection.ConnectionName, (ClientCache)formatter.Deserialize(fileStream));
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// The language placeholder is filled with '*', giving a wildcard that matches every
        /// language variant. For example, Cache\Sales_Main*.cache matches both
        /// Cache\Sales_Main_en-us.cache and Cache\Sales_Main.cache. The '*' is inserted after
        /// escaping, so it survives.
        /// </summary>
        public static string CacheClearFileName(AtlasUserConfig atlasUserConfig, DataConnection dataConnection)
        {
            return string.Format(CACHE_FILENAME, SafeFilename(atlasUserConfig.Title), SafeFilename(dataConnection.ConnectionName), '*');
        }

        /// <summary>
        /// Requires _config to be set, so this works only after Logon has stored the configuration.
        /// A null session language leaves the suffix out, and any other language is appended after
        /// an underscore.
        /// </summary>
        private string CacheFileName(string connectionName, DataServiceConnection serverServiceConnection)
        {
            return string.Format(CACHE_FILENAME, SafeFilename(_config.Title), SafeFilename(connectionName), serverServiceConnection.ClientSession.Language == null ? string.Empty : "_" + serverServiceConnection.ClientSession.Language);
        }

        /// <summary>
        /// Replaces each character that is invalid in a file name with its code point wrapped in
        /// percent signs. For example, "A/B" becomes "A%47%B" and "X:Y" becomes "X%58%Y", keeping
        /// distinct names distinct on disk.
        /// </summary>
        private static string SafeFilename(string connectionName)
        {
            var safeConnectionName = connectionName;
            var invalidFileNameChars = Path.GetInvalidFileNameChars();
            foreach (var invalidFileNameChar in invalidFileNameChars)
            {
                if (!safeConnectionName.IndexOf(invalidFileNameChar).Equals(-1))
                {
                    safeConnectionName = safeConnectionName.Replace(invalidFileNameChar.ToString(), string.Format("%{0}%", Convert.ToInt32(invalidFileNameChar)));
                }
            }
            return safeConnectionName;
        }

        /// <summary>
        /// Serializes the connection's current ClientCache to its cache file. Logoff calls this,
        /// and the next Logon's LoadClientCache reads the file back.
        /// </summary>
        private void SaveClientCache(string name, DataServiceConnection serverServiceConnection)
        {
            var fileName = CacheFileName(name, serverServiceConnection);
            // The old file is removed first. With FileMode.OpenOrCreate an existing file is not
            // truncated, and bytes of a longer earlier cache could otherwise remain after the new
            // data.
            AtlasFile.Delete(fileName);
            using (var fileStream = AtlasFile.OpenStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(fileStream, ClientCache.Instance(name));
                fileStream.Close();
            }
        }

        /// <summary>
        /// Indexes the result directly, so an identifier unknown to both the label file and the
        /// server throws KeyNotFoundException instead of returning null.
        /// </summary>
        public string GetLabelByLanguage(string labelIdentifier, string language)
        {
            return GetLabelsByLanguage(ConnectionNameDefault(), new List<string> { labelIdentifier }, language)[labelIdentifier];
        }

        public string GetLabelByLanguage(string connectionName, string labelIdentifier, string language)
        {
            return GetLabelsByLanguage(connectionName, new List<string> { labelIdentifier }, language)[labelIdentifier];
        }

        /// <summary> Runs a query from the top of the data hierarchy to the bottom, then returns the result of this query. </summary>
        /// <param name="query"> Specifies a data source holding a primary range field.
        /// The query expands outwards from the top, and traverses each relation down to the bottom.
        /// </param>
        /// <returns>Returns the QueryResult with an enumerator, and a column ordered collection of:
        /// String DataSource name,
        /// String FieldName,
        /// String OutputField Property Name,
        /// Object OutputField Value for each Row retrieved by the query.
        /// </returns>
        public QueryResult QueryGet(Query query)
        {
            // Enum values are always translated to labels on this path. Call QueryGetOverload with
            // false to keep the raw values.
            return QueryGetOverload(query, true);
        }

        /// <summary>
        /// Follows the same three-way routing as Balance but returns rows. A cache query with no
        /// existing cache returns null. Per-company results are wrapped in one QueryResultImpl, and
        /// resolveEnum controls whether enum fields are rewritten to labels in each server result.
        /// </summary>
        public QueryResult QueryGetOverload(Query query, bool resolveEnum)
        {
            QueryResult queryResult = null;
            var serverServiceConnection = ServerServiceConnectionGet(query);
            if (AtlasCacheManager.IsCacheQuery(query))
            {
                var cacheManager = GetCacheManager(serverServiceConnection.Name);
                if (cacheManager.CacheExists(AtlasCacheManager.GetCacheName(query)))
                {
                    ResolveQueryFieldTypes(query);
                    var dateInterval = GetDateIntervals(query.DataConnection.Name);
                    RangeDateConverter.Convert(query, dateInterval, GetCacheShortDatePattern(), GetCacheDateTimePattern(), _clientCulture, GetDefaultCompany(query.DataConnection.Name), _clientCulture);
                    queryResult = cacheManager.RunQuery(query);
                }
            }
            else
            {
                if (!query.Attributes.ContainsKey(AtlasQueryAttributeName.DataAreaId) || query.Attributes[AtlasQueryAttributeName.DataAreaId].Length.Equals(0))
                {
                    queryResult = QueryGet(query, serverServiceConnection.ServerService, serverServiceConnection.ClientSession.Id);
                    if (resolveEnum) { ResolveEnumValuesToLabels(queryResult); }
                }
                else
                {
                    if (query.IsCrossCompany(serverServiceConnection.ServerService.GetDataPlatform()))
                    {
                        query.Attributes[AtlasQueryAttributeName.DataAreaId] = string.Join(",", CompanyList(query).ToArray());
                        queryResult = QueryGet(query, serverServiceConnection.ServerService, serverServiceConnection.ClientSession.Id);
                        if (resolveEnum) { ResolveEnumValuesToLabels(queryResult); }
                    }
                    else
                    {
                        // Each company's result is fetched and optionally enum-translated on its
                        // own, then all of them are combined under the original query in a single
                        // QueryResultImpl.
                        var queryResultList = new List<IQueryResult>();
                        foreach (var q in QueryList(query))
                        {
                            var tempQueryResult = QueryGet(q, serverServiceConnection.ServerService, serverServiceConnection.ClientSession.Id);
                            if (resolveEnum) { ResolveEnumValuesToLabels(tempQueryResult); }
                            queryResultList.Add(tempQueryResult);
                        }
                        queryResult = new QueryResultImpl(query, queryResultList);
                    }
                }
            }
            return queryResult;
        }

        /// <summary>
        /// Same order as the private Balance: rule preprocessing, then date conversion, then the
        /// server call.
        /// </summary>
        private QueryResult QueryGet(Query query, IAtlasServerService server, Guid sessionId)
        {
            PreprocessQuery(query);
            return server.QueryGet(sessionId, ConvertDateRanges(query));
        }

        /// <summary>
        /// Finds every output field whose type is "Enum" and builds a value-to-label map from the
        /// enum's metadata for each. It then walks all rows and replaces matching values with
        /// labels. Values with no entry in the map are left unchanged.
        /// </summary>
        private void ResolveEnumValuesToLabels(IQueryResult result)
        {
            var resultEnumFieldFieldsDictionary = new Dictionary<string, Dictionary<string, string>>();
            foreach (var fieldKey in result.FieldKeys)
            {
                var outputField = result.GetField(fieldKey);

                // The type is taken from the field's Type property, or from a "Type" attribute
                // when the property is empty. Fields with neither are skipped.
                string fieldType = outputField.Type;
                if (string.IsNullOrEmpty(fieldType) &&
                    !outputField.Attributes.TryGetValue("Type", out fieldType))
                {
                    continue;
                }

                if (fieldType.Equals("Enum") == false)
                {
                    continue;
                }

                // The chain runs from the table's metadata to the field's EnumType name, then to
                // the enum id, then to the enum's fields. Each step is memoized elsewhere in this
                // class, so repeated queries stay cheap.
                var table = AotByName(result.Query.DataConnection.Name, outputField.DsName);
                var aotEnum = AotEnum(result.Query.DataConnection.Name, EnumNameToId(result.Query.DataConnection.Name, table.Fields[outputField.Name].Attributes["EnumType"]));
                var resultEnumFields = new Dictionary<string, string>();
                foreach (var field in aotEnum.Fields.Values)
                {
                    resultEnumFields.Add(field.Attributes["EnumValue"], field.Attributes["Label"]);
                }
                resultEnumFieldFieldsDictionary.Add(fieldKey, resultEnumFields);
            }
            // Rows are scanned only if at least one enum field was found. For example, a stored 1
            // with the map {"0":"No","1":"Yes"} is replaced by "Yes", and a null cell is looked up
            // as "".
            if (resultEnumFieldFieldsDictionary.Count > 0)
            {
                result.InitReader();
                while (result.Read())
                {
                    foreach (var key in resultEnumFieldFieldsDictionary.Keys)
                    {
                        var value = string.Empty;
                        if (result.GetValue(key) != null)
                        {
                            value = result.GetValue(key).ToString();
                        }
                        if (resultEnumFieldFieldsDictionary[key].TryGetValue(value, out value))
                        {
                            result.Add(key, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the query's date ranges into the server's date formats, writing them with the
        /// invariant culture. It always uses the connection's default company's date interval,
        /// which is fetched once and then held in the static _dateInterval cache. Field types are
        /// resolved first so the converter can recognise date fields.
        /// </summary>
        private Query ConvertDateRanges(IQuery query)
        {
            var dataAreaId = GetDefaultCompany(query.DataConnection.Name);
            var dateInterval = GetDateIntervals(query.DataConnection.Name);
            if (!dateInterval.ContainsKey(dataAreaId))
            {
                dateInterval.Add(dataAreaId, DataServiceConnections[query.DataConnection.Name].ServerService.GetDateInterval(DataServiceConnections[query.DataConnection.Name].ClientSession.Id, dataAreaId));
            }
            ResolveQueryFieldTypes(query);
            var serverShortDatePattern = DataServiceConnections[query.DataConnection.Name].ClientSession.ServerShortDatePattern;
            var serverDateTimePattern = DataServiceConnections[query.DataConnection.Name].ClientSession.ServerDateTimePattern;
            // The client culture is used to read the dates and the invariant culture to write
            // them. The cache path instead passes the client culture for both, because cached rows
            // use the client's formats.
            RangeDateConverter.Convert(query, dateInterval, serverShortDatePattern, serverDateTimePattern, _clientCulture, dataAreaId, CultureInfo.InvariantCulture);
            return (Query)query;
        }

        /// <summary>
        /// Adds a "Type" attribute to each range field that lacks one, copying it from the data
        /// source's metadata. When no type can be found, null is stored, so the lookup is not
        /// repeated the next time.
        /// </summary>
        private void ResolveQueryFieldTypes(IQuery query)
        {
            foreach (var ds in query.DataSources)
            {
                foreach (var field in ds.RangeFields.Values)
                {
                    if (!field.Attributes.ContainsKey("Type"))
                    {
                        var aot = AotByName(query.DataConnection.Name, field.DsName);
                        if (aot != null && aot.Fields.ContainsKey(field.Name) && aot.Fields[field.Name].Attributes.ContainsKey("Type"))
                        {
                            field.Attributes.Add("Type", aot.Fields[field.Name].Attributes["Type"]);
                        }
                        else
                        {
                            field.Attributes.Add("Type", null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The table list is fetched from the server once per connection and kept in the
        /// connection's ClientCache. That cache is saved at logoff, so the list is reused across
        /// sessions.
        /// </summary>
        public List<Aot> AotTableList(string connectionName)
        {
            if (ClientCache.Instance(connectionName).AotTableList == null)
            {
                ClientCache.Instance(connectionName).AotTableList = new List<Aot>(DataServiceConnections[connectionName].ServerService.AotTableList(DataServiceConnections[connectionName].ClientSession.Id));
            }
            return ClientCache.Instance(connectionName).AotTableList;
        }

        /// <summary>
        /// Matches the criteria as a case-insensitive substring of either the name or the label,
        /// and drops entries whose name or label starts with "DEL_" (a case-sensitive check). For
        /// example, "cust" matches a table named "CustTable".
        /// </summary>
        public List<Aot> AotTableSearch(string connectionName, string criteria)
        {
            var aotTableList = ClientCache.Instance(connectionName).AotTableList ?? AotTableList(connectionName);
            var result = new List<Aot>();
            foreach (var aot in aotTableList)
            {
                if (aot.Attributes["Name"].IndexOf(criteria, StringComparison.OrdinalIgnoreCase) >= 0 || aot.Attributes["Label"].IndexOf(criteria, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    if (!aot.Attributes["Name"].StartsWith("DEL_") && !aot.Attributes["Label"].StartsWith("DEL_"))
                    {
                        result.Add(aot);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike the table list, the enum list also gets its labels and help texts resolved in the
        /// user language before it is cached.
        /// </summary>
        public List<Aot> AotEnumList(string connectionName)
        {
            if (ClientCache.Instance(connectionName).AotEnumList == null)
            {
                ClientCache.Instance(connectionName).AotEnumList = new List<Aot>(DataServiceConnections[connectionName].ServerService.AotEnumList(DataServiceConnections[connectionName].ClientSession.Id));
                ResolveAotLabelsAndHelpText(connectionName, ClientCache.Instance(connectionName).AotEnumList);
            }
            return ClientCache.Instance(connectionName).AotEnumList;
        }

        public List<Aot> AotExtendedDataTypesList(string connectionName)
        {
            if (ClientCache.Instance(connectionName).AotExtendedDataTypesList == null)
            {
                ClientCache.Instance(connectionName).AotExtendedDataTypesList = new List<Aot>(DataServiceConnections[connectionName].ServerService.AotExtendedDataTypesList(DataServiceConnections[connectionName].ClientSession.Id));
            }
            return ClientCache.Instance(connectionName).AotExtendedDataTypesList;
        }

        /// <summary>
        /// A cached query's stored metadata takes precedence over the server's. Otherwise the
        /// connection's ClientCache is used, and isRefresh forces a new server fetch. An empty
        /// connection or table name returns null without any lookup.
        /// </summary>
        public Aot AotTable(string connectionName, string tableName, bool isRefresh)
        {
            Aot aot = null;
            if (!string.IsNullOrEmpty(connectionName) && !string.IsNullOrEmpty(tableName))
            {
                var cacheManager = GetCacheManager(connectionName);
                if (cacheManager != null && cacheManager.CacheExists(tableName))
                {
                    aot = cacheManager.GetCacheAot(tableName);
                }
                else
                {
                    var aotTable = ClientCache.Instance(connectionName).AotTable;
                    // A fetched table has its labels resolved and its fields sorted by label
                    // before being stored. A null result is not stored, so the server is asked
                    // again on the next call.
                    if (isRefresh || !aotTable.ContainsKey(tableName))
                    {
                        aot = DataServiceConnections[connectionName].ServerService.AotTable(DataServiceConnections[connectionName].ClientSession.Id, tableName, isRefresh);
                        if (aot != null)
                        {
                            ResolveAotLabelsAndHelpText(connectionName, new List<Aot> { aot });
                            aotTable[tableName] = aot.Sort("Label");
                        }
                    }
                    else
                    {
                        aot = aotTable[tableName];
                    }
                }
            }
            return aot;
        }

        /// <summary>
        /// Memoized per connection and enum id, with labels resolved before storing. The fetched
        /// value is stored without a null check, so a missing enum is cached as null.
        /// </summary>
        public Aot AotEnum(string connectionName, int enumId)
        {
            var aotEnum = ClientCache.Instance(connectionName).AotEnum;
            if (!aotEnum.ContainsKey(enumId))
            {
                var aot = DataServiceConnections[connectionName].ServerService.AotEnum(DataServiceConnections[connectionName].ClientSession.Id, enumId);
                ResolveAotLabelsAndHelpText(connectionName, new List<Aot> { aot });
                aotEnum.Add(enumId, aot);
            }
            return aotEnum[enumId];
        }

        /// <summary>
        /// Memoized per connection and type id, stored exactly as the server returns it, with no
        /// label resolution.
        /// </summary>
        public Aot AotExtendedDataType(string connectionName, int edtId)
        {
            var aotExtendedDataType = ClientCache.Instance(connectionName).AotExtendedDataType;
            if (!aotExtendedDataType.ContainsKey(edtId))
            {
                aotExtendedDataType.Add(edtId, DataServiceConnections[connectionName].ServerService.AotExtendedDataType(DataServiceConnections[connectionName].ClientSession.Id, edtId));
            }
            return aotExtendedDataType[edtId];
        }

        /// <summary>
        /// Mirrors AotTable for views, including the precedence of the cache manager and the
        /// isRefresh behaviour.
        /// </summary>
        public Aot AotView(string connectionName, string viewName, bool isRefresh)
        {
            Aot aot = null;
            if (!string.IsNullOrEmpty(connectionName) && !string.IsNullOrEmpty(viewName))
            {
                var cacheManager = GetCacheManager(connectionName);
                if (cacheManager != null && cacheManager.CacheExists(viewName))
                {
                    aot = cacheManager.GetCacheAot(viewName);
                }
                else
                {
                    var aotView = ClientCache.Instance(connectionName).AotView;
                    if (isRefresh || !aotView.ContainsKey(viewName))
                    {
                        aot = DataServiceConnections[connectionName].ServerService.AotView(DataServiceConnections[connectionName].ClientSession.Id, viewName, isRefresh);
                        if (aot != null)
                        {
                            ResolveAotLabelsAndHelpText(connectionName, new List<Aot> { aot });
                            aotView[viewName] = aot.Sort("Label");
                        }
                    }
                    else
                    {
                        aot = aotView[viewName];
                    }
                }
            }
            return aot;
        }

        /// <summary>
        /// Keyed "table.field". A null answer is stored as well, so a field without a main table is
        /// asked of the server only once per connection.
        /// </summary>
        public Aot AotMainTable(string connectionName, string tableName, string fieldName)
        {
            var aotMainTable = ClientCache.Instance(connectionName).AotMainTable;
            var key = string.Concat(tableName, ".", fieldName);
            if (!aotMainTable.ContainsKey(key))
            {
                var aot = DataServiceConnections[connectionName].ServerService.AotMainTable(DataServiceConnections[connectionName].ClientSession.Id, tableName, fieldName);
                if (aot != null)
                {
                    ResolveAotLabelsAndHelpText(connectionName, new List<Aot> { aot });
                    aot.Sort("Label");
                }
                aotMainTable.Add(key, aot);
            }
            return aotMainTable[key];
        }

        /// <summary>
        /// Works in two passes so that all label and help-text identifiers of all the given objects
        /// and their fields are collected first and resolved in one batched GetLabelsByLanguage
        /// call, rather than one call per field.
        /// </summary>
        private void ResolveAotLabelsAndHelpText(string connectionName, List<Aot> aotList)
        {
            var labelIdentifier = new List<string>();

            foreach (var aot in aotList)
            {
                string rawLabel;
                string rawHelpText;
                if (aot.Attributes.TryGetValue("RawLabel", out rawLabel) && rawLabel != null)
                {
                    labelIdentifier.Add(rawLabel);
                }
                if (aot.Attributes.TryGetValue("RawHelpText", out rawHelpText) && rawHelpText != null)
                {
                    labelIdentifier.Add(rawHelpText);
                }

                foreach (var field in aot.Fields.Values)
                {
                    string rawFieldLabel;
                    string rawFieldHelpText;
                    if (field.Attributes.TryGetValue("RawLabel", out rawFieldLabel) && rawFieldLabel != null)
                    {
                        labelIdentifier.Add(rawFieldLabel);
                    }
                    if (field.Attributes.TryGetValue("RawHelpText", out rawFieldHelpText) && rawFieldHelpText != null)
                    {
                        labelIdentifier.Add(rawFieldHelpText);
                    }
                }
            }

            // The user language is passed explicitly, and GetLabelsByLanguage uppercases it for
            // the cache key.
            var labels = GetLabelsByLanguage(connectionName, labelIdentifier, UserLanguage());

            foreach (var aot in aotList)
            {
                string rawLabel;
                string rawHelpText;
                if (aot.Attributes.TryGetValue("RawLabel", out rawLabel) && rawLabel != null)
                {
                    // The indexer requires every collected identifier to have come back. An
                    // identifier that neither the label file nor the server knows makes this throw
                    // KeyNotFoundException.
                    aot.Attributes["Label"] = labels[rawLabel];
                }
                if (aot.Attributes.TryGetValue("RawHelpText", out rawHelpText) && rawHelpText != null)
                {
                    aot.Attributes["Help"] = labels[rawHelpText];
                }

                foreach (var field in aot.Fields.Values)
                {
                    string rawFieldLabel;
                    string rawFieldHelpText;
                    if (field.Attributes.TryGetValue("RawLabel", out rawFieldLabel) && rawFieldLabel != null)
                    {
                        field.Attributes["Label"] = labels[rawFieldLabel];
                    }
                    if (field.Attributes.TryGetValue("RawHelpText", out rawFieldHelpText) && rawFieldHelpText != null)
                    {
                        field.Attributes["Help"] = labels[rawFieldHelpText];
                    }
                }
            }

        }

        /// <summary>
        /// The connectionName argument is used only on the first call. After that the static list
        /// is returned whatever connection is named.
        /// </summary>
        public List<Aot> AotDisplayMenuItemsList(string connectionName)
        {
            if (_displayMenuItemsList == null)
            {
                _displayMenuItemsList = new List<Aot>(DataServiceConnections[connectionName].ServerService.AotDisplayMenuItemsList(DataServiceConnections[connectionName].ClientSession.Id));
            }
            return _displayMenuItemsList;
        }

        /// <summary>
        /// Memoized in a static dictionary under "connection.menuItem", including a null answer
        /// from the server.
        /// </summary>
        public Aot AotDisplayMenuItem(string connectionName, string menuItemName)
        {
            var key = string.Concat(connectionName, ".", menuItemName);
            if (!_displayMenuItems.ContainsKey(key))
            {
                _displayMenuItems.Add(key, DataServiceConnections[connectionName].ServerService.AotDisplayMenuItem(DataServiceConnections[connectionName].ClientSession.Id, menuItemName));
            }
            return _displayMenuItems[key];
        }

        public List<Aot> AotOutputMenuItemsList(string connectionName)
        {
            if (_outputMenuItemsList == null)
            {
                _outputMenuItemsList = new List<Aot>(DataServiceConnections[connectionName].ServerService.AotOutputMenuItemsList(DataServiceConnections[connectionName].ClientSession.Id));
            }
            return _outputMenuItemsList;
        }

        public Aot AotOutputMenuItem(string connectionName, string menuItemName)
        {
            var key = string.Concat(connectionName, ".", menuItemName);
            if (!_outputMenuItems.ContainsKey(key))
            {
                _outputMenuItems.Add(key, DataServiceConnections[connectionName].ServerService.AotOutputMenuItem(DataServiceConnections[connectionName].ClientSession.Id, menuItemName));
            }
            return _outputMenuItems[key];
        }

        public List<Aot> AotActionMenuItemsList(string connectionName)
        {
            if (_actionMenuItemsList == null)
            {
                _actionMenuItemsList = new List<Aot>(DataServiceConnections[connectionName].ServerService.AotActionMenuItemsList(DataServiceConnections[connectionName].ClientSession.Id));
            }
            return _actionMenuItemsList;
        }

        public Aot AotActionMenuItem(string connectionName, string menuItemName)
        {
            var key = string.Concat(connectionName, ".", menuItemName);
            if (!_actionMenuItems.ContainsKey(key))
            {
                _actionMenuItems.Add(key, DataServiceConnections[connectionName].ServerService.AotActionMenuItem(DataServiceConnections[connectionName].ClientSession.Id, menuItemName));
            }
            return _actionMenuItems[key];
        }

        /// <summary>
        /// The static dictionary is keyed by "connection.enumName", so the same enum name on two
        /// connections is resolved separately. Entries survive Logoff.
        /// </summary>
        public int EnumNameToId(string connectionName, string enumName)
        {
            var key = string.Concat(connectionName, ".", enumName);
            if (!_enumNameToId.ContainsKey(key))
            {
                _enumNameToId.Add(key, DataServiceConnections[connectionName].ServerService.EnumNameToId(DataServiceConnections[connectionName].ClientSession.Id, enumName));
            }
            return _enumNameToId[key];
        }

        /// <summary>
        /// The key joins connection, enum and value names with dots. For example,
        /// ("Main","NoYes","Yes") becomes "Main.NoYes.Yes".
        /// </summary>
        public int EnumValueNameToId(string connectionName, string enumName, string enumValueName)
        {
            var key = string.Concat(connectionName, ".", enumName, ".", enumValueName);
            if (!_enumValueNameToId.ContainsKey(key))
            {
                _enumValueNameToId.Add(key, DataServiceConnections[connectionName].ServerService.EnumValueNameToId(DataServiceConnections[connectionName].ClientSession.Id, enumName, enumValueName));
            }
            return _enumValueNameToId[key];
        }

        public int TypeNameToId(string connectionName, string typeName)
        {
            var key = string.Concat(connectionName, ".", typeName);
            if (!_typeNameToId.ContainsKey(key))
            {
                _typeNameToId.Add(key, DataServiceConnections[connectionName].ServerService.TypeNameToId(DataServiceConnections[connectionName].ClientSession.Id, typeName));
            }
            return _typeNameToId[key];
        }

        /// <summary>
        /// Not cached; every search goes to the server.
        /// </summary>
        public Dictionary<string, string> LabelSearch(string connectionName, string language, string searchCriteria)
        {
            return DataServiceConnections[connectionName].ServerService.LabelSearch(DataServiceConnections[connectionName].ClientSession.Id, language, searchCriteria);
        }

        /// <summary>
        /// Chooses the metadata source from the data source's type. Cache data sources fall back to
        /// the table or view lookup according to the primary data source of the query that built
        /// the cache. Any other type yields null.
        /// </summary>
        public Aot AotDataSourceGet(string connectionName, DataSource dataSource)
        {
            Aot aot = null;
            switch (dataSource.DataSourceType)
            {
                case DataSourceType.Table:
                {
                    aot = AotTable(ConnectionName(connectionName), dataSource.Name, false);
                    break;
                }
                case DataSourceType.View:
                {
                    aot = AotView(ConnectionName(connectionName), dataSource.Name, false);
                    break;
                }
                // GetCacheEntry is dereferenced directly, so the named cache must exist on this
                // connection.
                case DataSourceType.Cache:
                {
                    var cacheManager = GetCacheManager(ConnectionName(connectionName));
                    var query = cacheManager.GetCacheEntry(dataSource.Name).CacheQuery;
                    if (query.PrimaryDataSource.DataSourceType == DataSourceType.Table)
                    {
                        aot = AotTable(ConnectionName(connectionName), dataSource.Name, false);
                    }
                    else
                    {
                        aot = AotView(ConnectionName(connectionName), dataSource.Name, false);
                    }
                    break;
                }
            }
            return aot;
        }

        /// <summary>
        /// Tries the cache manager's stored metadata first, then the table lookup, then the view
        /// lookup, so a cache name shadows a table or view with the same name.
        /// </summary>
        public Aot AotByName(string connectionName, string aotName)
        {
            Aot aot = null;
            var cacheManager = GetCacheManager(ConnectionName(connectionName));
            if (cacheManager != null && cacheManager.CacheExists(aotName))
            {
                aot = cacheManager.GetCacheEntry(aotName).CacheAot;
            }
            if (aot == null)
            {
                aot = AotTable(ConnectionName(connectionName), aotName, false);
            }
            if (aot == null)
            {
                aot = AotView(ConnectionName(connectionName), aotName, false);
            }
            return aot;
        }

        /// <summary>
        /// An empty name falls back to the default connection and writes a debug trace, so callers
        /// that omit the connection can be found while debugging.
        /// </summary>
        private string ConnectionName(string connectionName)
        {
            if (string.IsNullOrEmpty(connectionName))
            {
                Debug.WriteLine(string.Format("ConnectionName IsNullOrEmpty - ConnectionNameDefault '{0}' used.", ConnectionNameDefault()));
            }
            return string.IsNullOrEmpty(connectionName) ? ConnectionNameDefault() : connectionName;
        }

        /// <summary> Runs a query from the top of the data hierarchy to the bottom, then caches the result
        /// of this query, and returns its unique cache identifier.
        /// </summary>
        /// <param name="query">Specifies a data source holding a primary range field.
        /// The query expands outwards from the top, and traverses each relation down to the bottom.
        /// </param>
        /// <returns>Returns a unique string identifier for cached QueryResults.</returns>
        public string RunCacheQuery(Query query)
        {
            // Runs the query, captures a cloned metadata object for each data source, and stores
            // both in the connection's cache manager. It returns the name the manager settles on,
            // which is the query's CacheName attribute when one is given and null otherwise.
            var connectionName = ServerServiceConnectionGet(query).Name;
            string cacheName = null;
            if (query.Attributes.ContainsKey(AtlasQueryAttributeName.CacheName))
            {
                cacheName = query.Attributes[AtlasQueryAttributeName.CacheName];
            }
            var queryResult = QueryGet(query);
            ResolveEnumValuesToLabels(queryResult);
            var aotTables = new Dictionary<string, Aot>();
            foreach (var dataSource in query.DataSources)
            {
                // Cloning keeps the cache's metadata apart from later refreshes of the shared
                // ClientCache objects. Two data sources with the same name make Add throw.
                aotTables.Add(dataSource.Name, ObjectCopier.Clone(AotByName(connectionName, dataSource.Name)));
            }
            var cacheManager = GetCacheManager(connectionName);
            if (cacheManager == null)
            {
                throw new KeyNotFoundException(String.Format("No cache manager for connection '{0}'", connectionName));
            }
            cacheName = cacheManager.AddCache(cacheName, query, queryResult, aotTables);
            return cacheName;
        }

        /// <summary>
        /// The cache must belong to this connection's manager. The manager's own handling decides
        /// what happens for an unknown cache name.
        /// </summary>
        public QueryResult GetCacheData(string connectionName, string cacheName)
        {
            var cacheManager = GetCacheManager(connectionName);
            if (cacheManager == null)
            {
                throw new KeyNotFoundException(String.Format("No cache manager for connection '{0}'", connectionName));
            }
            return cacheManager.GetCacheData(cacheName);
        }

        /// <summary>
        /// Creates a manager on first use for each connection name, ignoring case. If construction
        /// fails, the error is logged and null is returned, and each caller here either throws
        /// KeyNotFoundException or skips the cache on null.
        /// </summary>
        internal AtlasCacheManager GetCacheManager(string connectionName)
        {
            AtlasCacheManager cacheManager;
            if (!_cacheManager.TryGetValue(connectionName, out cacheManager))
            {
                try
                {
                    cacheManager = new AtlasCacheManager();
                    _cacheManager.Add(connectionName, cacheManager);
                }
                catch(Exception exception)
                {
                    AtlasEventLog.Write(string.Concat("Failed to create AtlasCacheManager: ", exception.Message), exception);
                    _cacheManager.Remove(connectionName);
                    cacheManager = null;
                }
            }
            return cacheManager;
        }

        // DataPath
        private string _sharedDataPath = string.Empty;

        /// <summary>
        /// Fetched from the default connection on first use and kept afterwards. Logoff does not
        /// reset it, and an empty answer makes the next call ask again.
        /// </summary>
        public string SharedDataPath()
        {
            if (_sharedDataPath.Length.Equals(0))
            {
                _sharedDataPath = DataServiceConnections[ConnectionNameDefault()].ServerService.SharedDataPath();
            }
            return _sharedDataPath;
        }

        /// <summary>
        /// Only the shared location has a path here. Every other SnapshotLocation returns an empty
        /// string.
        /// </summary>
        public string DataPath(SnapshotLocation snapshotLocation)
        {
            var dataPath = string.Empty;
            switch (snapshotLocation)
            {
                case SnapshotLocation.Shared:
                    {
                        dataPath = SharedDataPath();
                        break;
                    }
            }
            return dataPath;
        }

        /// <summary>
        /// The data source's metadata and the field must both exist, or this throws.
        /// </summary>
        public string FieldNameToLabel(string connectionName, DataSource dataSource, string fieldName)
        {
            var aot = AotDataSourceGet(connectionName, dataSource);
            return aot.Fields[fieldName].Attributes["Label"];
        }

        public string FieldNameToType(string connectionName, DataSource dataSource, string fieldName)
        {
            var aot = AotDataSourceGet(connectionName, dataSource);
            return aot.Fields[fieldName].Attributes["Type"];
        }

        /// <summary>
        /// Builds a tabular string result from either a cached query or a server query, along with
        /// each data source's metadata. It returns null when there is no connection, no cache, or
        /// an unavailable connection.
        /// </summary>
        public string[] Table(Query query)
        {
            string[] table = null;
            QueryResult queryResult = null;
            var serverServiceConnection = ServerServiceConnectionGet(query);
            if (serverServiceConnection != null)
            {
                if (AtlasCacheManager.IsCacheQuery(query))
                {
                    var connectionName = serverServiceConnection.Name;
                    var cacheManager = GetCacheManager(connectionName);
                    var cacheName = AtlasCacheManager.GetCacheName(query);
                    if (cacheManager.CacheExists(cacheName))
                    {
                        ResolveQueryFieldTypes(query);
                        var dateInterval = GetDateIntervals(connectionName);
                        RangeDateConverter.Convert(query, dateInterval, GetCacheShortDatePattern(), GetCacheDateTimePattern(), _clientCulture, GetDefaultCompany(connectionName), _clientCulture);
                        queryResult = cacheManager.RunQuery(query);
                    }
                }
                else
                    if (DataConnectionAvailable(query.DataConnection.Name))
                {
                    // The server query runs only if the query's connection name matches a
                    // configured connection.
                    queryResult = QueryGet(query);
                }
                if (queryResult != null)
                {
                    // The metadata list follows the order of query.DataSources, which RunTable
                    // receives alongside the rows.
                    var aots = new List<Aot>();
                    foreach (var ds in query.DataSources)
                    {
                        aots.Add(AotByName(query.DataConnection.Name, ds.Name));
                    }
                    table = queryResult.RunTable(query, aots);
                }
            }
            return table;
        }

        /// <summary>
        /// Unlike AotDataSourceGet, a missing cache is reported with a KeyNotFoundException naming
        /// both the cache and the connection.
        /// </summary>
        public Query GetCacheQuery(string connectionName, string cacheName)
        {
            var cacheManager = GetCacheManager(connectionName);
            if (cacheManager == null)
            {
                throw new KeyNotFoundException(String.Format("No cache manager for connection '{0}'", connectionName));
            }
            var cacheEntry = cacheManager.GetCacheEntry(cacheName);
            if (cacheEntry == null)
            {
                throw new KeyNotFoundException(String.Format("Cache '{0}' not found in connection '{1}'", cacheName, connectionName));
            }
            return cacheEntry.CacheQuery;
        }

        /// <summary>
        /// An empty company means the connection's default company. Each interval is fetched once
        /// and kept in the static cache. Columns are added the first time the result is handed out,
        /// so a cached result already carrying columns is returned as is.
        /// </summary>
        public QueryResult GetDateInterval(string connectionName, string dataareaId)
        {
            var dataServiceConnection = DataServiceConnections[connectionName];
            var defaultCompany = string.IsNullOrEmpty(dataareaId) ? GetDefaultCompany(connectionName) : dataareaId;
            var dateInterval = GetDateIntervals(connectionName);
            if (!dateInterval.ContainsKey(defaultCompany))
            {
                dateInterval.Add(defaultCompany, (IQueryResult)dataServiceConnection.ServerService.GetDateInterval(dataServiceConnection.ClientSession.Id, defaultCompany));
            }
            // A result with no columns gets one column per output field, which later displays rely
            // on.
            if (dateInterval[defaultCompany].Query.Columns.Count == 0)
            {
                AddColumnsToDateIntervalQuery(dateInterval[defaultCompany].Query);
            }
            return dateInterval[defaultCompany] as QueryResult;
        }

        /// <summary>
        /// All cached intervals for every connection are dropped before the new date is applied,
        /// because each stored interval depends on the system date. This clearing is also what
        /// keeps the following Add from colliding with an existing key.
        /// </summary>
        public QueryResult GetDateIntervalWithNewSystemDate(string connectionName, string dataareaId, DateTime systemDate)
        {
            DateIntervalCacheReset();
            var dataServiceConnection = DataServiceConnections[connectionName];
            var dateInterval = GetDateIntervals(connectionName);
            dateInterval.Add(dataareaId, (IQueryResult)dataServiceConnection.ServerService.GetDateIntervalWithNewSystemDate(dataServiceConnection.ClientSession.Id, dataareaId, systemDate));
            AddColumnsToDateIntervalQuery(dateInterval[dataareaId].Query);
            return dateInterval[dataareaId] as QueryResult;
        }

        /// <summary>
        /// Returns the live per-connection dictionary from the static cache, creating and storing
        /// an empty one on first use, so callers can add to it directly.
        /// </summary>
        private static Dictionary<string, IQueryResult> GetDateIntervals(string connectionName)
        {
            Dictionary<string, IQueryResult> dateInterval;
            if (!_dateInterval.TryGetValue(connectionName, out dateInterval))
            {
                dateInterval = new Dictionary<string, IQueryResult>();
                _dateInterval[connectionName] = dateInterval;
            }
            return dateInterval;
        }

        /// <summary>
        /// Column sort orders follow the enumeration order of the output fields. For example, three
        /// output fields get the orders 0, 1 and 2.
        /// </summary>
        private static void AddColumnsToDateIntervalQuery(IQuery query)
        {
            var sortOrder = 0;
            foreach (var outputField in query.PrimaryDataSource.OutputFields.Values)
            {
                var column = new Column(outputField, sortOrder);
                query.Columns.Add(column);
                sortOrder++;
            }
        }

        public DateTime GetSystemDate(string connectionName)
        {
            return DataServiceConnections[connectionName].ServerService.GetSystemDate(DataServiceConnections[connectionName].ClientSession.Id);
        }
       
        public void SetSystemDate(string connectionName, DateTime systemDate)
        {
            // The interval cache is cleared before the server call, so the next date conversion
            // fetches intervals computed from the new system date.
            DateIntervalCacheReset();
            DataServiceConnections[connectionName].ServerService.SetSystemDate(DataServiceConnections[connectionName].ClientSession.Id, systemDate);
        }

        private bool _loggedOn;

        /// <summary>
        /// Set to true only after the parallel logons finish, and back to false by Logoff,
        /// including the Logoff that Logon itself runs after a partial failure.
        /// </summary>
        public bool IsLoggedOn()
        {
            return _loggedOn;
        }

        /// <summary>Answers the contract's probe: a call that arrives here finds the endpoint running.</summary>
        public bool IsEndPointRunning()
        {
            return true;
        }

        /// <summary>
        /// Logs each connection off in parallel and saves its client cache, disposes every cache
        /// manager, and resets session state. DataServiceConnections must be non-null here, since
        /// its Values are read first.
        /// </summary>
        public void Logoff()
        {
            Parallel.ForEach(DataServiceConnections.Values, LogoffServerServiceConnection);

            ClearCacheManagers();
            _dataServiceConnections = DataServiceConnectionsNew();
            _license = null;
            _loggedOn = false;
            _dataServiceConnections = null;
            _defaultCompanies.Clear();
            _userLanguageCode = null;
            _defaultDataServiceConnection = null;
            _clientCulture = null;
        }

        /// <summary>
        /// A failing Dispose is logged, and the loop moves on to the next manager. The dictionary
        /// is cleared only after the loop, because modifying it during the foreach would throw.
        /// </summary>
        private void ClearCacheManagers()
        {
            foreach (var cacheManager in _cacheManager)
            {
                try
                {
                    var cacheManagerInstance = cacheManager.Value;
                    cacheManagerInstance.Dispose();
                }
                catch (Exception exception)
                {
                    AtlasEventLog.Write(string.Format("Failed to dispose cache manager ({0}): {1}", cacheManager.Key, exception.Message), exception);
                }
            }
            _cacheManager.Clear();
        }

        /// <summary>
        /// The order matters. The session is ended first, then the cache is saved, which needs only
        /// the session's language and not the proxy. Finally the connection's ClientCache instance
        /// is set to null, so the next logon starts from the saved file.
        /// </summary>
        private void LogoffServerServiceConnection(DataServiceConnection serverServiceConnection)
        {
            serverServiceConnection.ServerService.Logoff(serverServiceConnection.ClientSession.Id);
            serverServiceConnection.ServerService = null;
            SaveClientCache(serverServiceConnection.Name, serverServiceConnection);
            ClientCache.Instance(serverServiceConnection.Name, null);
        }

        /// <summary>The data service classifies each row in the QueryResult for each DataSource.</summary>
        /// <param name="data"> The data source modified must be the primary (top) data source.
        /// All outer ranged fields must be marked with the equals (!)
        /// character (eg. Dimension: 'Account'='!221300').  When filling in the blanks,
        /// the majority voting algorithm fills in outer ranged fields with a single value for
        /// all child rows.  Date ranges in the primary datasource also result in the creation
        /// of multiple rows, each row with one day within the range.
        /// </param>
        public List<TransactionLog> UploadData(List<QueryResult> data)
        {
            // Date ranges in every query are converted in place first. All results are then sent
            // through the connection of the first result's query, so the list must not be empty.
            foreach (var queryResult in data)
            {
                ConvertDateRanges(queryResult.Query);
            }
            // The connection's usual timeout is saved and replaced by one day for the upload call.
            // The finally block puts it back even when the upload throws.
            var tempTimeout = DataServiceConnections[data[0].Query.DataConnection.Name].ServerService.Instance.InnerChannel.OperationTimeout;
            DataServiceConnections[data[0].Query.DataConnection.Name].ServerService.Instance.InnerChannel.OperationTimeout = _timeoutUpload;
            List<TransactionLog> transactionLog;
            try
            {
                transactionLog = new List<TransactionLog>(DataServiceConnections[data[0].Query.DataConnection.Name].ServerService.UploadData(DataServiceConnections[data[0].Query.DataConnection.Name].ClientSession.Id, data));
            }
            finally
            {
                DataServiceConnections[data[0].Query.DataConnection.Name].ServerService.Instance.InnerChannel.OperationTimeout = tempTimeout;
            }
            return transactionLog;
        }

        /// <summary>
        /// Runs UploadUtility.PerformMainTableValidation against this service and returns the
        /// transaction log it fills.
        /// </summary>
        public TransactionLog PerformClientSideValidation(QueryResult data)
        {
            var transactionLog = new TransactionLog();
            UploadUtility.PerformMainTableValidation(data, this, transactionLog);
            return transactionLog;
        }

        /// <summary>
        /// Maps each input string to an enum integer. Matching is tried on the label first, then on
        /// the name, both trimmed and compared case-insensitively in the current culture, and then
        /// the input is parsed as a number. The output keeps the input's order and count. For
        /// example, " yes " gives 1 when label "Yes" has EnumValue "1", "7" gives 7, and "maybe"
        /// gives -1.
        /// </summary>
        public List<int> ResolveEnum(string connectionName, List<string> enumValue, string enumType)
        {
            var returnValue = new List<int>();
            var aot = AotEnum(connectionName, EnumNameToId(connectionName, enumType));
            var enumLabels = new List<string>();
            var enumNames = new List<string>();
            var enumValues = new List<string>();

            foreach (var field in aot.Fields.Values)
            {
                enumLabels.Add(field.Attributes["Label"]);
                enumNames.Add(field.Attributes["Name"]);
                enumValues.Add(field.Attributes["EnumValue"]);
            }

            foreach (var value in enumValue)
            {
                var insensitiveValue = value.Trim();
                var index = enumLabels.FindIndex(s => insensitiveValue.Equals(s, StringComparison.CurrentCultureIgnoreCase));
                if (index == -1)
                {
                    index = enumNames.FindIndex(s => insensitiveValue.Equals(s, StringComparison.CurrentCultureIgnoreCase));
                    if (index == -1)
                    {
                        int testValue;
                        var successfulParse = int.TryParse(insensitiveValue, out testValue);
                        returnValue.Add(successfulParse ? testValue : -1); // still add -1 to preserve value indexing. 
                    }
                    else
                    {
                        int temp;
                        var successfulParse = int.TryParse(enumValues[index], out temp);
                        returnValue.Add(successfulParse ? temp : -1);
                    }
                }
                else
                {
                    int temp;
                    var successfulParse = int.TryParse(enumValues[index], out temp);
                    returnValue.Add(successfulParse ? temp : -1);
                }
            }

            return returnValue;
        }

        public DataPlatform GetDataPlatform(string connectionName)
        {
            return DataServiceConnections[connectionName].ServerService.GetDataPlatform();
        }

        /// <summary>
        /// Appends one "name:platform" pair per logged-on connection, in dictionary enumeration
        /// order, with nothing between the pairs.
        /// </summary>
        public string GetDataPlatforms()
        {
            var builder = new StringBuilder();
            foreach (var serverServiceConnection in DataServiceConnections.Values)
            {
                builder.AppendFormat("{0}:{1}", serverServiceConnection.Name, serverServiceConnection.ServerService.GetDataPlatform());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Reads the version recorded in each connection's session at logon rather than asking the
        /// server.
        /// </summary>
        public string GetServerVersionNumber()
        {
            var builder = new StringBuilder();
            foreach (var serverServiceConnection in DataServiceConnections.Values)
            {
                builder.AppendFormat("{0}:{1}", serverServiceConnection.Name, serverServiceConnection.ClientSession.ServerVersionNumber);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Holds the license from the last successful Activate or Validate call. GetLicense returns
        /// it, and Logoff sets it to null.
        /// </summary>
        private License _license;

        /// <summary>
        /// Connection settings hold the only AxConfiguration parameters needed to log onto a cached (local) or AIF web (open) server service.
        /// </summary>
        public bool IsServerBasedLicensing(string connectionName, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            // Opens a short-lived proxy with the given proxy credentials, asks the server, then
            // closes the proxy. It does not depend on a logged-on session.
            try
            {
                var proxy = new ServerServiceResilientProxy(proxyUserName, proxyDomain, proxyPassword, _connectionSettings, connectionName);
                var result = proxy.IsServerBasedLicensing();
                ResilientProxy.CloseProxy(proxy.Instance);
                return result;
            }
            catch (EndpointNotFoundException)
            {
                var exception = new ServiceConnectionException();
                throw new FaultException<ServiceConnectionException>(exception, new FaultReason(exception.Message));
            }
            catch (CommunicationException)
            {
                // On any other communication failure, the connection dictionary is dropped and the
                // error is rethrown, so later calls that index it fail until the next Logon.
                _dataServiceConnections = null;
                throw;
            }
        }

        /// <summary>
        /// Holds the only AxConfiguration parameters needed to communicate with the open and cached license servers.
        /// </summary>
        /// <returns>Error message if invalid license, otherwise Success</returns>
        public string ActivateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword, ConcurrentLicenseType concurrentLicenseType)
        {
            // Activates against the default connection and keeps the returned license for
            // GetLicense. The return value is the license's ErrorMsg, which the documentation
            // above describes as an error text or a success text.
            try
            {
                var proxy = new ServerServiceResilientProxy(proxyUserName, proxyDomain, proxyPassword, _connectionSettings, ConnectionNameDefault());
                _license = proxy.ActivateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, concurrentLicenseType, ClientSessionId);
                ResilientProxy.CloseProxy(proxy.Instance);
                return _license.ErrorMsg;
            }
            catch (EndpointNotFoundException)
            {
                var exception = new ServiceConnectionException();
                throw new FaultException<ServiceConnectionException>(exception, new FaultReason(exception.Message));
            }
            catch (CommunicationException)
            {
                _dataServiceConnections = null;
                throw;
            }
        }

        /// <summary>
        /// Holds the only AxConfiguration parameters needed to communicate with the open and cached license servers.
        /// </summary>
        public bool LicenseExist(string connectionName, string userName, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            // Same proxy pattern as IsServerBasedLicensing, but asks the server whether a license
            // exists for the given user.
            try
            {
                var proxy = new ServerServiceResilientProxy(proxyUserName, proxyDomain, proxyPassword, _connectionSettings, connectionName);
                var result = proxy.LicenseExist(userName);
                ResilientProxy.CloseProxy(proxy.Instance);
                return result;
            }
            catch (EndpointNotFoundException)
            {
                var exception = new ServiceConnectionException();
                throw new FaultException<ServiceConnectionException>(exception, new FaultReason(exception.Message));
            }
            catch (CommunicationException)
            {
                _dataServiceConnections = null;
                throw;
            }
        }

        /// <summary>
        /// Return the license from an already validated license from the license server or cache.
        /// </summary>
        public License GetLicense()
        {
            // Null until ActivateLicense or ValidateLicense has succeeded, and null again after
            // Logoff.
            return _license;
        }

        public string ValidateLicense(string connectionName, License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            // Unlike the other license calls, any failure here reaches the caller without being
            // wrapped or handled.
            var proxy = new ServerServiceResilientProxy(proxyUserName, proxyDomain, proxyPassword, _connectionSettings, connectionName);
            _license = proxy.ValidateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, ClientSessionId);
            ResilientProxy.CloseProxy(proxy.Instance);
            return _license.ErrorMsg;
        }

        /// <summary>Returns the current format setting for short dates on the server.</summary>
        public string GetShortDatePattern(string connectionName)
        {
            // The pattern was captured in the session at logon, so no server call is made.
            return DataServiceConnections[connectionName].ClientSession.ServerShortDatePattern;
        }

        /// <summary>
        /// Clears the shared static cache for every connection, not just one, because it is keyed
        /// by connection only under the outer dictionary.
        /// </summary>
        private static void DateIntervalCacheReset()
        {
            _dateInterval.Clear();
        }
    }
}
