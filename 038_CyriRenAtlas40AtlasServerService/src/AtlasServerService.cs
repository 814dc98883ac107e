/*
 * Runs as a single shared WCF service object that opens Dynamics AX Business Connector sessions
 * for clients and answers metadata, label, query, balance and upload calls against them. The
 * constructor restores the server cache from disk, reads Config.xml for the AOS address, loads
 * label files into ServerCache and picks up an optional licensing server. Logon stores an
 * AxServerSession in the shared Sessions map under SessionsLock, and every later call looks up its
 * Axapta object there under that lock, then works outside it. Query, balance and upload calls may
 * switch the session's default company through Appl.setDefaultCompany for one request and switch
 * it back afterwards. SaveServerCache logs every session off and writes the cache file that the
 * next constructor reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using CyriRen.Atlas.CommonServer;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasCommon.Server;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasContracts;
using CyriRen.Atlas40.AtlasContracts.Contract;
using CyriRen.Atlas40.AtlasContracts.Proxy;
using CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator;
using CyriRen.Atlas40.AtlasServerServiceLibrary.ResultExtractor;
using CyriRen.Atlas40.AtlasServerServiceLibrary.Security;
using CyriRen.Atlas40.ServerServiceResource;
using Microsoft.Dynamics.BusinessConnectorNet;
using Session = CyriRen.Atlas40.AtlasCommon.Session;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary
{
    /// <summary>
    /// One instance serves every call and calls run concurrently, so the fields shared between
    /// calls (the Sessions map from the base class and _companiesList) are touched under
    /// SessionsLock or _companyLock. Per-request state is kept in locals.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AtlasServerService : ServerServiceBase
    {
        /// <summary>
        /// Sent as the fault reason by QueryGet and UploadData when the session's Invalid flag is
        /// set.
        /// </summary>
        private const string INVALID_SESSION_MSG = "Your session is invalid. Please logout and relogin.";
        /// <summary>
        /// Appended to ServiceName to form the cache file name in the shared data location. The
        /// constructor reads that file and SaveServerCache overwrites it.
        /// </summary>
        private const string CACHE_FILE_EXTENSION = ".cache";
        /// <summary>
        /// Looked up in the entry assembly's folder, or in the application base folder when there
        /// is no entry assembly.
        /// </summary>
        private const string SERVER_CONFIG_FILENAME = "Config.xml";
        private const DataPlatform _dataPlatform = DataPlatform.AX2009;

        /// <summary>
        /// Holds "ServerName:Port" from Config.xml and is passed to LogonAs for every session.
        /// Because the field is static, the value set by the last constructed instance is the one
        /// all instances in the process use.
        /// </summary>
        private static string _objectServer;
        /// <summary>
        /// Upper-cased ids of the non-virtual companies. The field stays null until the first
        /// successful logon fills it through CompanyLoad, which builds a new list and then swaps it
        /// in. Every Contains check against it therefore upper-cases the company id first.
        /// </summary>
        private List<string> _companiesList;
        /// <summary>
        /// Guards the first-time company load in Logon, so only one logon runs CompanyLoad while
        /// the list is still null.
        /// </summary>
        private static readonly object _companyLock = new object();

        /// <summary>
        /// Skips all the configuration, cache and label loading done by the other constructor, so
        /// ServerName and LoggingEnabled keep their default values.
        /// </summary>
        public AtlasServerService()
        {
        }

        /// <summary>
        /// Taken from /AtlasConfiguration/ServerName. Used to build _objectServer and the text of
        /// the server-unavailable error.
        /// </summary>
        private string ServerName { get; set; }
        /// <summary>
        /// Turns on the timestamped event-log trace that Logon writes at each stage. It stays false
        /// when the config cannot be loaded.
        /// </summary>
        private bool LoggingEnabled { get; set; }

        /// <summary>
        /// Startup runs in this order: logging flag, server cache restore, Config.xml (server and
        /// port), labels, then the licensing server. Labels are added after the cache restore, so
        /// the label files contribute to whatever cache was restored.
        /// </summary>
        public AtlasServerService(string serviceName, string portNumber) : base(serviceName, portNumber)
        {
            // A null config only leaves logging off; the rest of startup carries on.
            ServerConfig config = ServiceUtils.ConfigLoad(ServiceUtils.CurrentPath());

            if (config != null)
            {
                LoggingEnabled = config.LoggingEnabled;
            }

            // A relative name such as "MyService.cache", resolved by AtlasFile inside the
            // SharedData location.
            string cachePath = ServiceName + CACHE_FILE_EXTENSION;

            if (AtlasFile.FileExists(cachePath, AtlasFile.AtlasIOLocation.SharedData))
            {
                // A restore failure is written to the event log and swallowed, so a damaged or
                // unreadable cache file does not stop the service from being built.
                try
                {
                    using (AtlasFileStream atlasFileStream = AtlasFile.OpenStream(cachePath, FileMode.Open, FileAccess.Read, AtlasFile.AtlasIOLocation.SharedData))
                    {
                        ServerCache.RestoreInstanceFromStream(atlasFileStream);
                        atlasFileStream.Close();
                    }
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(String.Format("AtlasServerService: Failed to restore server cache for {0}", serviceName), EventLogEntryType.Error);
                    AtlasEventLog.Write(ex);
                }
            }

            // A host without an entry program (a test runner, IIS) has no entry assembly; the
            // application's base folder is taken then.
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            string serviceConfigFile = entryAssembly != null ? Path.GetDirectoryName(entryAssembly.Location) : AppDomain.CurrentDomain.BaseDirectory;

            XmlDocument serviceConfig = new XmlDocument();
            // A missing or malformed Config.xml throws out of the constructor, because this call
            // is not wrapped in a try block.
            serviceConfig.Load(Path.Combine(serviceConfigFile, SERVER_CONFIG_FILENAME));

            // The ServerName and Port nodes are required. If either is absent, SelectSingleNode
            // returns null and reading InnerText throws.
            ServerName = serviceConfig.SelectSingleNode("/AtlasConfiguration/ServerName").InnerText;
            // With ServerName "axsrv" and Port "2712", the value becomes "axsrv:2712".
            _objectServer = ServerName + ":" + serviceConfig.SelectSingleNode("/AtlasConfiguration/Port").InnerText;

            // load the labels
            XmlNode xnLabelNode = serviceConfig.SelectSingleNode("/AtlasConfiguration/LabelsLocation");
            // The try block catches only ArgumentException and its subclasses. These come from an
            // invalid path for DirectoryInfo, a label file name too short for Substring(5), or a
            // duplicate label key. Any of these ends label loading silently at that point, and
            // languages already added stay in the cache.
            try
            {
                // LabelsLocation is optional; without it no labels are loaded and nothing is
                // logged.
                if (xnLabelNode != null)
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(xnLabelNode.InnerText);
                    if (directoryInfo.Exists)
                    {
                        // Only *.ald files directly in that folder are read; subfolders are not
                        // searched.
                        FileInfo[] labelFiles = directoryInfo.GetFiles("*.ald");

                        if (!labelFiles.Length.Equals(0))
                        {
                            AtlasEventLog.Write(String.Format("AtlasServerService: {0} loading {1} label file(s) from directory '{2}'.", serviceName, labelFiles.Length, directoryInfo.FullName), EventLogEntryType.Information);

                            foreach (FileInfo labelFile in labelFiles)
                            {
                                // The language code is the part of the file name before the first
                                // dot, minus its first five characters, upper-cased. For
                                // "abcdeen-us.ald" the part is "abcdeen-us" and the language
                                // becomes "EN-US". This matches the upper-casing LabelSearch
                                // applies to its language argument.
                                string language = labelFile.Name.Split('.')[0].Substring(5).ToUpper();
                                Dictionary<string, string> labels = new Dictionary<string, string>();
                                foreach (string row in File.ReadAllLines(labelFile.FullName))
                                {
                                    // Only rows that start with "@" and contain a space count as
                                    // labels. The key runs up to the first space and the text is
                                    // the rest, trimmed. "@ABC12 Customer name " gives key
                                    // "@ABC12" and text "Customer name"; rows without a space are
                                    // skipped.
                                    if (row.StartsWith("@"))
                                    {
                                        if (!row.IndexOf(' ').Equals(-1))
                                        {
                                            string labelKey = row.Substring(0, row.IndexOf(' '));
                                            // Dictionary.Add throws ArgumentException when the
                                            // same key appears twice in one file, and the
                                            // surrounding catch then abandons the remaining files.
                                            labels.Add(labelKey, row.Substring(labelKey.Length + 1).Trim());
                                        }
                                    }
                                }
                                // Each file adds its own dictionary under its language.
                                // LabelSearch later reads these back by language.
                                ServerCache.Instance.AddLabels(language, labels);
                            }
                        }
                        else
                        {
                            AtlasEventLog.Write(String.Format("AtlasServerService: {0} no label files found in directory '{1}'.", serviceName, directoryInfo.FullName), EventLogEntryType.Error);
                        }
                    }
                    else
                    {
                        AtlasEventLog.Write(String.Format("AtlasServerService: {0} invalid LabelsLocation '{1}'. Directory not found.", serviceName, directoryInfo.FullName), EventLogEntryType.Error);
                    }
                }
            }
            catch (ArgumentException)
            {
                // ignore
            }

            //Load the licensing server
            XmlNode xnLicensingServer = serviceConfig.SelectSingleNode("/AtlasConfiguration/LicensingServer");
            // The LicensingServer node is optional, but when present it needs both the name and
            // the port attribute.
            if (xnLicensingServer != null)
            {
                string licensingServerName = xnLicensingServer.Attributes["name"].Value;
                string licensingServerPort = xnLicensingServer.Attributes["port"].Value;
                // Both values must be non-empty before either is assigned; otherwise the inherited
                // licensing settings are left as they were.
                if (!String.IsNullOrEmpty(licensingServerName) && !String.IsNullOrEmpty(licensingServerPort))
                {
                    LicensingServerName = licensingServerName;
                    LicensingServerPort = licensingServerPort;
                }
            }
        }

        /// <summary>
        /// Callers hold SessionsLock around this call. The cast requires the stored entry to be an
        /// AxServerSession, which is what Logon puts into Sessions.
        /// </summary>
        private Axapta GetAxaptaSession(Guid sessionId)
        {
            AxServerSession session = (AxServerSession)Sessions[sessionId];
            return session.AxObj;
        }

        /// <summary>
        /// Every AOT and lookup method follows the same pattern: take SessionsLock only to fetch
        /// the session's Axapta object, then make the slower AX call outside the lock so one
        /// session's work does not block lookups for the others.
        /// </summary>
        public override List<Aot> AotTableList(Guid sessionId)
        {
            Axapta axapta;
            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            return AotGenerator.AotFactory.AotTableList(axapta);
        }

        public override List<Aot> AotEnumList(Guid sessionId)
        {
            Axapta axapta;
            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            return AotGenerator.AotFactory.AotEnumList(axapta);
        }

        public override List<Aot> AotExtendedDataTypesList(Guid sessionId)
        {
            Axapta axapta;
            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            return AotGenerator.AotFactory.AotExtendedDataTypesList(axapta);
        }

        /// <summary>
        /// When refresh is true, the session is refreshed inside the lock before the table is read,
        /// and the flag is also passed on to the factory.
        /// </summary>
        public override Aot AotTable(Guid sessionId, string tableName, bool refresh)
        {
            Axapta axapta;
            Aot returnThis;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
                if (refresh)
                {
                    axapta.Refresh();
                }
            }

            returnThis = AotGenerator.AotFactory.AotTable(axapta, tableName, refresh);
            return returnThis;
        }

        public override Aot AotEnum(Guid sessionId, int enumId)
        {
            Axapta axapta;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            return AotGenerator.AotFactory.AotEnum(axapta, enumId);
        }

        public override Aot AotExtendedDataType(Guid sessionId, int edtId)
        {
            Axapta axapta;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            // Unlike the other AOT calls, the extended data type lookup also receives the data
            // platform reported by GetDataPlatform.
            return AotGenerator.AotFactory.AotExtendedDataType(axapta, edtId, GetDataPlatform());
        }

        /// <summary>
        /// Follows the same refresh rule as AotTable, applied to views.
        /// </summary>
        public override Aot AotView(Guid sessionId, string viewName, bool refresh)
        {
            Axapta axapta;
            Aot returnThis;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
                if (refresh)
                {
                    axapta.Refresh();
                }
            }

            returnThis = AotGenerator.AotFactory.AotView(axapta, viewName, refresh);
            return returnThis;
        }

        public override Aot AotMainTable(Guid sessionId, string tableName, string fieldName)
        {
            Axapta axapta;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }
            return AotGenerator.AotFactory.AotMainTable(axapta, tableName, fieldName);
        }

        public override List<Aot> AotDisplayMenuItemsList(Guid sessionId)
        {
            Axapta axapta;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            return AotGenerator.AotFactory.AotDisplayMenuItemsList(axapta);
        }

        public override Aot AotDisplayMenuItem(Guid sessionId, string menuItemName)
        {
            Axapta axapta;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            return AotGenerator.AotFactory.AotDisplayMenuItem(axapta, menuItemName);
        }

        public override List<Aot> AotOutputMenuItemsList(Guid sessionId)
        {
            Axapta axapta;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            return AotGenerator.AotFactory.AotOutputMenuItemsList(axapta);
        }

        public override Aot AotOutputMenuItem(Guid sessionId, string menuItemName)
        {
            Axapta axapta;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            return AotGenerator.AotFactory.AotOutputMenuItem(axapta, menuItemName);
        }

        public override List<Aot> AotActionMenuItemsList(Guid sessionId)
        {
            Axapta axapta;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            return AotGenerator.AotFactory.AotActionMenuItemsList(axapta);
        }

        public override Aot AotActionMenuItem(Guid sessionId, string menuItemName)
        {
            Axapta axapta;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            return AotGenerator.AotFactory.AotActionMenuItem(axapta, menuItemName);
        }

        /// <summary>
        /// Name-to-id conversions are delegated to ServerUtility using the session's Axapta object.
        /// </summary>
        public override int EnumNameToId(Guid sessionId, string enumName)
        {
            Axapta axapta;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            return ServerUtility.EnumName2Id(enumName, axapta);
        }

        public override int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName)
        {
            Axapta axapta;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            return ServerUtility.EnumValueNameToId(enumName, enumValueName, axapta);
        }

        public override int TypeNameToId(Guid sessionId, string typeName)
        {
            Axapta axapta;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            return ServerUtility.TypeNameToId(typeName, axapta);
        }

        /// <summary>
        /// A null or empty language falls back to the logged-on user's AX language. Any other
        /// language is upper-cased to match the keys the constructor stored. The search is a
        /// case-insensitive substring match on the label text, so "cust" matches "Customer name";
        /// an unknown language returns an empty dictionary.
        /// </summary>
        public override Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria)
        {
            Axapta axapta;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            // getting the names of the labels
            if (language == null || language.Equals(string.Empty))
                language = ServerUtility.GetUserLanguageCode(axapta);
            else
                language = language.ToUpper();

            Dictionary<string, string> allLabels = ServerCache.Instance.GetAllLabels(language);
            if (allLabels == null)
                return new Dictionary<string, string>();

            // ToDictionary builds a new dictionary, so the caller gets a filtered copy rather than
            // the cached label set.
            return allLabels.Where(l => (l.Value.IndexOf(searchCriteria, StringComparison.OrdinalIgnoreCase) >= 0)).ToDictionary(l => l.Key, l => l.Value);
        }

        /// <summary>
        /// Returns the ledger period codes with their from and to dates for one company. The query
        /// is built once per dataareaId, kept in ServerCache, and reused on later calls.
        /// </summary>
        public override QueryResult GetDateInterval(Guid sessionId, string dataareaId)
        {
            Axapta axapta;
            IQuery query;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            query = ServerCache.GetDateIntervalQuery(dataareaId);

            if (query == null)
            {
                #region Query Generation
                QueryImpl execQuery = new QueryImpl();
                execQuery.QueryType = QueryType.ExecutionQuery;

                DataSource dataSource = new DataSource(DataSourceType.Table, "LedgerPeriodCode");
                execQuery.AddDataSource(dataSource);

                // Reads the LedgerPeriodCode table through AotTable without refreshing, to take
                // the AX type and label of the Code and Txt fields. FromDate and ToDate get a
                // fixed "Date" type and fixed labels instead.
                Aot ledgerPeriodCode = AotTable(sessionId, "LedgerPeriodCode", false);

                FieldOutputField outputField = new FieldOutputField("Code", Aggregation.None, false, ledgerPeriodCode.Fields["Code"].Attributes["Type"], ledgerPeriodCode.Fields["Code"].Attributes["Label"], dataSource);
                // Rows come back ordered by Code.
                outputField.SortOrder = SortOrder.Ascending;
                dataSource.OutputFields.Add(outputField.Key, outputField);

                outputField = new FieldOutputField("Txt", Aggregation.None, false, ledgerPeriodCode.Fields["Txt"].Attributes["Type"], ledgerPeriodCode.Fields["Txt"].Attributes["Label"], dataSource);
                dataSource.OutputFields.Add(outputField.Key, outputField);

                outputField = new FieldOutputField("FromDate", Aggregation.None, false, "Date", "From Date", dataSource);
                // FromDate is read by calling the record method of that name rather than by
                // reading a table field.
                outputField.IsMethodCall = true;
                dataSource.OutputFields.Add(outputField.Key, outputField);

                outputField = new FieldOutputField("ToDate", Aggregation.None, false, "Date", "To Date", dataSource);
                dataSource.OutputFields.Add(outputField.Key, outputField);

                // The company is pinned on the query itself, so the cached query always targets
                // the dataareaId it was cached under.
                execQuery.Attributes[AtlasQueryAttributeName.DataAreaId] = dataareaId;
                // Disabling the QueryRun OPT_LOCKED flag allows showing table entries locked by other users.
                execQuery.Attributes[AtlasQueryAttributeName.QueryRunLockFlag] = bool.FalseString;
                // At this point outputField still refers to the ToDate field, so ToDate is also
                // marked as a method call like FromDate.
                outputField.IsMethodCall = true;

                // Field and table ids are filled in before the query is cached, so later cache
                // hits skip ResolveIDs.
                ServerUtility.ResolveIDs(execQuery, axapta);

                query = execQuery;
                ServerCache.AddDateIntervalQuery(dataareaId, execQuery);
                #endregion
            }

            // The false argument is the aggregation flag, which QueryGet sets from hasAggregation.
            // The result is extracted before both AX objects are disposed by the using blocks.
            using (AxaptaObject axQuery = AxaptaOperations.GetQuery(axapta, query, query.PrimaryDataSource, false))
            {
                using (AxaptaObject axQueryRun = axapta.CreateAxaptaObject("QueryRun", new object[] { axQuery }))
                {
                    return (QueryResult)QueryResultExtractor.GenerateQueryResult(axapta, axQueryRun, (Query)query, false);
                }
            }
        }

        /// <summary>
        /// Lists every company in the DataArea table with its id and isVirtual flag. CompanyLoad
        /// consumes this list.
        /// </summary>
        public QueryResult CompanyListGet(Guid sessionId)
        {
            Axapta axapta;

            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            QueryImpl command = new QueryImpl();
            command.QueryType = QueryType.Companies;

            DataSource dsPrimary = new DataSource(DataSourceType.Table, "DataArea");
            command.AddDataSource(dsPrimary);
            FieldOutputField outPut;

            outPut = new FieldOutputField("id", Aggregation.None, false, "String", "id", dsPrimary);
            dsPrimary.OutputFields.Add(outPut.Key, outPut);

            outPut = new FieldOutputField("isVirtual", Aggregation.None, false, "Integer", "isVirtual", dsPrimary);
            dsPrimary.OutputFields.Add(outPut.Key, outPut);

            // Ids must be resolved before GetQuery turns the description into an AX query object.
            ServerUtility.ResolveIDs(command, axapta);

            using (AxaptaObject queryObject = AxaptaOperations.GetQuery(axapta, command, command.PrimaryDataSource, false))
            {
                using (AxaptaObject queryRunObject = axapta.CreateAxaptaObject("QueryRun", new object[] { queryObject }))
                {
                    return (QueryResult)QueryResultExtractor.GenerateQueryResult(axapta, queryRunObject, command, false);
                }
            }
        }

        public override QueryResult GetDateIntervalWithNewSystemDate(Guid sessionId, string dataareaId, DateTime systemDate)
        {
            // The new system date stays set on the AX session after this call returns; it is not
            // restored.
            SetSystemDate(sessionId, systemDate);
            return GetDateInterval(sessionId, dataareaId);
        }

        /// <summary>
        /// With the AX2009 platform reported here, the DateTimeUtil branch is taken. Its result is
        /// parsed with the current culture and then converted with ToLocalTime, which treats an
        /// unspecified-kind value as UTC.
        /// </summary>
        public override DateTime GetSystemDate(Guid sessionId)
        {
            Axapta axapta;
            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }
            return GetDataPlatform().Equals(DataPlatform.AX2012) ?
                DateTime.Parse(axapta.CallStaticClassMethod("Atlas4SupportFunction", "getSystemDate").ToString())
                : DateTime.Parse(axapta.CallStaticClassMethod("DateTimeUtil", "getSystemDateTime").ToString()).ToLocalTime();
        }

        /// <summary>
        /// This is the inverse of GetSystemDate: on the DateTimeUtil branch, the local time is
        /// converted to UTC before it is sent. In a UTC+2 zone, 10:00 local is stored as 08:00, and
        /// GetSystemDate turns it back into 10:00.
        /// </summary>
        public override void SetSystemDate(Guid sessionId, DateTime systemDate)
        {
            Axapta axapta;
            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }
            if (GetDataPlatform().Equals(DataPlatform.AX2012))
            {
                axapta.CallStaticClassMethod("Atlas4SupportFunction", "setSystemDate", systemDate);
            }
            else
                axapta.CallStaticClassMethod("DateTimeUtil", "setSystemDateTime", systemDate.ToUniversalTime());
        }

        /// <summary>
        /// Logon runs in this order: AX logon, reading the user id from AX, registering the session
        /// (and its licence entry) under SessionsLock, reading the user language, then loading the
        /// company list once under _companyLock. A returned Session is built only when every step
        /// succeeds.
        /// </summary>
        public override Session Logon(string machineUserName, string userName, string domain, bool isNamedUser, string password, Guid clientSessionId)
        {
            if (LoggingEnabled)
                AtlasEventLog.Write(String.Format("{0} Start Logon: Logon As {1}\\{2}, ClientSessionId {3}",
                    DateTime.Now.ToString("dd-MM-yyyy HH:mm"), domain, userName, clientSessionId));

            // The session is created before the try block so that each catch can pass it to
            // RemoveUserFromLicensingServer.
            AxServerSession session = new AxServerSession(machineUserName, userName, domain, clientSessionId);

            try
            {
                NetworkCredential credentials = new NetworkCredential(session.Username, password, session.Domain);

                if (LoggingEnabled)
                    AtlasEventLog.Write(String.Format("{0} Start AxLogon: Logon As {1}\\{2}, ClientSessionId {3}",
                        DateTime.Now.ToString("dd-MM-yyyy HH:mm"), session.Domain, session.Username, clientSessionId));
                // Opens the AX connection as the given Windows user against the AOS address read
                // from Config.xml.
                session.AxObj.LogonAs(session.Username, session.Domain, credentials, null, null, _objectServer, null);
                if (LoggingEnabled)
                    AtlasEventLog.Write(String.Format("{0} End AxLogon: Logon As {1}\\{2}, ClientSessionId {3}",
                        DateTime.Now.ToString("dd-MM-yyyy HH:mm"), session.Domain, session.Username, clientSessionId));

                // xUserInfo.find returns the logged-on user's record. Its Id field becomes the
                // session's UserId, which later calls pass to the company rules in
                // PreprocessQuery.
                AxaptaRecord axaptaRecord = session.AxObj.CallStaticClassMethod("xUserInfo", "find") as AxaptaRecord;
                session.UserId = axaptaRecord.get_Field("Id").ToString();

                lock (SessionsLock) // this lock protects whatever updates the sessions. if sessions collection is updated, it should be in this lock
                {
                    if (LoggingEnabled)
                        AtlasEventLog.Write(String.Format("{0} Start SessionLock: Logon As {1}\\{2}, ClientSessionId {3}",
                            DateTime.Now.ToString("dd-MM-yyyy HH:mm"), session.Domain, session.Username, clientSessionId));
                    // The indexer assignment replaces any entry with the same server session id
                    // instead of throwing.
                    this.Sessions[session.Id] = session;
                    if (IsServerBasedLicensing())
                    {
                        // When server-based licensing is on, one client session id maps to one
                        // server session. An earlier server session with the same client id is
                        // logged off first. This works while SessionsLock is held because C# locks
                        // are re-entrant for the same thread.
                        if (this.SessionsByClientSessionId.ContainsKey(session.ClientSessionId))
                        {
                            AtlasEventLog.Write(String.Format("Server session contains duplicate users. Logging {0} off from {1}.", userName, _objectServer), EventLogEntryType.Information);
                            Logoff(this.SessionsByClientSessionId[session.ClientSessionId].ServerSessionId);
                        }
                        this.SessionsByClientSessionId.Add(session.ClientSessionId, session.GenerateLicenseSession());
                    }

                    Axapta axapta = session.AxObj;
                    // The user's AX language is stored on the session while the lock is still
                    // held.
                    session.Language = ServerUtility.GetUserLanguageCode(axapta);
                    if (LoggingEnabled)
                        AtlasEventLog.Write(String.Format("{0} End SessionLock: Logon As {1}\\{2}, ClientSessionId {3}",
                            DateTime.Now.ToString("dd-MM-yyyy HH:mm"), session.Domain, session.Username, clientSessionId));
                }

                // Only the first logon while the list is null loads the companies, and it runs
                // that query through the session that just logged on.
                lock (_companyLock)
                {
                    if (LoggingEnabled)
                        AtlasEventLog.Write(String.Format("{0} Start CompanyLock: Logon As {1}\\{2}, ClientSessionId {3}",
                            DateTime.Now.ToString("dd-MM-yyyy HH:mm"), session.Domain, session.Username, clientSessionId));
                    if (_companiesList == null)
                    {
                        CompanyLoad(session.Id);
                    }
                    if (LoggingEnabled)
                        AtlasEventLog.Write(String.Format("{0} End CompanyLock: Logon As {1}\\{2}, ClientSessionId {3}",
                            DateTime.Now.ToString("dd-MM-yyyy HH:mm"), session.Domain, session.Username, clientSessionId));
                }
                if (LoggingEnabled)
                    AtlasEventLog.Write(String.Format("{0} End Logon: Logon As {1}\\{2}, ClientSessionId {3}",
                        DateTime.Now.ToString("dd-MM-yyyy HH:mm"), domain, userName, clientSessionId));
            }
            catch (LogonSystemChangedException ex)
            {
                if (LoggingEnabled)
                    AtlasEventLog.Write(String.Format("{0} LogonSystemChangedException: Logon As {1}\\{2}, ClientSessionId {3}",
                        DateTime.Now.ToString("dd-MM-yyyy HH:mm"), domain, userName, clientSessionId));
                RemoveUserFromLicensingServer(session);
                LoginFailedException lfe = new LoginFailedException(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(lfe), new FaultReason(lfe.Message));
            }
            catch (LogonFailedException ex)
            {
                if (LoggingEnabled)
                    AtlasEventLog.Write(String.Format("{0} LogonFailedException: Logon As {1}\\{2}, ClientSessionId {3}",
                        DateTime.Now.ToString("dd-MM-yyyy HH:mm"), domain, userName, clientSessionId));
                RemoveUserFromLicensingServer(session);
                LoginFailedException lfe = new LoginFailedException(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(lfe), new FaultReason(lfe.Message));
            }
            catch (ArgumentException ex)
            {
                RemoveUserFromLicensingServer(session);
                LoginFailedException lfe = new LoginFailedException(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(lfe), new FaultReason(lfe.Message));
            }
            catch (ServerUnavailableException ex)
            {
                RemoveUserFromLicensingServer(session);
                // For an unreachable AOS, the message carries the service name, server, port and
                // platform so the client can see which endpoint failed.
                LoginFailedException lfe = new LoginFailedException(String.Format("Service: {0}\n\rServer:  {1}\n\rPort: {2}\n\rType: {3}\n\r", ServiceName, ServerName, PortNumber, Version()), ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(lfe), new FaultReason(lfe.Message));
            }

            // The client-facing session is built with the culture of the thread that served the
            // logon.
            return session.GenerateClientSession(System.Threading.Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Rebuilds the company list from the session's DataArea query and leaves out virtual
        /// companies. The new list replaces _companiesList only after it is complete.
        /// </summary>
        private void CompanyLoad(Guid session)
        {
            List<string> companiesList = new List<string>();
            QueryResult companiesResult = CompanyListGet(session);
            companiesResult.InitReader();
            while (companiesResult.Read())
            {
                // Values are read by the keys the result assigns to the DataArea fields. isVirtual
                // arrives as an integer, so Convert.ToBoolean treats 0 as false and any other
                // value as true.
                if (!Convert.ToBoolean(companiesResult.GetValue("Table.DataArea.isVirtual")))
                {
                    companiesList.Add(companiesResult.GetValue("Table.DataArea.id").ToString().ToUpper());
                }
            }
            _companiesList = companiesList;
        }

        /// <summary>
        /// The AX logoff runs first, and Dispose runs even if that logoff throws. base.Logoff runs
        /// in every case, even when the session lookup itself fails.
        /// </summary>
        public override void Logoff(Guid sessionId)
        {
            try
            {
                lock (SessionsLock)
                {
                    try
                    {
                        GetAxaptaSession(sessionId).Logoff();
                    }
                    finally
                    {
                        GetAxaptaSession(sessionId).Dispose();
                    }
                }
            }
            finally
            {
                base.Logoff(sessionId);
            }
        }

        /// <summary>
        /// Prepares for shutdown: logs every AX session off, saves the cache file, then tells the
        /// licensing server to drop every client that was connected. Each step's failures are
        /// logged rather than thrown, except the cache write.
        /// </summary>
        public override void SaveServerCache()
        {
            List<Guid> clientIdList = new List<Guid>();
            // Logoff all connections
            lock (SessionsLock)
            {
                // A failure on one session is logged and the loop moves on. The sessions stay in
                // the Sessions map, because this loop does not remove them.
                foreach (ServerSession serverSession in Sessions.Values)
                {
                    try
                    {
                        // The client id is recorded before the AX calls, so a session whose logoff
                        // fails is still sent to the licensing server below.
                        clientIdList.Add(serverSession.ClientSessionId);
                        GetAxaptaSession(serverSession.Id).Logoff();
                        GetAxaptaSession(serverSession.Id).Dispose();
                    }
                    catch (Exception ex)
                    {
                        AtlasEventLog.Write(ex);
                    }
                }
            }

            // FileMode.Create replaces any earlier cache file. The constructor reads this file
            // back on the next start.
            using (AtlasFileStream atlasFileStream = AtlasFile.OpenStream(ServiceName + CACHE_FILE_EXTENSION, FileMode.Create, FileAccess.Write, AtlasFile.AtlasIOLocation.SharedData))
            {
                ServerCache.SaveInstanceToStream(atlasFileStream);
                atlasFileStream.Close();
            }

            //Remove users from licensing server
            if (IsServerBasedLicensing())
            {
                ServerLicensingResilientProxy proxy = null;
                try
                {
                    // The proxy is closed on both paths. When its constructor throws, proxy stays
                    // null and proxy?.Instance passes null to CloseProxy.
                    proxy = new ServerLicensingResilientProxy(this, LicensingServerName, LicensingServerPort);
                    proxy.RemoveUsers(clientIdList);
                    ResilientProxy.CloseProxy(proxy.Instance);
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(ex);
                    ResilientProxy.CloseProxy(proxy?.Instance);
                }
            }
        }

        /// <summary>
        /// Returns the value of Version(), which is AX2009 in this class. Every AX2012 branch in
        /// this class depends on this value.
        /// </summary>
        public override DataPlatform GetDataPlatform()
        {
            return Version();
        }


        internal static DataPlatform Version()
        {
            return DataPlatform.AX2009;
        }

        /// <summary>
        /// Applies the two company rules for the given user and the session's default company, each
        /// only when IsApplyRule accepts the query. It is called only when DataPlatformAx2012
        /// reports the AX2012 platform.
        /// </summary>
        private void PreprocessQuery(Query query, string userId, Guid sessionId)
        {
            string companyId = CompanyDefaultGet(sessionId);
            GenJrnAccountCompanyRule genJrnAccountCompanyRule = new GenJrnAccountCompanyRule(userId, companyId);
            genJrnAccountCompanyRule.UserId = userId;
            DimFocusBalanceCompanyRule dimFocusBalanceCompanyRule = new DimFocusBalanceCompanyRule(userId, companyId);
            dimFocusBalanceCompanyRule.UserId = userId;

            if (genJrnAccountCompanyRule.IsApplyRule(query))
                genJrnAccountCompanyRule.ApplyRule(query);
            if (dimFocusBalanceCompanyRule.IsApplyRule(query))
                dimFocusBalanceCompanyRule.ApplyRule(query);
        }

        #region Overrides
        /// <summary>
        /// Returns the query's balance for the session. It returns 0 when the session is flagged
        /// Invalid, when the requested company is unknown, or when read access is denied.
        /// </summary>
        public override double Balance(Guid sessionId, Query query)
        {
            double returnThis = 0;

            AxServerSession axSession = (AxServerSession)Sessions[sessionId];
            Axapta axapta;
            string userId;
            bool invalid;
            lock (SessionsLock)
            {
                axapta = axSession.AxObj;
                userId = axSession.UserId;
                invalid = axSession.Invalid;
            }

            if (!invalid)
            {
                bool canRead = true;
                if (AtlasCommon.AtlasCommon.DataPlatformAx2012(GetDataPlatform()))
                    PreprocessQuery(query, userId, sessionId);
                // Joining fields are added before ResolveIDs, so the fields added here also get
                // their ids resolved.
                ServerUtility.AddJoiningFieldsToQuery(axapta, query);
                ServerUtility.ResolveIDs(query, axapta);

                bool isCompanyChanged = false;
                string companyId = CompanyDefaultGet(sessionId);
                string previousCompanyId = null;
                // Company switching and the CanRead check happen only on AX2012. On AX2009 any
                // requested DataAreaId is left as it is, and a query without one gets the default
                // company.
                bool supportMultipleCompany = GetDataPlatform().Equals(DataPlatform.AX2012);

                if (query.Attributes.ContainsKey(AtlasQueryAttributeName.DataAreaId) && !query.Attributes[AtlasQueryAttributeName.DataAreaId].Length.Equals(0))
                {
                    // The comparison ignores case, so "dat" and "DAT" count as the same company
                    // and no switch is made.
                    if ((!supportMultipleCompany) || (companyId.Equals(query.Attributes[AtlasQueryAttributeName.DataAreaId], StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // just assume it's the same
                    }
                    else if (_companiesList.Contains(query.Attributes[AtlasQueryAttributeName.DataAreaId].ToUpper()))
                    {
                        using (AxaptaObject applicationClass = axapta.GetObject("Appl"))
                        {
                            previousCompanyId = companyId;
                            companyId = query.Attributes[AtlasQueryAttributeName.DataAreaId];
                            // The session's default company is switched for this one query. The
                            // previous id is kept so the block at the end can switch it back.
                            applicationClass.Call("setDefaultCompany", companyId);
                            isCompanyChanged = true;
                        }
                    }
                    else
                    {
                        // Company not loaded yet. Reload companies
                        CompanyLoad(sessionId);

                        if (_companiesList.Contains(query.Attributes[AtlasQueryAttributeName.DataAreaId].ToUpper()))
                        {
                            using (AxaptaObject applicationClass = axapta.GetObject("Appl"))
                            {
                                previousCompanyId = companyId;
                                companyId = query.Attributes[AtlasQueryAttributeName.DataAreaId];
                                applicationClass.Call("setDefaultCompany", companyId);
                                isCompanyChanged = true;
                            }
                        }
                        else
                            canRead = false;
                    }
                }
                else if (!supportMultipleCompany)
                {
                    query.Attributes[AtlasQueryAttributeName.DataAreaId] = companyId;
                }

                // The read check runs only when multiple companies are supported. The canRead flag
                // then decides whether the AX query runs at all.
                if (!supportMultipleCompany || AxaptaSecurity.CanRead(axapta, axSession, companyId, query.PrimaryDataSource.Id))
                    if (canRead)
                    {
                        using (AxaptaObject axQuery = AxaptaOperations.GetQueryBalance(axapta, query))
                        {
                            using (AxaptaObject axQueryRun = axapta.CreateAxaptaObject("QueryRun", new object[] { axQuery }))
                            {
                                returnThis = BuildQueryRunBalanceResult(axQueryRun, query);
                            }
                        }
                    }

                // Restores the company that was active before the switch made above.
                if (isCompanyChanged)
                {
                    using (AxaptaObject applicationClass = axapta.GetObject("Appl"))
                        applicationClass.Call("setDefaultCompany", previousCompanyId);
                }
            }

            return returnThis;
        }

        /// <summary>
        /// Skips null or empty ids and ids already seen, so the result has one entry per distinct
        /// label id. The language is resolved once, and each label is fetched through
        /// GetLabelByLanguage.
        /// </summary>
        public override Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier, string language)
        {
            Axapta axapta;
            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            Dictionary<string, string> returnThis = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(language))
                language = ServerUtility.GetUserLanguageCode(axapta);

            foreach (string lId in labelIdentifier)
            {
                if (!string.IsNullOrEmpty(lId) && !returnThis.ContainsKey(lId))
                    returnThis.Add(lId, GetLabelByLanguage(sessionId, lId, language));
            }

            return returnThis;
        }

        public override string GetDefaultLanguageCode(Guid sessionId)
        {
            Axapta axapta;
            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }
            return ServerUtility.GetUserLanguageCode(axapta);
        }

        public override string CompanyDefaultGet(Guid sessionId)
        {
            Axapta axapta;
            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            return ServerUtility.CompanyDefaultGet(axapta);
        }

        /// <summary>
        /// Steps: reject an Invalid session, apply the AX2012 company rules, resolve ids, switch
        /// company when needed, check read access, run the query, optionally round and consolidate
        /// aggregated rows, then sort, post-process and restore the company.
        /// </summary>
        public override QueryResult QueryGet(Guid sessionId, Query query)
        {
            AxServerSession axSession;
            Axapta axapta;
            string userId;
            bool valid;
            lock (SessionsLock)
            {
                axSession = (AxServerSession)Sessions[sessionId];
                axapta = axSession.AxObj;
                userId = axSession.UserId;
                // The local named valid holds the session's Invalid flag; when that flag is true,
                // the call ends with a fault.
                valid = axSession.Invalid;
            }

            if (valid)
            {
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(new Exception(INVALID_SESSION_MSG)),
                    new FaultReason(INVALID_SESSION_MSG));
            }

            if (AtlasCommon.AtlasCommon.DataPlatformAx2012(GetDataPlatform()))
                PreprocessQuery(query, userId, sessionId);

            bool canRead = true;
            ServerUtility.AddJoiningFieldsToQuery(axapta, query);
            ServerUtility.ResolveIDs(query, axapta);

            bool isCompanyChanged = false;
            string companyId = CompanyDefaultGet(sessionId);
            string previousCompanyId = null;
            bool supportMultipleCompany = GetDataPlatform().Equals(DataPlatform.AX2012);

            if (query.Attributes.ContainsKey(AtlasQueryAttributeName.DataAreaId) && !query.Attributes[AtlasQueryAttributeName.DataAreaId].Length.Equals(0))
            {
                // Cross-company queries and queries for the current company run without switching,
                // so a cross-company query keeps the session's own company.
                if ((query.IsCrossCompany(GetDataPlatform())) || (companyId.Equals(query.Attributes[AtlasQueryAttributeName.DataAreaId], StringComparison.InvariantCultureIgnoreCase)))
                {
                    // just assume it's the same
                }
                else if (_companiesList.Contains(query.Attributes[AtlasQueryAttributeName.DataAreaId].ToUpper()))
                {
                    using (AxaptaObject applicationClass = axapta.GetObject("Appl"))
                    {
                        previousCompanyId = companyId;
                        companyId = query.Attributes[AtlasQueryAttributeName.DataAreaId];
                        applicationClass.Call("setDefaultCompany", companyId);
                        isCompanyChanged = true;
                    }
                }
                else
                {
                    // Company not loaded yet. Reload companies
                    CompanyLoad(sessionId);

                    if (_companiesList.Contains(query.Attributes[AtlasQueryAttributeName.DataAreaId].ToUpper()))
                    {
                        using (AxaptaObject applicationClass = axapta.GetObject("Appl"))
                        {
                            previousCompanyId = companyId;
                            companyId = query.Attributes[AtlasQueryAttributeName.DataAreaId];
                            applicationClass.Call("setDefaultCompany", companyId);
                            isCompanyChanged = true;
                        }
                    }
                    else
                        canRead = false;
                }
            }
            else
                if (query.IsCrossCompany(GetDataPlatform()))
                {
                    query.Attributes[AtlasQueryAttributeName.DataAreaId] = companyId;
                }

            IQueryResult queryResult;
            // When access is denied, or the company could not be found, an empty result for the
            // query is returned instead of a fault.
            if (!supportMultipleCompany || AxaptaSecurity.CanRead(axapta, axSession, companyId, query.PrimaryDataSource.Id))
            {
                // The aggregation flag controls both how GetQuery builds the AX query and how the
                // extractor reads the rows.
                bool hasAggregation = query.hasAggregation();
                queryResult = new QueryResultImpl(query);

                if (canRead)
                {
                    using (AxaptaObject axQuery = AxaptaOperations.GetQuery(axapta, query, query.PrimaryDataSource, hasAggregation))
                    {
                        using (AxaptaObject axQueryRun = axapta.CreateAxaptaObject("QueryRun", new object[] { axQuery }))
                        {
                            queryResult = QueryResultExtractor.GenerateQueryResult(axapta, axQueryRun, query, hasAggregation);
                        }
                    }
                }

                // Rows are consolidated only for aggregated queries, and only when
                // ProcessDataGrouping reports that some field needed rounding.
                if (hasAggregation && ProcessDataGrouping(queryResult, query, sessionId))
                {
                    queryResult = ConsolidateSummaryResult(query, queryResult);
                }
                // Sorting and post-processing run on every result, including an empty one.
                queryResult.Sort();
                QueryResultExtractor.PostProcessQueryResult(query, queryResult);
            }
            else
            {
                queryResult = new QueryResultImpl(query);
            }

            if (isCompanyChanged)
            {
                using (AxaptaObject applicationClass = axapta.GetObject("Appl"))
                    applicationClass.Call("setDefaultCompany", previousCompanyId);
            }

            return (QueryResult)queryResult;
        }

        /// <summary>
        /// Uploads a batch of query results and returns one TransactionLog per processed item. The
        /// company and the DelayedCommit setting come from the first item only. In delayed mode,
        /// all items share one AX transaction that is committed only when no item logged an error.
        /// </summary>
        public override List<TransactionLog> UploadData(Guid sessionId, List<QueryResult> dataList)
        {
            AxServerSession axSession;
            Axapta axapta;
            bool valid;
            lock (SessionsLock)
            {
                axSession = (AxServerSession)Sessions[sessionId];
                axapta = axSession.AxObj;
                valid = axSession.Invalid;
            }

            if (valid)
            {
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(new Exception(INVALID_SESSION_MSG)),
                    new FaultReason(INVALID_SESSION_MSG));
            }

            bool canUpload = true;
            bool isCompanyChanged = false;
            string companyId = CompanyDefaultGet(sessionId);
            string previousCompanyId = null;

            List<TransactionLog> transactionLogList = new List<TransactionLog>();

            string newCompanyId;
            // The switch happens only when the first item names a non-empty company that differs,
            // ignoring case, from the default. Every item in the batch is then written under that
            // one company.
            if (dataList[0].Query.Attributes.TryGetValue(AtlasQueryAttributeName.DataAreaId, out newCompanyId) && !newCompanyId.Equals(string.Empty) && !companyId.Equals(newCompanyId, StringComparison.InvariantCultureIgnoreCase))
            {
                if (_companiesList.Contains(newCompanyId.ToUpper()))
                {
                    using (AxaptaObject applicationClass = axapta.GetObject("Appl"))
                    {
                        previousCompanyId = companyId;
                        companyId = newCompanyId;
                        applicationClass.Call("setDefaultCompany", companyId);
                        isCompanyChanged = true;
                    }
                }
                else
                {
                    // Company not loaded yet. Reload companies
                    CompanyLoad(sessionId);

                    if (_companiesList.Contains(dataList[0].Query.Attributes[AtlasQueryAttributeName.DataAreaId].ToUpper()))
                    {
                        using (AxaptaObject applicationClass = axapta.GetObject("Appl"))
                        {
                            previousCompanyId = companyId;
                            companyId = dataList[0].Query.Attributes[AtlasQueryAttributeName.DataAreaId];
                            applicationClass.Call("setDefaultCompany", companyId);
                            isCompanyChanged = true;
                        }
                    }
                    else
                    {
                        // An unknown company produces a single log entry with an error at index 0,
                        // and nothing in the batch is uploaded.
                        TransactionLog companyTransaction = new TransactionLog();
                        companyTransaction.AddErrorMessage(0, String.Format("Company {0} is invalid", dataList[0].Query.Attributes[AtlasQueryAttributeName.DataAreaId]));
                        transactionLogList.Add(companyTransaction);
                        canUpload = false;
                    }
                }
            }


            if (canUpload)
            {
                bool isDelayCommit = false;
                // bool.Parse accepts only "True" or "False" in any letter case; any other value
                // throws before the transaction is opened.
                if (dataList[0].Query.Attributes.ContainsKey(AtlasQueryAttributeName.DelayedCommit))
                {
                    isDelayCommit = bool.Parse(dataList[0].Query.Attributes[AtlasQueryAttributeName.DelayedCommit]);
                }

                if (isDelayCommit)
                {
                    // In delayed mode, every item of the batch runs inside this one AX
                    // transaction.
                    axapta.TTSBegin();
                }

                // Holds the header record inserted by an InsertDynamic item. Later
                // InsertDynamicDetail items take defaults from it, the post-upload methods use it,
                // and the finally block disposes it.
                AxaptaRecord ax = null;
                try
                {
                    try
                    {
                        foreach (QueryResult queryResult in dataList)
                        {
                            // Resolve the IDs from the query
                            ServerUtility.ResolveIDs(queryResult.Query, axapta);

                            TransactionLog transactionLog = new TransactionLog();

                            int primarySourceId = queryResult.Query.PrimaryDataSource.Id;
                            switch (queryResult.Query.QueryType)
                            {
                                case QueryType.Insert:

                                    // Each query type checks one right: the insert-type cases and
                                    // UpdateAndInsert use CanInsert, Delete and DeleteAndInsert
                                    // use CanReplace, and Update uses CanUpdate. A refused check
                                    // writes an error to that item's log and moves on.
                                    if (AxaptaSecurity.CanInsert(axapta, axSession, companyId, primarySourceId))
                                    {
                                        UploadUtility.EvaluateNumberSequenceGeneration(axapta, queryResult, isDelayCommit);
                                        AxaptaOperations.InsertRecord(axapta, queryResult, transactionLog, isDelayCommit);
                                    }
                                    else
                                        transactionLog.AddErrorMessage(0, "Insufficient access rights to perform the operation.");

                                    break;

                                case QueryType.InsertDynamic:

                                    if (AxaptaSecurity.CanInsert(axapta, axSession, companyId, primarySourceId))
                                    {
                                        UploadUtility.EvaluateNumberSequenceGeneration(axapta, queryResult, isDelayCommit);
                                        var updatedAxaptaRecords = AxaptaOperations.InsertRecord(axapta, queryResult, transactionLog,
                                                isDelayCommit);

                                        // Temporarily save header record here.
                                        if (transactionLog.ErrorMessages.Count == 0)
                                        {
                                            // The header is taken only when the insert logged no
                                            // errors. It is the first record returned under the
                                            // primary data source key.
                                            ax = updatedAxaptaRecords[queryResult.Query.PrimaryDataSource.Key].First();
                                        }
                                    }
                                    else
                                        transactionLog.AddErrorMessage(0, "Insufficient access rights to perform the operation.");

                                    break;

                                case QueryType.InsertDynamicDetail:

                                    if (AxaptaSecurity.CanInsert(axapta, axSession, companyId, primarySourceId))
                                    {
                                        // Default values for detail rows are filled from the
                                        // header record and the first item's primary data source.
                                        // This assumes the batch opened with the InsertDynamic
                                        // header; otherwise ax is still null here.
                                        UploadUtility.ResolveDefaultFromParentValues(axapta, queryResult.Query.PrimaryDataSource, dataList[0].Query.PrimaryDataSource, ax, queryResult, true);
                                        UploadUtility.EvaluateNumberSequenceGeneration(axapta, queryResult, isDelayCommit);
                                        AxaptaOperations.InsertRecord(axapta, queryResult, transactionLog, isDelayCommit);
                                    }
                                    else
                                        transactionLog.AddErrorMessage(0, "Insufficient access rights to perform the operation.");

                                    break;

                                case QueryType.Delete:

                                    if (AxaptaSecurity.CanReplace(axapta, axSession, companyId, primarySourceId))
                                    {
                                        try
                                        {
                                            // The faster delete is tried first; a Business
                                            // Connector error switches to DeleteRecordAccurate and
                                            // leaves two warnings in the log.
                                            AxaptaOperations.DeleteRecord(axapta, queryResult, transactionLog, isDelayCommit);
                                        }
                                        catch (BusinessConnectorException ex)
                                        {
                                            // Use a different delete method as the QueryRun.update() method has been known to cause an Xpp error. (e.g when deleting CustTrans records)
                                            transactionLog.AddWarningMessage(0, "Xpp exception. Using slower (but more accurate) deletion method.");
                                            transactionLog.AddWarningMessage(0, ex.StackTrace);

                                            // In delayed mode, the abort also discards every
                                            // earlier item's changes in this batch. A fresh
                                            // transaction is then opened for the retry, and when
                                            // earlier items exist the log records that they were
                                            // rolled back.
                                            if (isDelayCommit)
                                            {
                                                // The rollback is here because we need to prevent the previous failed update from affecting the next one
                                                axapta.TTSAbort();
                                                axapta.TTSBegin();
                                                if (transactionLogList.Count > 0)
                                                    transactionLog.AddErrorMessage(0, "Earlier records of the batch were rolled back after a connector error.");
                                            }
                                            AxaptaOperations.DeleteRecordAccurate(axapta, queryResult, transactionLog, isDelayCommit);
                                        }
                                    }
                                    else
                                        transactionLog.AddErrorMessage(0, "Insufficient access rights to perform the operation.");

                                    break;
                                case QueryType.DeleteAndInsert:

                                    if (AxaptaSecurity.CanReplace(axapta, axSession, companyId, primarySourceId))
                                    {
                                        UploadUtility.EvaluateNumberSequenceGeneration(axapta, queryResult, isDelayCommit);

                                        try
                                        {
                                            AxaptaOperations.DeleteRecord(axapta, queryResult, transactionLog, isDelayCommit);
                                        }
                                        catch (BusinessConnectorException ex)
                                        {
                                            // Use a different delete method as the QueryRun.update() method has been known to cause an Xpp error. (e.g when deleting CustTrans records)
                                            transactionLog.AddWarningMessage(0, "Xpp exception. Using slower (but more accurate) deletion method.");
                                            transactionLog.AddWarningMessage(0, ex.StackTrace);

                                            if (isDelayCommit)
                                            {
                                                // The rollback is here because we need to prevent the previous failed update from affecting the next one
                                                axapta.TTSAbort();
                                                axapta.TTSBegin();
                                                if (transactionLogList.Count > 0)
                                                    transactionLog.AddErrorMessage(0, "Earlier records of the batch were rolled back after a connector error.");
                                            }

                                            AxaptaOperations.DeleteRecordAccurate(axapta, queryResult, transactionLog, isDelayCommit);
                                        }
                                        // The insert half runs only when the delete half logged no
                                        // errors.
                                        if (transactionLog.ErrorMessages.Count == 0)
                                            AxaptaOperations.InsertRecord(axapta, queryResult, transactionLog, isDelayCommit);
                                    }
                                    else
                                        transactionLog.AddErrorMessage(0, "Insufficient access rights to perform the operation.");

                                    break;

                                case QueryType.Update:

                                    if (AxaptaSecurity.CanUpdate(axapta, axSession, companyId, primarySourceId))
                                    {
                                        UploadUtility.EvaluateNumberSequenceGeneration(axapta, queryResult, isDelayCommit);
                                        try
                                        {
                                            // The fourth argument is false here and true for
                                            // UpdateAndInsert. The last argument is false on the
                                            // first attempt and true on the retry after a
                                            // connector error.
                                            AxaptaOperations.UpdateRecord(axapta, queryResult, transactionLog, false, isDelayCommit, false);
                                        }
                                        catch (BusinessConnectorException ex)
                                        {
                                            // Use a different update method as the QueryRun.update() method has been known to cause an Xpp error.
                                            transactionLog.AddWarningMessage(0, "Xpp exception. Using slower (but more accurate) update method.");
                                            transactionLog.AddWarningMessage(0, ex.StackTrace);

                                            if (isDelayCommit)
                                            {
                                                // The rollback is here because we need to prevent the previous failed update from affecting the next one
                                                axapta.TTSAbort();
                                                axapta.TTSBegin();
                                                if (transactionLogList.Count > 0)
                                                    transactionLog.AddErrorMessage(0, "Earlier records of the batch were rolled back after a connector error.");
                                            }

                                            AxaptaOperations.UpdateRecord(axapta, queryResult, transactionLog, false, isDelayCommit, true);
                                        }
                                    }
                                    else
                                        transactionLog.AddErrorMessage(0, "Insufficient access rights to perform the operation.");

                                    break;

                                case QueryType.UpdateAndInsert:

                                    // UpdateAndInsert is gated on the insert right, not the update
                                    // right.
                                    if (AxaptaSecurity.CanInsert(axapta, axSession, companyId, primarySourceId))
                                    {
                                        UploadUtility.EvaluateNumberSequenceGeneration(axapta, queryResult, isDelayCommit);
                                        try
                                        {
                                            AxaptaOperations.UpdateRecord(axapta, queryResult, transactionLog, true, isDelayCommit, false);
                                        }
                                        catch (BusinessConnectorException ex)
                                        {
                                            // Use a different update method as the QueryRun.update() method has been known to cause an Xpp error.
                                            transactionLog.AddWarningMessage(0, "Xpp exception. Using slower (but more accurate) update method.");
                                            transactionLog.AddWarningMessage(0, ex.StackTrace);

                                            if (isDelayCommit)
                                            {
                                                // The rollback is here because we need to prevent the previous failed update from affecting the next one
                                                axapta.TTSAbort();
                                                axapta.TTSBegin();
                                                if (transactionLogList.Count > 0)
                                                    transactionLog.AddErrorMessage(0, "Earlier records of the batch were rolled back after a connector error.");
                                            }

                                            AxaptaOperations.UpdateRecord(axapta, queryResult, transactionLog, true, isDelayCommit, true);
                                        }
                                    }
                                    else
                                        transactionLog.AddErrorMessage(0, "Insufficient access rights to perform the operation.");
                                    break;
                                default:
                                    // Items with any other query type get an error in their log
                                    // and are not written.
                                    transactionLog.AddErrorMessage(0, "Query type not specified or is invalid for upload");
                                    break;
                            }

                            transactionLogList.Add(transactionLog);

                            // In delayed mode, the first item with an error stops the batch. Later
                            // items are not processed and get no log entry.
                            if (isDelayCommit && transactionLog.ErrorMessages.Count > 0)
                            {
                                break;
                            }
                        }

                        // Decrement the record counter when an error occurs during the COMMIT stage.
                        // This is not perfect as it just forces the count to zero.
                        if (isDelayCommit)
                        {
                            // Any logged error in delayed mode zeroes the record counts on every
                            // log and aborts the whole transaction. Otherwise the transaction is
                            // committed.
                            bool hasErrors = false;
                            foreach (TransactionLog transactionLog in transactionLogList)
                            {
                                if (transactionLog.ErrorMessages.Count > 0)
                                {
                                    hasErrors = true;
                                    break;
                                }
                            }

                            if (hasErrors)
                            {
                                foreach (TransactionLog transactionLog in transactionLogList)
                                {
                                    transactionLog.InsertedRecords = 0;
                                    transactionLog.UpdatedRecords = 0;
                                    transactionLog.DeletedRecords = 0;
                                }
                                axapta.TTSAbort();
                            }
                            else
                            {
                                axapta.TTSCommit();
                                //Retrieve the generated header record after the commit operation to get the generated ID
                                //Should always be done after the commit operation
                                if (ax != null && dataList[0].Query.QueryType == QueryType.InsertDynamic)
                                {
                                    transactionLogList[0].HeaderQueryResult = GenerateHeaderRecord(
                                        axapta, ax, dataList[0].Query);
                                }
                            }
                        }

                        // Post-upload methods run in both modes. The error method is chosen only
                        // for a delayed batch that logged errors; in immediate mode the success
                        // method runs even when some items failed.
                        RunPostUploadMethods(axapta, ax, dataList, transactionLogList, isDelayCommit && transactionLogList.Any(l => l.ErrorMessages.Count > 0));

                    }
                    catch (Exception)
                    {
                        // In delayed mode, an unexpected exception aborts the open transaction
                        // before it is rethrown. The company restore below is skipped on that
                        // path.
                        if (isDelayCommit)
                        {
                            axapta.TTSAbort();
                        }
                        throw;
                    }
                }
                finally
                {
                    if (ax != null)
                    {
                        ax.Dispose();
                    }
                }
            }
            // Restores the session's earlier default company after a switch made for this batch.
            if (isCompanyChanged)
            {
                using (AxaptaObject applicationClass = axapta.GetObject("Appl"))
                    applicationClass.Call("setDefaultCompany", previousCompanyId);
            }
            // bit of a hack. In Ax2012, we need to refresh to check if object is invalid when we call constructor for Axapta. Because refresh is an expensive server call, we only do this when platform is 2012
            if (GetDataPlatform().Equals(DataPlatform.AX2012))
                axapta.Refresh();

            return transactionLogList;
        }

        /// <summary>
        /// Runs a post-upload AX method only when the first item is an InsertDynamic query, a
        /// header record exists, its one-row result can be built, and the query names a
        /// PostMethodParameterField. That field's header value becomes the method's argument.
        /// </summary>
        private static void RunPostUploadMethods(Axapta ax, AxaptaRecord headerRecord, List<QueryResult> dataList, List<TransactionLog> logList, bool isFailed)
        {
            // Retrieve the Header QueryResult of the dataList
            QueryResult hqr = null;

            if (headerRecord != null)
            {
                try
                {
                    // A failure while rebuilding the header result is swallowed, and then no
                    // post-upload method runs.
                    hqr = GenerateHeaderRecord(ax, headerRecord, dataList[0].Query) as QueryResult;
                }
                catch
                {
                    hqr = null;
                }
            }

            if (dataList.Count > 0)
            {
                Query query = dataList[0].Query;
                string returnFieldName;
                string methodCalls;
                string methodCallsIfFailed;
                string methodParameter = null;

                if (query != null && query.QueryType == QueryType.InsertDynamic
                    && hqr != null && hqr.Count() > 0
                    && query.Attributes.TryGetValue(AtlasQueryAttributeName.PostMethodParameterField, out returnFieldName)
                   )
                {
                    query.Attributes.TryGetValue(AtlasQueryAttributeName.PostMethod, out methodCalls);
                    query.Attributes.TryGetValue(AtlasQueryAttributeName.PostErrorMethod, out methodCallsIfFailed);

                    try
                    {
                        hqr.InitReader();
                        if (hqr.Read())
                        {
                            // The parameter comes from the first row of the header result. A read
                            // error is written to the first log and leaves the parameter null, so
                            // no method runs.
                            methodParameter = hqr.GetStringValue(returnFieldName);
                        }
                    }
                    catch (Exception ex)
                    {
                        logList[0].AddErrorMessage(0, ex.Message);
                        methodParameter = null;
                    }
                    // Run Method if rule is favorable
                    if (!string.IsNullOrEmpty(methodParameter))
                    {
                        // Either attribute may be absent; its null value then reaches
                        // RunStaticAxMethod, which does nothing for a null or empty call.
                        string methodToRun = isFailed ? methodCallsIfFailed : methodCalls;

                        RunStaticAxMethod(ax, methodToRun, methodParameter, logList[0]);
                    }

                }

            }
        }

        /// <summary>
        /// A value of the form "Class.method", with exactly one dot, is called as a static class
        /// method with the parameter. Any other value is run as an AX job with the parameter passed
        /// through Args.parm. "MyClass.run" calls class MyClass, method run; "A.B.C" fails the
        /// pattern and is run as job "A.B.C". Errors are written to the log, not thrown.
        /// </summary>
        private static void RunStaticAxMethod(Axapta ax, string methodCall, string methodParameter, TransactionLog log)
        {
            try
            {
                Regex regex = new Regex(@"^(?<ClassName>[^\.]*)\.(?<MethodName>[^\.]*)$");

                if (!string.IsNullOrEmpty(methodCall))
                {
                    Match match = regex.Match(methodCall);

                    if (match.Success)
                    {
                        ax.CallStaticClassMethod(match.Groups["ClassName"].Value, match.Groups["MethodName"].Value, methodParameter);
                    }
                    else
                    {
                        // Need to run a job.
                        AxaptaObject axArgs = ax.CreateAxaptaObject("Args");
                        axArgs.Call("parm", methodParameter);
                        ax.CallJob(methodCall, axArgs);
                    }

                }


            }
            catch (Exception ex)
            {
                log.AddErrorMessage(0, String.Format("Failed to run post-upload method '{0}'('{1}'): {2}", methodCall, methodParameter, ex.Message));
            }
        }

        /// <summary>
        /// Builds a one-row result from a header record. Each primary output field is read either
        /// by calling the record method with that field's name or by reading the field by id. A
        /// value is added only when the row has nothing under that key yet.
        /// </summary>
        private static IQueryResult GenerateHeaderRecord(Axapta axapta, AxaptaRecord headerRecord, Query query)
        {
            IQueryResult queryResult = new QueryResultImpl(query);
            // Next starts the single row before any value is added to it.
            queryResult.Next();

            DataSource dataSource = query.PrimaryDataSource;

            foreach (FieldOutputField fieldOutputField in dataSource.OutputFields.Values)
            {
                string key = fieldOutputField.Key;

                object queryResultValue;
                if (fieldOutputField.IsMethodCall)
                {
                    queryResultValue = headerRecord.Call(fieldOutputField.Name);
                }
                else
                {
                    queryResultValue = headerRecord.get_Field(fieldOutputField.Id);
                }

                object result = queryResult.GetValue(key);
                if (result == null || result.Equals(string.Empty))
                {
                    if (!fieldOutputField.IsMethodCall)
                    {
                        // Enum fields read by id are converted through ResolveEnumValue; values
                        // returned by method calls are stored as returned.
                        queryResultValue = QueryResultExtractor.ResolveEnumValue(axapta, dataSource, fieldOutputField, queryResultValue);
                    }
                    queryResult.Add(key, queryResultValue);
                }
            }
            return queryResult;
        }

        /// <summary>
        /// For each primary output field, finds the lowest DataRounding among the columns that
        /// contain it. Fields with a rounding other than None are then rounded using ledger period
        /// data. The return value is true only when at least one field had a rounding other than
        /// None.
        /// </summary>
        private bool ProcessDataGrouping(IQueryResult queryResult, Query query, Guid sessionId)
        {
            DataRounding dataRounding = null;

            // Get the smallest DataRounding value for each field and round the field values to the smallest rounding value
            foreach (FieldOutputField fieldOutputField in query.PrimaryDataSource.OutputFields.Values)
            {
                Column.DataRoundingType smallestRounding = Column.DataRoundingType.None;
                foreach (Column column in query.Columns)
                {
                    foreach (Field field in column.Fields)
                    {
                        if (fieldOutputField.Key.Equals(field.Key))
                        {
                            // The search starts at None, and a column's rounding replaces the
                            // current one only when its enum value is lower, so the result is the
                            // lowest value among None and the matching columns.
                            if (column.DataRounding < smallestRounding)
                                smallestRounding = column.DataRounding;
                        }
                    }
                }
                if (!smallestRounding.Equals(Column.DataRoundingType.None))
                {
                    if (dataRounding == null)
                    {
                        // The period data is fetched only once per call, and only when some field
                        // needs rounding. It comes from a ledger query on the same data
                        // connection, run through QueryGet.
                        dataRounding = new DataRounding(new PeriodResult(QueryGet(sessionId, PeriodResult.LedgerQuery(query.DataConnection.Name, GetDataPlatform())), GetDataPlatform()));
                    }
                    queryResult = dataRounding.Round(queryResult, fieldOutputField.Key, smallestRounding);
                }

            }
            return dataRounding != null;
        }

        /// <summary>
        /// Merges rows that share the same values in their grouping fields. Sum and Average fields
        /// are added up and Average fields are then divided by the group's row count. Given rows
        /// (A, 10), (A, 20) and (B, 5) where the number is averaged, the result holds (A, 15) and
        /// (B, 5).
        /// </summary>
        private static IQueryResult ConsolidateSummaryResult(IQuery query, IQueryResult queryResult)
        {
            DataSource dataSource = query.PrimaryDataSource;

            // Get all the grouping fields
            List<string> groupingFields = new List<string>();
            foreach (Column column in query.Columns)
            {
                foreach (FieldOutputField field in column.Fields)
                {
                    // Grouping fields are the column fields whose aggregation is neither Average
                    // nor Sum, each counted once.
                    if (!groupingFields.Contains(field.Key) && !field.Aggregation.Equals(Aggregation.Average) && !field.Aggregation.Equals(Aggregation.Sum))
                    {
                        groupingFields.Add(field.Key);
                    }
                }
            }

            // objects to do summations with
            List<string> fieldsToBeSummarized = new List<string>();
            List<string> fieldsToBeAveraged = new List<string>();
            foreach (FieldOutputField oField in dataSource.OutputFields.Values)
            {
                if (oField.Aggregation.Equals(Aggregation.Average) || oField.Aggregation.Equals(Aggregation.Sum))
                {
                    fieldsToBeSummarized.Add(oField.Key);
                }
                if (oField.Aggregation.Equals(Aggregation.Average))
                {
                    fieldsToBeAveraged.Add(oField.Key);
                }
            }

            Dictionary<string, Dictionary<string, object>> queryResultList = new Dictionary<string, Dictionary<string, object>>();
            Dictionary<string, int> groupCounts = new Dictionary<string, int>();
            queryResult.InitReader();

            while (queryResult.Read())
            {
                // The group key joins the grouping values, each followed by ".", so account "4000"
                // and currency "EUR" give "4000.EUR.".
                StringBuilder keyBuilder = new StringBuilder();
                foreach (string key in groupingFields)
                {
                    keyBuilder.Append(queryResult.GetStringValue(key));
                    keyBuilder.Append(".");
                }

                string concatenatedKey = keyBuilder.ToString();

                if (queryResultList.ContainsKey(concatenatedKey))
                {
                    // Key exists, add to existing values
                    Dictionary<string, object> values = queryResultList[concatenatedKey];
                    groupCounts[concatenatedKey]++;

                    // objects to do summations with
                    foreach (String key in fieldsToBeSummarized)
                    {
                        object queryResultLine = values[key];
                        // The sum follows the type of the value already stored for the group. Only
                        // double, int and long are added up; other types keep the first row's
                        // value.
                        if (queryResultLine.GetType().Equals(typeof(double)))
                        {
                            values[key] = (double)queryResultLine + (double)queryResult.GetValue(key);
                        }
                        else if (queryResultLine.GetType().Equals(typeof(int)))
                        {
                            values[key] = (int)queryResultLine + (int)queryResult.GetValue(key);
                        }
                        else if (queryResultLine.GetType().Equals(typeof(long)))
                        {
                            values[key] = (long)queryResultLine + (long)queryResult.GetValue(key);
                        }
                    }
                }
                else
                {
                    // New key - Add to results queryResultList
                    Dictionary<string, object> result = new Dictionary<string, object>();

                    // The first row of a group is copied with all of its fields. Fields that are
                    // neither grouped nor summed keep that first row's values.
                    foreach (string resultKey in queryResult.FieldKeys)
                    {
                        result.Add(resultKey, queryResult.GetValue(resultKey));
                    }
                    queryResultList.Add(concatenatedKey, result);
                    groupCounts.Add(concatenatedKey, 1);
                }
            }

            foreach (KeyValuePair<string, Dictionary<string, object>> entry in queryResultList)
            {
                int count = groupCounts[entry.Key];
                // A group with a single row needs no averaging, so its values stay as stored.
                if (count <= 1)
                    continue;
                foreach (string key in fieldsToBeAveraged)
                {
                    object value = entry.Value[key];
                    if (value.GetType().Equals(typeof(double)))
                        entry.Value[key] = (double)value / count;
                    else if (value.GetType().Equals(typeof(int)))
                        entry.Value[key] = (int)value / count;
                    else if (value.GetType().Equals(typeof(long)))
                        entry.Value[key] = (long)value / count;
                }
            }

            // The rows come out in the order the groups were first seen; QueryGet sorts the result
            // afterwards.
            return new QueryResultImpl(queryResult.Query, queryResultList.Values);
        }

        /// <summary>
        /// Adds every descendant of the data source to the query depth-first, each parent before
        /// its own children. For A with children B (which has child C) and D, the order is B, C, D.
        /// Each added source is also recorded in the list.
        /// </summary>
        private static void AddAllDataSourceToQuery(DataSource dataSource, IQuery query, List<DataSource> dataSourceAddedList)
        {
            foreach (DataSource childDataSource in dataSource.ChildDataSources.Values)
            {
                query.AddDataSource(childDataSource);
                dataSourceAddedList.Add(childDataSource);
                AddAllDataSourceToQuery(childDataSource, query, dataSourceAddedList);
            }
        }

        public override String GetLabelByLanguage(Guid sessionId, String labelIdentifier, String language)
        {
            Axapta axapta;
            lock (SessionsLock)
            {
                axapta = GetAxaptaSession(sessionId);
            }

            // Labels here are read through ServerUtility from the AX session, not from the label
            // files cached at startup.
            return ServerUtility.GetLabel(axapta, labelIdentifier, language);
        }

        /// <summary>
        /// Reads every row of the balance query and records each aggregated numeric output field
        /// (Real, Integer or Int64) from every data source under its field name, with its sign
        /// flipped when Invert is set. With a single aggregated primary field, the last value read
        /// is returned. With more than one, the values are combined by a formula evaluated strictly
        /// left to right.
        /// </summary>
        private static double BuildQueryRunBalanceResult(AxaptaObject inQueryRun, IQuery query)
        {
            StringBuilder calculationBuilder = new StringBuilder();

            // A formula is needed only when the primary data source has more than one aggregated
            // output field.
            bool buildCalculationString = query.PrimaryDataSource.OutputFields.Values.Where(of => !of.Aggregation.Equals(Aggregation.None)).Count() > 1;

            double balance = 0;

            Dictionary<string, double> balanceDictionary = new Dictionary<string, double>();

            while ((bool)inQueryRun.Call("Next"))
            {
                // Get Output Fields from All DataSources
                // Only get FieldOutputFields that have an Aggregation (Sum/Average/Max/Min) and a numerical data type
                foreach (DataSource dataSource in query.DataSources)
                {
                    foreach (FieldOutputField fieldOutputField in dataSource.OutputFields.Values.Where(oField => !oField.Aggregation.Equals(Aggregation.None)).Where(oField => oField.Type.Equals("Real") || oField.Type.Equals("Integer") || oField.Type.Equals("Int64")))
                    {

                        // Get the Query Run Record of DataSource using DS-Key
                        using (AxaptaRecord axaptaRecord = (AxaptaRecord)inQueryRun.Call("get", dataSource.Id))
                        {
                            if (fieldOutputField.Type.Equals("Real") || fieldOutputField.Type.Equals("Integer") || fieldOutputField.Type.Equals("Int64"))
                            {
                                // A value that does not parse becomes 0 and is still stored under
                                // its name, but only parsed values are added to the default
                                // formula.
                                bool isNumeric = Double.TryParse(axaptaRecord.get_Field(fieldOutputField.Id).ToString(), out balance);
                                balance = balance * (fieldOutputField.Invert ? -1 : 1);
                                balanceDictionary.Add(fieldOutputField.Name, balance);

                                // If there are more than one columns,
                                if (buildCalculationString)
                                {
                                    if (isNumeric)
                                    {
                                        // The default formula adds the fields, building a string
                                        // such as "+SumA+SumB".
                                        calculationBuilder.AppendFormat("+{0}", fieldOutputField.Name);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Build and Run Calculation String
            if (buildCalculationString)
            {
                string calculation = calculationBuilder.ToString();
                if (!string.IsNullOrEmpty(calculation))
                {
                    // Dropping the leading "+" turns "+SumA+SumB" into "SumA+SumB".
                    calculation = calculation.Substring(1);

                    var calculationColumn = query.Columns.Find(col => col.ColumnType == AtlasCommon.ColumnType.CalculatedField);
                    if (calculationColumn != null)
                    {
                        // A calculated-field column overrides the default formula, with its spaces
                        // removed so the split below sees only names and operators.
                        calculation = calculationColumn.Calculation.Replace(" ", string.Empty);
                    }
                    // Get Operators
                    System.Text.RegularExpressions.Regex regex = new Regex(@"[-+*/]");
                    // The formula is split into field names and operators and evaluated left to
                    // right with no operator precedence. "A+B*C" with A=2, B=3 and C=4 gives
                    // (2+3)*4 = 20.
                    var strings = regex.Split(calculation);
                    var matches = regex.Matches(calculation);
                    var list = new List<string>();
                    foreach (Match m in matches)
                    {
                        list.Add(m.Value);
                    }

                    bool hasDataInBalanceDictionary = balanceDictionary.Count > 0;
                    // The formula runs only when there is exactly one more stored value than there
                    // are operators, such as three fields with two operators. Otherwise the last
                    // value read in the loop is returned.
                    bool hasBalanceDictionaryContainsAllParameters = balanceDictionary.Count - list.Count == 1;

                    if (hasDataInBalanceDictionary)
                    {
                        if (hasBalanceDictionaryContainsAllParameters)
                        {
                            balance = balanceDictionary[strings[0]];

                            for (int i = 1; i < strings.Length; i++)
                            {
                                switch (list[i - 1])
                                {
                                    case "+":
                                        balance += balanceDictionary[strings[i]];
                                        break;
                                    case "-":
                                        balance -= balanceDictionary[strings[i]];
                                        break;
                                    case "*":
                                        balance *= balanceDictionary[strings[i]];
                                        break;
                                    case "/":
                                        balance /= balanceDictionary[strings[i]];
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            return balance;
        }

        public override string SharedDataPath()
        {
            // Returns the shared data path from the application settings rather than from
            // Config.xml.
            return Properties.Settings.Default.SharedDataPath;
        }
#endregion Overrides
    }
}
