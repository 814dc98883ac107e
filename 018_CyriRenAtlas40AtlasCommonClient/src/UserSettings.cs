/*
 * Defines the per-user settings tree that is saved to and loaded from an XML settings file.
 * AtlasUserSettings is the root and owns data-source, upload, pane, per-host-application, report,
 * general, favourites, grid and EDT settings. Each object- or collection-valued property on the
 * root, and each dictionary in the nested classes, replaces a null backing field with a fresh
 * default when it is read. Load reads the file through AtlasUserSettingsLoader when it exists and
 * builds defaults otherwise. Serialize turns the tree into an XmlDocument, which the SaveSettings
 * overloads write either to a given path or through AtlasFile.SaveWithBak.
 */
#region Using Directives

using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;

#endregion

namespace CyriRen.Atlas40.AtlasCommonClient
{
    /// <summary>
    /// Keeps column settings per grid, keyed by grid name, and each grid keeps its own settings per
    /// column, keyed by column name. Column width is the only value stored for a column.
    /// </summary>
    [DataContract(Namespace = "")]
    public class AltasUIGrids
    {
        private Dictionary<string, AtlasUIGridSettings> _grids = new Dictionary<string, AtlasUIGridSettings>();
        [DataMember]
        public Dictionary<string, AtlasUIGridSettings> Grids
        {
            // A null assigned through the setter is replaced by an empty dictionary on the next
            // read, so the helper methods below always get a dictionary.
            get { return _grids ?? (_grids = new Dictionary<string, AtlasUIGridSettings>()); }
            set { _grids = value; }
        }

        public void SetGridSettings(string gridName, AtlasUIGridSettings gridSettings)
        {
            // Indexer assignment adds or overwrites, so setting the same grid name twice keeps
            // only the last settings object.
            Grids[gridName] = gridSettings;
        }

        public AtlasUIGridSettings GetGridSettings(string gridName)
        {
            AtlasUIGridSettings aug;
            // TryGetValue leaves aug null when the name is absent, so an unknown grid gives null
            // rather than an exception.
            Grids.TryGetValue(gridName, out aug);
            return aug;
        }

        /// <summary>
        /// Creates the grid entry and then the column entry when either is missing, and then stores
        /// the width. The first call for a new pair registers both; later calls only overwrite
        /// ColumnWidth on the existing object.
        /// </summary>
        public void SetGridColumnWidth(string gridName, string columnName, double width)
        {
            // fetch grid
            AtlasUIGridSettings ags;
            if (!Grids.TryGetValue(gridName, out ags))
            {
                ags = new AtlasUIGridSettings();
                SetGridSettings(gridName, ags);
            }

            // fetch column
            AtlasUIColumnSettings acs = ags.GetColumnSettings(columnName);
            if (null == acs)
            {
                acs = new AtlasUIColumnSettings();
                ags.SetColumnSettings(columnName, acs);
            }

            acs.ColumnWidth = width;
        }

        public double GetGridColumnWidth(string gridName, string columnName)
        {
            // -1 is returned when either the grid or the column has no entry. A stored width,
            // including 0, is returned unchanged.
            double Width = -1;
            AtlasUIGridSettings ags;

            // fetch grid
            if (Grids.TryGetValue(gridName, out ags))
            {
                // fetch column
                AtlasUIColumnSettings acs = ags.GetColumnSettings(columnName);
                if (acs != null)
                {
                    Width = acs.ColumnWidth;
                }
            }

            return Width;
        }

        /// <summary>
        /// Serialized state of one column; ColumnWidth is 0 on a new instance until
        /// SetGridColumnWidth assigns it.
        /// </summary>
        [DataContract(Namespace = "")]
        public class AtlasUIColumnSettings
        {
            [DataMember]
            public double ColumnWidth { get; set; }
        }

        [DataContract(Namespace = "")]
        public class AtlasUIGridSettings
        {
            private Dictionary<string, AtlasUIColumnSettings> _columns = new Dictionary<string, AtlasUIColumnSettings>();
            [DataMember]
            public Dictionary<string, AtlasUIColumnSettings> Columns
            {
                // Applies the same null repair as Grids, here to the column map of a single grid.
                get { return _columns ?? (_columns = new Dictionary<string, AtlasUIColumnSettings>()); }
                set { _columns = value; }
            }

            public void SetColumnSettings(string columnName, AtlasUIColumnSettings columnSettings)
            {
                Columns[columnName] = columnSettings;
            }

            public AtlasUIColumnSettings GetColumnSettings(string columnName)
            {
                AtlasUIColumnSettings acs;
                Columns.TryGetValue(columnName, out acs);
                return acs;
            }
        }

    }

    /// <summary>
    /// Holds per-user data-source preferences: recent names per query type, default saved queries
    /// per query type and data-source key, visibility flags for lists, and most-recently-used file
    /// lists per configuration and connection.
    /// </summary>
    [DataContract(Namespace = "")]
    public class AtlasUserDataSource
    {
        // MostRecentLimit controls the maximum number of entries stored in MostRecent
        private int _mostRecentLimit = 1;
        /// <summary>
        /// AddMostRecent trims each query type's list to this many names, so the default of 1 keeps
        /// only the latest one.
        /// </summary>
        [DataMember]
        public int MostRecentLimit 
        {
            get { return _mostRecentLimit; }
            set { _mostRecentLimit = value; }
        }

        // Use the atlas query type as the key for the list of most recent
        private Dictionary<QueryType, List<string>> _mostRecent = new Dictionary<QueryType,List<string>>();
        [DataMember]
        public Dictionary<QueryType, List<string>> MostRecent
        {
            get { return _mostRecent ?? (_mostRecent = new Dictionary<QueryType, List<string>>()); }
            set { _mostRecent = value; }
        }

        // Key to datasource/query type is ConfigName.Connection.Datasource
        private Dictionary<QueryType, Dictionary<string, AtlasSavedQuery>> _defaultSavedQueries = new Dictionary<QueryType, Dictionary<string, AtlasSavedQuery>>();
        /// <summary>
        /// The outer key is the query type and the inner key is the string built by SaveQueryKey.
        /// An inner value can be null after SetDefaultQuery clears it.
        /// </summary>
        [DataMember]
        public Dictionary<QueryType, Dictionary<string, AtlasSavedQuery>> DefaultSavedQueries
        {
            get { return _defaultSavedQueries ?? (_defaultSavedQueries = new Dictionary<QueryType, Dictionary<string, AtlasSavedQuery>>()); }
            set { _defaultSavedQueries = value; }
        }

        /// <summary>
        /// Returns null when the query type has no map, when the joined key is absent, or when the
        /// stored entry was cleared. For "cfg", "conn" and "ds" the lookup key is "cfg.conn.ds".
        /// </summary>
        public AtlasSavedQuery GetDefaultSavedQuery(QueryType queryType, string configName, string connectionName, string dataSourceName)
        {
            AtlasSavedQuery asq = null;

            if (DefaultSavedQueries.ContainsKey(queryType))
            {
                DefaultSavedQueries[queryType].TryGetValue(SaveQueryKey(configName, connectionName, dataSourceName), out asq);
            }

            return asq;
        }

        private string _datasourceNameDefault = String.Empty;
        [DataMember]
        public string DatasourceNameDefault
        {
            get { return _datasourceNameDefault; }
            set { _datasourceNameDefault = value; }
        }

        // flag to enable show the system names or business names in the datasource dropdown
        private bool _showSystemNames = false;
        [DataMember]
        public bool ShowSystemNames
        {
            get { return _showSystemNames; }
            set { _showSystemNames = value; }
        }

        // flag to show/hide my private queries in the datasource dropdown and query list
        private bool _showPrivateQueries = true;
        [DataMember]
        public bool ShowPrivateQueries
        {
            get { return _showPrivateQueries; }
            set { _showPrivateQueries = value; }
        }

        // flag to show/hide shared queries in the datasource dropdown and query list
        private bool _showSharedQueries = true;
        [DataMember]
        public bool ShowSharedQueries
        {
            get { return _showSharedQueries; }
            set { _showSharedQueries = value; }
        }

        // flag to enable show cached queries
        private bool _showCache = true;
        [DataMember]
        public bool ShowCache
        {
            get { return _showCache; }
            set { _showCache = value; }
        }

        // flag to show all datasources
        private bool _showAll = false;
        [DataMember]
        public bool IsShowAll
        {
            get { return _showAll; }
            set { _showAll = value; }
        }

        // last selected group in the group filter
        private string _lastSelectedGroup = String.Empty;
        [DataMember]
        public string LastSelectedGroup
        {
            get { return _lastSelectedGroup; }
            set { _lastSelectedGroup = value; }
        }

        private int _maxLastUsedSettings = 3;
        /// <summary>
        /// Caps the length of each list in DataSourceMRUs; AddDataSourceMRU applies the cap, which
        /// defaults to 3.
        /// </summary>
        [DataMember]
        public int MaxLastUsedSettings
        {
            get { return _maxLastUsedSettings; }
            set { _maxLastUsedSettings = value; }
        }

        /// <summary>
        /// Keyed by configName + "." + connectionName; each list holds full file names, newest
        /// first.
        /// </summary>
        private Dictionary<string, List<string>> _dataSourceMRUs = new Dictionary<string, List<string>>();
        [DataMember]
        public Dictionary<string, List<string>> DataSourceMRUs
        {
            get { return _dataSourceMRUs ?? (_dataSourceMRUs = new Dictionary<string, List<string>>()); }
            set { _dataSourceMRUs = value; }
        }

        /// <summary>
        /// Returns the stored list for the configuration and connection, creating and storing an
        /// empty list on first use, so callers can change the result in place. If either name is
        /// null or empty, no key is formed and a new list that is not stored is returned, so
        /// changes to it are lost.
        /// </summary>
        public List<string> DataSourceMRU(string configName, string connectionName)
        {

            // key on a connection both item if they exist.
            var key = !(string.IsNullOrEmpty(configName) || string.IsNullOrEmpty(connectionName))
                          ? configName + "." + connectionName
                          : String.Empty;
            if (!string.IsNullOrEmpty(key))
            {
                if (!DataSourceMRUs.ContainsKey(key))
                {
                    DataSourceMRUs[key] = new List<string>();
                }
            }

            return string.IsNullOrEmpty(key) ? new List<string>() : DataSourceMRUs[key];
        }

        /// <summary>
        /// Chooses the data source for a connection. It returns an empty string when the connection
        /// is null, the connection's own DataSource when its MRU list is empty, and the newest MRU
        /// entry otherwise. Each DataSourceMRU call may store an empty list as a side effect.
        /// </summary>
        public string ConnectionDataSource(string configName, DataConnection dataConnection)
        {

            return (dataConnection == null) || DataSourceMRU(configName, dataConnection.ConnectionName).Count().Equals(0)
                       ? (dataConnection != null ? dataConnection.DataSource : string.Empty)
                       : DataSourceMRU(configName, dataConnection.ConnectionName)[0];
        }

        /// <summary>
        /// Moves dsName to the front of the query type's list, creating the list if needed, and
        /// then trims the list from the end to MostRecentLimit. With a limit of 1, adding B to [A]
        /// gives [B, A] and then [B]. Re-adding a name that is already present removes it first, so
        /// the list holds no duplicates.
        /// </summary>
        public void AddMostRecent(QueryType queryType, string dsName)
        {
            // Reading MostRecent here replaces a null field with an empty dictionary, which the
            // direct field accesses below rely on.
            if (!MostRecent.ContainsKey(queryType))
            {
                _mostRecent.Add(queryType, new List<string>());
            }

            _mostRecent[queryType].Remove(dsName);
            _mostRecent[queryType].Insert(0, dsName);

            while (_mostRecent[queryType].Count > _mostRecentLimit)
            {
                // Each pass removes the entry at index limit, dropping the oldest surplus name.
                // With a limit of 0 the loop empties the list.
                _mostRecent[queryType].RemoveAt(_mostRecentLimit);
            }
        }

        /// <summary>
        /// Does nothing when dsName is null or empty. A saved query with a name is stored under the
        /// joined key, and the query type's map is created first if needed. Otherwise the entry is
        /// set to null, but only when that query type already has a map, so clearing never creates
        /// one.
        /// </summary>
        public void SetDefaultQuery(QueryType queryType, string configName, string connectionName, string dsName, AtlasSavedQuery savedQuery)
        {
            if (!string.IsNullOrEmpty(dsName))
            {
                var dataSourceKey = SaveQueryKey(configName, connectionName, dsName);

                if (savedQuery != null && !string.IsNullOrEmpty(savedQuery.QueryName))
                {
                    if (!DefaultSavedQueries.ContainsKey(queryType))
                    {
                        // The DefaultSavedQueries read in the condition above has already replaced
                        // a null field, so the field is non-null here.
                        _defaultSavedQueries[queryType] = new Dictionary<string, AtlasSavedQuery>();
                    }

                    _defaultSavedQueries[queryType][dataSourceKey] = savedQuery;

                }
                else if (DefaultSavedQueries.ContainsKey(queryType))
                {
                    _defaultSavedQueries[queryType][dataSourceKey] = null;
                }
            }
        }

        /// <summary>
        /// Joins the three parts with dots, and null parts become empty text, so (null, "c", "d")
        /// gives ".c.d".
        /// </summary>
        private string SaveQueryKey(string configName, string connectionName, string dsName)
        {
            return configName + "." + connectionName + "." + dsName;
        }

        /// <summary>
        /// Records fullFileName as AtlasDataSourceSettings.CurrentDataSourceLocation, moves it to
        /// the front of this connection's MRU list, and cuts the list to MaxLastUsedSettings. With
        /// a maximum of 3, adding d to [a, b, c] gives [d, a, b, c] and then [d, a, b], while
        /// adding b gives [b, a, c].
        /// </summary>
        public void AddDataSourceMRU(string configName, string connectionName, string fullFileName)
        {
            AtlasDataSourceSettings.CurrentDataSourceLocation = fullFileName;
            var listMRU = DataSourceMRU(configName, connectionName);

            listMRU.Remove(fullFileName);
            listMRU.Insert(0, fullFileName);
            if (listMRU.Count > MaxLastUsedSettings)
                listMRU.RemoveRange(MaxLastUsedSettings, listMRU.Count - MaxLastUsedSettings);
        }
    }

    /// <summary>
    /// Identifies a saved query by name, shared flag and query type. The parameterless constructor
    /// gives a null name, not shared, and QueryType.None.
    /// </summary>
    [DataContract(Namespace = "")]
    public class AtlasSavedQuery
    {
        [DataMember]
        public string QueryName { get; set; }

        [DataMember]
        public bool IsShared { get; set; }

        [DataMember]
        public QueryType QueryType { get; set; }

        public AtlasSavedQuery()
        {
            QueryName = null;
            IsShared = false;
            QueryType = QueryType.None;
        }

        public AtlasSavedQuery(string queryName, bool isShared, QueryType queryType)
        {
            QueryName = queryName;
            IsShared = isShared;
            QueryType = queryType;
        }

        /// <summary>
        /// Compares the three identifying members with Equals, and all three must match for a true
        /// result.
        /// </summary>
        public bool IsEqual(AtlasSavedQuery savedQuery)
        {
            var equalName = savedQuery.QueryName.Equals(QueryName);
            var equalShared = savedQuery.IsShared.Equals(IsShared);
            var queryType = savedQuery.QueryType.Equals(QueryType);

            return equalName && equalShared && queryType;
        }
    }

    /// <summary>
    /// Maps a configName.connectionName.dataSourceName key to the saved query used to drill down
    /// from that data source.
    /// </summary>
    [DataContract(Namespace = "")]
    public class AtlasReportSettings
    {
        private Dictionary<string, AtlasSavedQuery> _drillDownQueries = new Dictionary<string, AtlasSavedQuery>();
        [DataMember]
        public Dictionary<string, AtlasSavedQuery> DrillDownQueries
        {
            get { return _drillDownQueries ?? (_drillDownQueries = new Dictionary<string, AtlasSavedQuery>()); }
            set { _drillDownQueries = value; }
        }

        /// <summary>
        /// A non-null query is stored under the key or overwrites the existing entry. Null removes
        /// the entry if it exists, so a later GetDrillDownQuery returns null.
        /// </summary>
        public void SetDrillDownQuery(string configName, string connectionName, string dataSourceName, AtlasSavedQuery savedQuery)
        {
            string drillDownKey = DrillDownKey(configName, connectionName, dataSourceName);

            if (savedQuery != null)
                DrillDownQueries[drillDownKey] = savedQuery;
            else if (DrillDownQueries.ContainsKey(drillDownKey))
            {
                DrillDownQueries.Remove(drillDownKey);
            }
        }

        private string DrillDownKey(string configName, string connectionName, string dataSourceName)
        {
            return configName + "." + connectionName + "." + dataSourceName;
        }

        public AtlasSavedQuery GetDrillDownQuery(string configName, string connectionName, string dataSourceName)
        {
            AtlasSavedQuery asg;

            DrillDownQueries.TryGetValue(DrillDownKey(configName, connectionName, dataSourceName), out asg);

            return asg;
        }
    }

    /// <summary>
    /// Holds the size, dock side and icon count of one pane. The root keeps separate instances for
    /// the task pane and the navigator pane.
    /// </summary>
    [DataContract(Namespace = "")]
    public class AtlasControlSettings
    {
        private int _width = 355;
        [DataMember]
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        private bool _dockPositionLeft = false;
        [DataMember]
        public bool IsDockLeft
        {
            get { return _dockPositionLeft; }
            set { _dockPositionLeft = value; }
        }

        private int _largeIconCount = -1;
        [DataMember]
        public int LargeIconCount
        {
            get { return _largeIconCount; }
            set { _largeIconCount = value; }
        }
    }

    [DataContract(Namespace = "")]
    public class AtlasApplicationSettings
    {
        // This is an application-wide setting which is exposed via the main toolbar button.
        private bool _isAutoCalculate = true;
        [DataMember]
        public bool IsAutoCalculate
        {
            get { return _isAutoCalculate; }
            set { _isAutoCalculate = value; }
        }
    }

    [DataContract(Namespace = "")]
    public class AtlasGeneralSettings
    {
        private bool _LoggingEnabled;
        [DataMember]
        public bool LoggingEnabled
        {
            get { return _LoggingEnabled; }
            set { _LoggingEnabled = value; }
        }

        private string _LogPath;
        [DataMember]
        public string LogPath
        {
            get { return _LogPath; }
            set { _LogPath = value; }
        }

        private bool _LocalCustomEnabled;
        [DataMember]
        public bool LocalCustomEnabled
        {
            get { return _LocalCustomEnabled; }
            set { _LocalCustomEnabled = value; }
        }

        private string _LocalCustomPath;
        [DataMember]
        public string LocalCustomPath
        {
            get { return _LocalCustomPath; }
            set 
            {
                // Setting a path also sets LocalCustomEnabled: true for non-empty text and false
                // for null or empty. A later direct assignment to LocalCustomEnabled overrides
                // this, so the order of assignment matters.
                LocalCustomEnabled = !String.IsNullOrEmpty(value);
                _LocalCustomPath = value;
            }
        }

        // For record keeping only - not a user setting
        private string _SharedPath = "\\\\share.example\\atlas40";
        [DataMember]
        public string SharedPath
        {
            get { return _SharedPath; }
            set { _SharedPath = value; }
        }
    }

    [Serializable]
    [DataContract(Namespace="")]
    public class AtlasUserSettings
    {
        /// <summary>
        /// File name used by Load and by the parameterless SaveSettings.
        /// </summary>
        public const string USER_SETTINGS_FILENAME = "usersettings.xml";

        #region Fields

        /// <summary>
        /// Two separate instances are kept, one for ordinary data sources and one for uploads, so
        /// their recent lists, MRUs and default queries stay apart.
        /// </summary>
        private AtlasUserDataSource _userDataSource = new AtlasUserDataSource();
        private AtlasUserDataSource _uploadDataSource = new AtlasUserDataSource();
        private AtlasControlSettings _taskPaneSettings = new AtlasControlSettings();
        private AtlasControlSettings _navigatorPaneSettings = new AtlasControlSettings();
        private Dictionary<HostAppType, AtlasApplicationSettings> _applicationSettings = new Dictionary<HostAppType, AtlasApplicationSettings>();
        private AtlasReportSettings _reportSettings = new AtlasReportSettings();
        private AtlasGeneralSettings _generalSettings = new AtlasGeneralSettings();
        private AtlasUserFavourites _favourites = new AtlasUserFavourites();
        private AltasUIGrids _uiGridsSettings = new AltasUIGrids();
        private string _userLanguage = "en-us";
        private AtlasUserEDTSettings _edtSettings = new AtlasUserEDTSettings();

        [DataMember]
        public string Version
        {
            get
            {
                // Reads the running application's version from AtlasVersion, so a saved file
                // records the version that wrote it.
                return AtlasVersion.VersionNumber();
            }
            set
            {
                var x = value;
            }
        }

        #endregion

        /// <summary>
        /// Adds one default AtlasApplicationSettings for every HostAppType value, so a new object
        /// has an entry for each host type.
        /// </summary>
        public AtlasUserSettings()
        {
            foreach (HostAppType hat in Enum.GetValues(typeof(HostAppType)))
            {
                ApplicationSettings.Add(hat, new AtlasApplicationSettings());
            }
        }

        [DataMember]
        public AtlasUserDataSource DataSource
        {
            get { return _userDataSource ?? (_userDataSource = new AtlasUserDataSource()); }
            set { _userDataSource = value; }
        }

        [DataMember]
        public AtlasUserDataSource UploadDataSource
        {
            get { return _uploadDataSource ?? (_uploadDataSource = new AtlasUserDataSource()); }
            set { _uploadDataSource = value; }
        }

        [DataMember]
        public AtlasControlSettings TaskPaneSettings
        {
            get { return _taskPaneSettings ?? (_taskPaneSettings = new AtlasControlSettings()); }
            set { _taskPaneSettings = value; }
        }

        [DataMember]
        public AtlasControlSettings NavigatorPaneSettings
        {
            get { return _navigatorPaneSettings ?? (_navigatorPaneSettings = new AtlasControlSettings()); }
            set { _navigatorPaneSettings = value; }
        }

        [DataMember]
        public Dictionary<HostAppType, AtlasApplicationSettings> ApplicationSettings
        {
            get { 
                if (_applicationSettings == null)
                {
                    _applicationSettings = new Dictionary<HostAppType, AtlasApplicationSettings>();
                }

                return _applicationSettings; 
            }
            // After replacing the map, adds a default entry for each HostAppType value that is
            // missing, so an assigned map that lacks some host types still covers them all.
            // Existing entries are kept as they are.
            set 
            { 
                _applicationSettings = value; 
                foreach (HostAppType hat in Enum.GetValues(typeof(HostAppType)))
                {
                    if (!_applicationSettings.ContainsKey(hat))
                        ApplicationSettings.Add(hat, new AtlasApplicationSettings());
                }
            }
        }

        [DataMember]
        public AtlasReportSettings ReportSettings
        {
            get {
                if (_reportSettings == null)
                    _reportSettings = new AtlasReportSettings();

                    return _reportSettings; 
            }
            set
            {
                // A null assignment becomes a new default instance at once, whereas most other
                // setters here keep the null until the next read.
                _reportSettings = value;
                if (_reportSettings == null)
                    _reportSettings = new AtlasReportSettings();
            }
        }

        [DataMember]
        public AtlasGeneralSettings GeneralSettings
        {
            get { return _generalSettings ?? (_generalSettings = new AtlasGeneralSettings()); }
            set { _generalSettings = value; }
        }

        [DataMember]
        public AtlasUserFavourites Favourites
        {
            get { return _favourites ?? (_favourites = new AtlasUserFavourites()); }
            set { _favourites = value; }
        }

        [DataMember]
        public AltasUIGrids UIGridsSettings
        {
            get { return _uiGridsSettings ?? (_uiGridsSettings = new AltasUIGrids()); }
            set { _uiGridsSettings = value; }
        }

        [DataMember]
        public AtlasUserEDTSettings EDTSettings
        {
            get { return _edtSettings ?? (_edtSettings = new AtlasUserEDTSettings()); }
            set { _edtSettings = value; }
        }

        /// <summary>
        /// Has AtlasUserSettingsLoader write this object into a memory stream and rewinds it, so
        /// XmlDocument.Load reads from the first byte instead of the end. The parsed document is
        /// returned, and the stream is disposed once loading finishes.
        /// </summary>
        public XmlDocument Serialize()
        {
            XmlDocument xmlDoc = null;
            using (MemoryStream memStream = new MemoryStream())
            {
                xmlDoc = new XmlDocument();
                AtlasUserSettingsLoader.Save(this, memStream);
                memStream.Position = 0;
                xmlDoc.Load(memStream);
            }

            return xmlDoc;
        }


        /// <summary>
        /// Writes the serialized document to fileName as indented XML with Encoding.Unicode, which
        /// is UTF-16, creating or overwriting the file.
        /// </summary>
        public void SaveSettings(string fileName)
        {
            XmlTextWriter xwrtr = new XmlTextWriter(fileName, Encoding.Unicode);
            xwrtr.Formatting = Formatting.Indented;

            XmlDocument xmlDoc = Serialize();
            xmlDoc.WriteTo(xwrtr);
            xwrtr.Close();
        }

        public void SaveSettings()
        {
            AtlasFile.SaveWithBak(Serialize(), USER_SETTINGS_FILENAME);
        }

        /// <summary>
        /// Reads the settings file through AtlasFile when it exists and rebuilds the object with
        /// AtlasUserSettingsLoader. Otherwise it returns a new object with all defaults and writes
        /// nothing.
        /// </summary>
        public static AtlasUserSettings Load()
        {
            // Load user settings
           string userSettingsPath = USER_SETTINGS_FILENAME;
           AtlasUserSettings aus = null;
           if (AtlasFile.FileExists(userSettingsPath))
           {
               // The stream is opened for read and write but only read from here, and the using
               // block closes it after loading.
               using (AtlasFileStream aStream = AtlasFile.OpenStream(userSettingsPath, FileMode.Open, FileAccess.ReadWrite))
               {
                   aus = AtlasUserSettingsLoader.Load(aStream);
               }
           }
           else
           {
               // Create user settings
               aus = new AtlasUserSettings();
           }

           return aus;
        }


        private string _verNumber;
        [DataMember]
        public string SharedConfigFilePath
        {
            get { return _verNumber; }
            set { _verNumber = value; }
        }

        [DataMember]
        public string UserLanguage
        {
            get { return _userLanguage; }
            set { _userLanguage = value; }
        }

    }
}
