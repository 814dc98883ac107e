/*
 * Hosts a WCF service that answers client calls against a Dynamics AX backend through one Business
 * Connector object per session. The constructor restores or deletes a saved cache and reads
 * Config.xml for the object server, label files and licensing server. It then builds the Metadata,
 * Upload and Reporting helpers that most metadata, query and upload calls delegate to. Logon
 * creates an AxServerSession, logs it on to AX, loads the company list once and starts a
 * background table-list load. Later calls look the session up by id and lock its AxaptaLock before
 * using its AX object. Logoff and SaveServerCache log AX objects off and dispose them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using Microsoft.Dynamics.BusinessConnectorNet;
using CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator;
using CyriRen.Atlas6.ServerServiceLibrary.AX.Properties;
using CyriRen.Atlas6.ServerServiceLibrary.AX.ResultExtractor;
using System.Xml;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX
{
    /// <summary>
    /// WCF keeps a single instance of this class for all callers and lets calls run at the same
    /// time, so shared state is guarded by SessionsLock, _companyLock and each session's
    /// AxaptaLock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                     ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AtlasServerService : ServerServiceBase
    {
        /// <summary>
        /// Holds "server:port" built from AXServerName and AXServerPort in Config.xml. It is
        /// static, so every instance shares the value last set by a constructor; Logon and the
        /// background table-list load both pass it to LogonAs.
        /// </summary>
        private static string _objectServer;
        /// <summary>
        /// Upper-cased ids of the non-virtual companies. It stays null until CompanyLoad completes,
        /// and Logon uses that null to decide whether to load it.
        /// </summary>
        private List<string> _companiesList;
        /// <summary>
        /// Static, so all instances share it; it only serializes the null check and CompanyLoad
        /// call in Logon.
        /// </summary>
        private static readonly object _companyLock = new object();
        private const DataPlatform _dataPlatform = DataPlatform.NavSp1U2R2;
        private const string DATAAREA_ISVIRTUAL_NAME = "isVirtual";
        private const string DATAAREA_ID_NAME = "id";
        /// <summary>
        /// Result-column keys for the DataArea table's isVirtual and id fields, built once in the
        /// static constructor. CompanyLoad reads the CompanyListGet result rows with them.
        /// </summary>
        private static readonly string DATAAREA_ISVIRTUAL_KEY;
        private static readonly string DATAAREA_ID_KEY;
        private readonly Metadata _metadata;
        private readonly Upload _upload;
        private readonly Reporting _reporting;

        static AtlasServerService()
        {
            // The two field keys are derived from the same DataArea table key, so they match the
            // output fields that CompanyListGet adds for that table.
            var dataAreaKey = Constants.CreateDataSourceKey(DataSourceType.Table, "DataArea");
            DATAAREA_ISVIRTUAL_KEY = Constants.CreateFieldKey(dataAreaKey, DATAAREA_ISVIRTUAL_NAME);
            DATAAREA_ID_KEY = Constants.CreateFieldKey(dataAreaKey, DATAAREA_ID_NAME);
        }

        #region Constructors

        /// <summary>
        /// Leaves _metadata, _upload and _reporting null, so the members that delegate to them need
        /// an instance built with the three-argument constructor.
        /// </summary>
        public AtlasServerService()
        {
        }

        private string ServerName { get; set; }

        #endregion

        public AtlasServerService(string serviceName, string portNumber, string serviceDir)
            : base(serviceName, portNumber, serviceDir)
        {
            // The cache file is named after the service, which lets several services share the
            // common folder; SaveServerCache writes the same name.
            string fileName = ServiceName + ".cache";
            if (AtlasFile.FileExists(fileName, AtlasFile.AtlasIOLocation.Common))
            {
                // When SaveCache is off, a leftover cache file is deleted so it cannot be restored
                // later.
                if (!SaveCache)
                {
                    AtlasFile.Delete(fileName, AtlasFile.AtlasIOLocation.Common);
                }
                else
                {
                    // A restore failure is logged and construction continues, so the service
                    // starts with whatever ServerCache holds.
                    try
                    {
                        using (var stream = AtlasFile.OpenStream(fileName, FileMode.Open, FileAccess.Read,
                                                                 AtlasFile.AtlasIOLocation.Common))
                        {
                            ServerCache.RestoreInstanceFromStream(stream);
                            stream.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        AtlasEventLog.Write(string.Format("AtlasServerService: Failed to restore server cache for {0}", serviceName), EventLogEntryType.Error, AtlasEventLog.EventSource.Server);
                        AtlasEventLog.Write(e, AtlasEventLog.EventSource.Server);
                    }
                }
            }

            // Config.xml must exist in serviceDir; Load throws if it can't be read, and
            // construction stops there.
            var confDoc = new XmlDocument();
            confDoc.Load(Path.Combine(serviceDir, "Config.xml"));
            ServerName = confDoc.SelectSingleNode(string.Format("/AtlasConfiguration/{0}", "AXServerName")).InnerText;
            // Builds the object-server address, e.g. AXServerName "ax01" and AXServerPort "2712"
            // give "ax01:2712".
            _objectServer = ServerName + ":" + confDoc.SelectSingleNode(string.Format("/AtlasConfiguration/{0}", "AXServerPort")).InnerText;

            // LabelsLocation is optional; without it no label files are loaded.
            var labelsNode = confDoc.SelectSingleNode("/AtlasConfiguration/LabelsLocation");
            if (labelsNode != null)
            {
                try
                {
                    var directoryInfo = new DirectoryInfo(labelsNode.InnerText);
                    if (directoryInfo.Exists)
                    {
                        // Only files with the .ald extension are read; an empty directory is
                        // logged as an error.
                        var fileNames = directoryInfo.GetFiles("*.ald");
                        if (!fileNames.Length.Equals(0))
                        {
                            AtlasEventLog.Write(string.Format("AtlasServerService: {0} loading {1} label file(s) from directory '{2}'.", serviceName, fileNames.Length, directoryInfo.FullName), EventLogEntryType.Information, AtlasEventLog.EventSource.Server);
                            foreach (FileInfo file in fileNames)
                            {
                                // The language code is the text before the first dot, minus its
                                // first five characters, upper-cased. For a file named
                                // "abcdeen.ald" the code is "EN". A prefix shorter than five
                                // characters makes Substring throw an ArgumentException, caught
                                // below.
                                var languageStr = file.Name.Split('.')[0].Substring(5).ToUpper();
                                var languageAttributes = new Dictionary<string, string>();

                                // Each file is read whole, and its lines are parsed into one
                                // dictionary per language.
                                var labels = File.ReadAllLines(file.FullName);
                                foreach (var label in labels)
                                {
                                    // Only lines starting with "@" and holding a space are labels.
                                    // The id is the text before the first space and the text is
                                    // the rest, trimmed. "@ABC12 Customer name " gives id "@ABC12"
                                    // and text "Customer name".
                                    if (label.StartsWith("@"))
                                    {
                                        if (!label.IndexOf(' ').Equals(-1))
                                        {
                                            var labelId = label.Substring(0, label.IndexOf(' '));
                                            // Dictionary.Add throws ArgumentException on a
                                            // repeated id; that exception is caught below and ends
                                            // loading for the remaining lines and files.
                                            languageAttributes.Add(labelId, label.Substring(labelId.Length + 1).Trim());
                                        }
                                    }
                                }

                                // Labels of each file are handed to the shared ServerCache under
                                // the file's language code.
                                ServerCache.Instance.AddLabels((languageStr), languageAttributes);
                            }
                        }
                        else
                        {
                            AtlasEventLog.Write(string.Format("AtlasServerService: {0} no label files found in directory '{1}'.", serviceName, directoryInfo.FullName), EventLogEntryType.Error, AtlasEventLog.EventSource.Server);
                        }
                    }
                    else
                    {
                        AtlasEventLog.Write(string.Format("AtlasServerService: {0} invalid LabelsLocation '{1}'. Directory not found.", serviceName, directoryInfo.FullName), EventLogEntryType.Error, AtlasEventLog.EventSource.Server);
                    }
                }
                catch (ArgumentException) { }
            }

            // The licensing server name and port are used only when both attributes are non-empty;
            // otherwise the values from the base class stay.
            var licenseNode = confDoc.SelectSingleNode("/AtlasConfiguration/LicensingServer");
            if (licenseNode != null)
            {
                var name = licenseNode.Attributes["name"].Value;
                var port = licenseNode.Attributes["port"].Value;
                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(port))
                {
                    LicensingServerName = name;
                    LicensingServerPort = port;
                }
            }

            // The helpers get this instance, so they reach sessions and cache through it; they are
            // built last, after configuration is read.
            _metadata = new Metadata(this);
            _upload = new Upload(this);
            _reporting = new Reporting(this);
        }

        /// <summary>
        /// Gets axapta session
        /// </summary>
        public Axapta GetAxaptaSession(Guid sessionId)
        {
            // Throws InvalidCastException if the session found for the id is not an
            // AxServerSession.
            return ((AxServerSession)GetServerSession(sessionId)).AxObj;
        }

        #region Metadata

        public override List<Entity> EntityList(Guid sessionId, bool refresh)
        {
            var session = (AxServerSession)GetServerSession(sessionId);
            lock (session.AxaptaLock)
            {
                // Labels are resolved on the list returned by Clone, not on the one _metadata
                // returns.
                var entityList = _metadata.EntityList(sessionId, refresh).Clone();
                ResolveEntityListLabel(entityList, session);
                return entityList;
            }
        }

        /// <summary>
        /// Replaces label ids with text from AX under the session's AxaptaLock. The lock is already
        /// held when called from EntityList, and Monitor locks are re-entrant on the same thread.
        /// </summary>
        private void ResolveEntityListLabel(List<Entity> rawEnttiy, AxServerSession session)
        {
            lock (session.AxaptaLock)
            {
                foreach (var entitiy in rawEnttiy)
                {
                    string label;
                    if (entitiy.Attributes.TryGetValue("Label", out label))
                    {
                        // Only values starting with "@" are label ids; the raw id is kept under
                        // RawLabel before Label is overwritten. An empty language is passed to
                        // GetLabel.
                        if (label?.StartsWith("@") == true)
                        {
                            entitiy.Attributes["RawLabel"] = label;
                            entitiy.Attributes["Label"] = ServerUtility.GetLabel(session.AxObj, label, string.Empty);
                        }
                    }
                    // DeveloperDocumentation is resolved the same way when it holds a label id,
                    // but no raw copy is kept.
                    if (entitiy.Attributes.ContainsKey("DeveloperDocumentation") && !string.IsNullOrEmpty(entitiy.Attributes["DeveloperDocumentation"])
                        &&
                        entitiy.Attributes["DeveloperDocumentation"].StartsWith("@"))
                    {
                        entitiy.Attributes["DeveloperDocumentation"] = ServerUtility.GetLabel(session.AxObj,
                                                                                               entitiy.Attributes["DeveloperDocumentation"],
                                                                                               string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Metadata members from here to LabelSearch pass the call to _metadata unchanged.
        /// </summary>
        public override List<Entity> EnumList(Guid sessionId)
        {
            return _metadata.EnumList(sessionId);
        }

        public override List<Entity> ExtendedDataTypesList(Guid sessionId)
        {
            return _metadata.ExtendedDataTypesList(sessionId);
        }

        public override Entity Entity(Guid sessionId, string tableName, bool refresh)
        {
            return _metadata.Entity(sessionId, tableName, refresh);
        }

        public override Entity Enum(Guid sessionId, int enumId)
        {
            return _metadata.Enum(sessionId, enumId);
        }

        public override Entity ExtendedDataType(Guid sessionId, int edtId)
        {
            return _metadata.ExtendedDataType(sessionId, edtId);
        }

        public override Entity View(Guid sessionId, string viewName, bool refresh)
        {
            return _metadata.View(sessionId, viewName, refresh);
        }

        public override Entity MainTable(Guid sessionId, string tableName, string fieldName)
        {
            return _metadata.MainTable(sessionId, tableName, fieldName);
        }

        /// <summary>
        /// Return enumId
        /// </summary>
        public override int EnumNameToId(Guid sessionId, string enumName)
        {
            return _metadata.EnumNameToId(sessionId, enumName);
        }

        public override int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName)
        {
            return _metadata.EnumValueNameToId(sessionId, enumName, enumValueName);
        }

        /// <summary>
        /// Convert dataType to ExtendedDataType ID
        /// </summary>
        public override int TypeNameToId(Guid sessionId, string typeName)
        {
            return _metadata.TypeNameToId(sessionId, typeName);
        }

        /// <summary>
        /// Gets label defined in AX with certain search pattern.
        /// </summary>
        public override Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria)
        {
            return _metadata.LabelSearch(sessionId, language, searchCriteria);
        }

        #endregion

        #region System

        /// <summary>
        /// Gets QueryResult(FROM, TO) based on client Dataarea ID
        /// </summary>
        public override IQueryResult GetDateInterval(Guid sessionId, string dataareaId)
        {
            Axapta axObj;
            AxServerSession serverSession;
            // The AX object and the session are read under SessionsLock, so both come from the
            // same session entry.
            lock (SessionsLock)
            {
                axObj = GetAxaptaSession(sessionId);
                serverSession = (AxServerSession)GetServerSession(sessionId);
            }

            lock (serverSession.AxaptaLock)
            {
                // Queries are cached per data area id, so the query is built and its ids resolved
                // only on the first call for each company.
                var query = ServerCache.GetDateIntervalQuery(dataareaId);
                if (query == null)
                {
                    // Reads all LedgerPeriodCode rows: Code sorted ascending, Txt, and FromDate
                    // and ToDate as method calls. Code and Txt take their type and label from the
                    // table's metadata.
                    query = new ServerQuery { QueryType = QueryType.Join };
                    var dataSource = DataSource.Create(DataSourceType.Table, "LedgerPeriodCode", string.Empty, -1);
                    query.AddDataSource(dataSource);

                    // Entity delegates to _metadata; the entity supplies type and label for Code
                    // and Txt.
                    var entity = Entity(sessionId, "LedgerPeriodCode", false);
                    var outputField = FieldOutputField.Create("Code", Aggregation.None, false, entity.Fields["Code"].Attributes["Type"],
                                                              entity.Fields["Code"].Attributes["Label"], dataSource);
                    outputField.SortOrder = SortOrder.Ascending;
                    dataSource.OutputFields.Add(outputField.Key, outputField);

                    outputField = FieldOutputField.Create("Txt", Aggregation.None, false, entity.Fields["Txt"].Attributes["Type"],
                                                          entity.Fields["Txt"].Attributes["Label"], dataSource);
                    dataSource.OutputFields.Add(outputField.Key, outputField);

                    outputField = FieldOutputField.Create("FromDate", Aggregation.None, false, "Date", "From Date", dataSource);
                    outputField.IsMethodCall = true;
                    dataSource.OutputFields.Add(outputField.Key, outputField);

                    outputField = FieldOutputField.Create("ToDate", Aggregation.None, false, "Date", "To Date", dataSource);
                    dataSource.OutputFields.Add(outputField.Key, outputField);

                    CompanyOperations.SetDataAreaId(query, dataareaId);
                    // FirstRowsOnly set to false makes the query return every period, not just the
                    // first row.
                    query.Attributes[AtlasQueryAttributeName.FirstRowsOnly] = bool.FalseString;

                    // outputField still refers to ToDate here, so ToDate is marked as a method
                    // call like FromDate.
                    outputField.IsMethodCall = true;

                    //Resolve IDs for fields and tables
                    ServerUtility.ResolveIDs(query, axObj);
                    // Only queries whose ids resolved without throwing reach the cache.
                    ServerCache.AddDateIntervalQuery(dataareaId, query);
                }

                QueryBuilderState state;
                // The AX query and QueryRun objects are disposed after the result has been
                // extracted into a QueryResult.
                using (var axQuery = AxaptaOperations.GetQuery(axObj, query, query.PrimaryDataSource, false, out state))
                using (var axQueryRun = axObj.CreateAxaptaObject("QueryRun", axQuery))
                {
                    return QueryResultExtractor.GenerateQueryResult(axObj, axQueryRun, query, false, state);
                }
            }
        }

        #endregion System

        #region System
        /// <summary>
        /// Lists every DataArea row with its id and isVirtual value. Logon reaches it through
        /// CompanyLoad while _companyLock is held.
        /// </summary>
        public QueryResult CompanyListGet(Guid sessionId)
        {
            AxServerSession serverSession;
            lock (SessionsLock)
            {
                // The return value is not used; the call fails early for an unknown or wrongly
                // typed session, before the session is locked.
                GetAxaptaSession(sessionId);
                serverSession = (AxServerSession)GetServerSession(sessionId);
            }

            lock (serverSession.AxaptaLock)
            {
                var axaptaObj = serverSession.AxObj;
                IServerQuery query = new ServerQuery { QueryType = QueryType.Join };
                var dataSource = DataSource.Create(DataSourceType.Table, "DataArea", string.Empty, -1);
                query.AddDataSource(dataSource);
                var outputField = FieldOutputField.Create(DATAAREA_ID_NAME, Aggregation.None, false, "String", DATAAREA_ID_NAME, dataSource);
                dataSource.OutputFields.Add(outputField.Key, outputField);

                outputField = FieldOutputField.Create(DATAAREA_ISVIRTUAL_NAME, Aggregation.None, false, "Integer", DATAAREA_ISVIRTUAL_NAME, dataSource);
                dataSource.OutputFields.Add(outputField.Key, outputField);

                //Resolve IDs for fields and tables
                ServerUtility.ResolveIDs(query, axaptaObj);

                QueryBuilderState state;
                using (var axQuery = AxaptaOperations.GetQuery(axaptaObj, query, query.PrimaryDataSource, false, out state))
                using (var axQueryRun = axaptaObj.CreateAxaptaObject("QueryRun", axQuery))
                {
                    // The cast to QueryResult lets CompanyLoad call InitReader and Read on the
                    // result.
                    return (QueryResult)QueryResultExtractor.GenerateQueryResult(axaptaObj, axQueryRun, query, false, state);
                }
            }
        }

        public override IQueryResult GetDateIntervalWithNewSystemDate(Guid sessionId, string dataareaId, DateTime systemDate)
        {
            // The system date is set before the date interval query runs, both under the same
            // session.
            SetSystemDate(sessionId, systemDate);
            return GetDateInterval(sessionId, dataareaId);
        }

        public override DateTime GetSystemDate(Guid sessionId)
        {
            var session = (AxServerSession)GetServerSession(sessionId);
            Axapta axapta;
            DateTime retVal;
            lock (session.AxaptaLock)
            {
                axapta = session.AxObj;
                // Version always returns NavSp1U2R2, so this branch is the one taken; it calls the
                // support class, while the other branch uses DateTimeUtil and UTC conversion.
                if (GetDataPlatform() == DataPlatform.NavSp1U2R2)
                {
                    retVal = DateTime.Parse(axapta.CallStaticClassMethod("Atlas4SupportFunction", "getSystemDate").ToString(),
                                            null, System.Globalization.DateTimeStyles.AssumeLocal);
                    // The parsed value is converted with ToLocalTime. The AX date carries no
                    // offset, so it is read as Local kind and left unchanged.
                    retVal = retVal.ToLocalTime();
                }
                else
                {
                    retVal = DateTime.Parse(axapta.CallStaticClassMethod("DateTimeUtil", "getSystemDateTime").ToString()).ToLocalTime();
                }
            }

            return retVal;
        }

        public override void SetSystemDate(Guid sessionId, DateTime systemDate)
        {
            var session = (AxServerSession)GetServerSession(sessionId);
            lock (session.AxaptaLock)
            {
                Axapta axapta = session.AxObj;
                if (GetDataPlatform() == DataPlatform.NavSp1U2R2)
                {
                    // The date is passed as given, without conversion; the DateTimeUtil branch
                    // converts to UTC first.
                    axapta.CallStaticClassMethod("Atlas4SupportFunction", "setSystemDate", systemDate);
                }
                else
                {
                    axapta.CallStaticClassMethod("DateTimeUtil", "setSystemDateTime", systemDate.ToUniversalTime());
                }
            }
        }

        #endregion

        #region User

        public override Session Logon(LogonCredential logonCredential)
        {
            // The session is created before the try, so every failure path can remove it again.
            var session = new AxServerSession(logonCredential);
            try
            {
                // ValidateSession runs before the AX logon; a
                // FaultException<ServiceNotActivatedFault> from it is rethrown as is, without
                // removing the session.
                ValidateSession(session);

                var credentials = new NetworkCredential(session.Username, logonCredential.Password, session.Domain);
                // Logs the session's AX object on to the object server from Config.xml with the
                // caller's Windows credentials.
                session.AxObj.LogonAs(session.Username, session.Domain, credentials, null, null, _objectServer, null);
                // The user id comes from the Id field of the record xUserInfo.find returns, read
                // as a string.
                session.UserID = ((AxaptaRecord)session.AxObj.CallStaticClassMethod("xUserInfo", "find")).get_Field("Id").ToString();

                // Only the first successful logon loads the companies. The lock keeps concurrent
                // logons from loading the list twice; if CompanyLoad throws, the list stays null
                // and the logon fails.
                lock (_companyLock)
                {
                    if (_companiesList == null)
                    {
                        CompanyLoad(session.Id);
                    }
                }

                // The table list is loaded in the background, so Logon returns without waiting for
                // it.
                if (ServerCache.Instance.TableList == null)
                {
                    ServerGetTableList(logonCredential.UserName, logonCredential.Domain, logonCredential.Password);
                }
            }
            catch (FaultException<ServiceNotActivatedFault>)
            {
                throw;
            }
            catch (LogonSystemChangedException ex)
            {
                RemoveUserServiceSession(session, logonCredential.ServiceId);
                var innerException = new LoginFailedException(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(innerException), new FaultReason(innerException.Message));
            }
            catch (LogonFailedException ex)
            {
                RemoveUserServiceSession(session, logonCredential.ServiceId);
                var innerException = new LoginFailedException(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(innerException), new FaultReason(innerException.Message));
            }
            catch (ArgumentException ex)
            {
                RemoveUserServiceSession(session, logonCredential.ServiceId);
                var innerException = new LoginFailedException(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(innerException), new FaultReason(innerException.Message));
            }
            catch (ServerUnavailableException ex)
            {
                RemoveUserServiceSession(session, logonCredential.ServiceId);
                var innerException = new LoginFailedException(
                    string.Format("Service: {0}\n\rServer:  {1}\n\rPort: {2}\n\rType: {3}\n\r",
                                  ServiceName, ServerName, PortNumber, Version()), ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(innerException), new FaultReason(innerException.Message));
            }
            catch (Exception)
            {
                RemoveUserServiceSession(session, logonCredential.ServiceId);
                throw;
            }

            // The client session is created with the culture of the thread handling the call.
            return session.GenerateClientSession(Thread.CurrentThread.CurrentCulture);
        }

        #endregion

        #region Company

        /// <summary>
        /// Uses a separate AX logon with the same credentials, so the table list is built without
        /// holding any session's AxaptaLock.
        /// </summary>
        private void ServerGetTableList(string userName, string domain, string password)
        {
            // The task is not awaited and has no handler, so errors in it are not seen by Logon.
            // AttachedToParent only matters when Logon runs inside another task.
            Task.Factory.StartNew(
                () =>
                {
                    var axaptaObj = new Axapta();
                    var credentials = new NetworkCredential(userName, password, domain);
                    axaptaObj.LogonAs(userName, domain, credentials, null, null, _objectServer, null);
                    // Refresh runs before the AOT table list is read, and the temporary AX object
                    // is logged off at the end.
                    axaptaObj.Refresh();
                    AotFactory.AotTableList(axaptaObj);
                    axaptaObj.Logoff();
                    return;
                }, CancellationToken.None, TaskCreationOptions.AttachedToParent, TaskScheduler.Default);
        }

        /// <summary>
        /// Returns the stored list itself, or null before the first company load.
        /// </summary>
        public List<string> CompaniesList
        {
            get
            {
                return _companiesList;
            }
        }

        public void CompanyLoad(Guid session)
        {
            // The list is filled first and then replaced, so a failed company query leaves it as
            // it was (null before the first load, so the next logon loads it again).
            var companiesList = new List<string>();
            var companyList = CompanyListGet(session);

            companyList.InitReader();
            while (companyList.Read())
            {
                // Virtual companies are skipped; the remaining ids are upper-cased, e.g. "dat"
                // becomes "DAT".
                if (!Convert.ToBoolean(companyList.GetValue(DATAAREA_ISVIRTUAL_KEY)))
                {
                    companiesList.Add(companyList.GetValue(DATAAREA_ID_KEY).ToString().ToUpper());
                }
            }
            _companiesList = companiesList;
        }

        #endregion

        #region Log off

        /// <summary>
        /// Log off and Remove the user from the server session.
        /// </summary>
        public override void Logoff(Guid sessionId, bool updateManagementService)
        {
            // The outer finally runs base.Logoff even when the session lookup itself throws.
            try
            {
                lock (SessionsLock)
                {
                    // This runs under SessionsLock so the session cannot be removed during logoff. The
                    // AX object is logged off before it is disposed, and the base class then drops the
                    // session, also when the AX logoff throws.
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
                base.Logoff(sessionId, updateManagementService);
            }
        }

        #endregion

        /// <summary>
        /// Logs off and disposes every session's AX object, writes ServerCache to disk, then tells
        /// the management service to remove those users.
        /// </summary>
        public override void SaveServerCache()
        {
            var userList = new List<Guid>();
            lock (SessionsLock)
            {
                foreach (var serverSession in GetAllServerSessions())
                {
                    try
                    {
                        // The client id is recorded before the AX logoff, so a user whose logoff
                        // throws is still reported for removal.
                        userList.Add(serverSession.ClientSessionId);
                        GetAxaptaSession(serverSession.Id).Logoff();
                        GetAxaptaSession(serverSession.Id).Dispose();
                    }
                    catch (Exception e)
                    {
                        // A failure is logged and the loop goes on with the next session.
                        AtlasEventLog.Write(e, AtlasEventLog.EventSource.Server);
                    }
                }
            }

            // FileMode.Create replaces any earlier cache file with the same name the constructor
            // reads.
            using (var stream = AtlasFile.OpenStream(ServiceName + ".cache", FileMode.Create, FileAccess.Write,
                                                     AtlasFile.AtlasIOLocation.Common))
            {
                ServerCache.SaveInstanceToStream(stream);
                stream.Close();
            }

            // Proxy errors are logged, not thrown. The proxy is closed on both paths. It is built
            // inside the try: its constructor opens the channel, which fails when the management
            // service can't be reached.
            ManagementResilientProxy proxy = null;
            try
            {
                proxy = new ManagementResilientProxy(this, LicensingServerName, LicensingServerPort, null, null, null);
                proxy.RemoveUsers(userList);
                proxy.CloseProxy();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, AtlasEventLog.EventSource.Server);
                proxy?.CloseProxy();
            }
        }

        #region SysInfoAction

        public override DataPlatform GetDataPlatform()
        {
            return Version();
        }

        /// <summary>
        /// Static, so other code can read the platform without an instance; it always returns
        /// NavSp1U2R2.
        /// </summary>
        public static DataPlatform Version()
        {
            return DataPlatform.NavSp1U2R2;
        }

        #endregion

        #region System

        public override Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier, string language)
        {
            var session = (AxServerSession)GetServerSession(sessionId);
            lock (session.AxaptaLock)
            {
                Axapta axObj = session.AxObj;
                var retVal = new Dictionary<string, string>();
                // A null or empty language falls back to the user's own language code in AX.
                if (string.IsNullOrEmpty(language))
                {
                    language = ServerUtility.GetUserLanguageCode(axObj);
                }

                foreach (var label in labelIdentifier)
                {
                    // Null or empty ids and repeats are skipped. ["@A", "@A", ""] gives one entry
                    // for "@A".
                    if (!string.IsNullOrEmpty(label) && !retVal.ContainsKey(label))
                    {
                        retVal.Add(label, ServerUtility.GetLabel(axObj, label, language));
                    }
                }

                return retVal;
            }
        }

        public override string GetDefaultLanguageCode(Guid sessionId)
        {
            var session = (AxServerSession)GetServerSession(sessionId);
            lock (session.AxaptaLock)
            {
                // The language is read from AX under the session's AxaptaLock.
                return ServerUtility.GetUserLanguageCode(session.AxObj);
            }
        }

        #endregion

        #region Company and Transaction Date

        public override string CompanyDefaultGet(Guid sessionId)
        {
            Axapta axObj;
            AxServerSession serverSession;
            // As in GetDateInterval, the AX object and the session are read together under
            // SessionsLock.
            lock (SessionsLock)
            {
                axObj = GetAxaptaSession(sessionId);
                serverSession = (AxServerSession)GetServerSession(sessionId);
            }

            // This locks the session object itself, not its AxaptaLock as the other session calls
            // do.
            lock (serverSession)
            {
                return ServerUtility.CompanyDefaultGet(axObj);
            }
        }
        #endregion

        /// <summary>
        /// Query and upload work is handled by the Reporting and Upload helpers built in the
        /// constructor.
        /// </summary>
        public override IQueryResult RunQuery(Guid sessionId, IServerQuery query)
        {
            return _reporting.RunQuery(sessionId, query);
        }

        public override List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList)
        {
            return _upload.UploadData(sessionId, dataList);
        }

        #region Private Methods

        /// <summary>
        /// The path comes from the application settings, not from Config.xml.
        /// </summary>
        public override string SharedDataPath()
        {
            return Settings.Default.SharedDataPath;
        }
        #endregion
    }
}
