using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
    /// <summary>
    /// Class that describes a query. Used in AtlasSrv and AxaptaBridgeSrv
    /// </summary>
    /// <remarks>
    /// Used in AxaptaBridge and AtlasSrv
    /// </remarks>
    [Serializable]
    [DataContract]
    [KnownType(typeof(QueryImpl))]
    [KnownType(typeof(DataConnection))]
    public abstract class Query : IQuery
    {
        /// <summary>
        /// Property: Collection of all ATTRIBUTES that belongs to this WebQuery
        /// </summary>
        public Dictionary<AtlasQueryAttributeName, string> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }
        /// <summary>
        /// Returns all the datasources. Use AddDataSource method to add data sources
        /// </summary>
        public List<DataSource> DataSources
        {
            get { return new List<DataSource>(_dataSources.Values); }
            set { foreach (DataSource dataSource in value) AddDataSource(dataSource); }
        }
        /// <summary>
        /// This method includes new datasource
        /// </summary>
        /// <param name="dataSource">DataSource</param>
        public void AddDataSource(DataSource dataSource)
        {
            var key = dataSource.Key;
            // A duplicate key throws ArgumentException from Dictionary.Add before any occurrence
            // count or short key is recorded, so a rejected data source leaves no trace.
            _dataSources.Add(key, dataSource);

            //generate _dataSourceOccurence piece de code utilisee pour la generation des Aliases sqls dans AXAPTABRIDGE
            var table = key.Split('~')[key.Split('~').Length - 1];
            var axTableName = table.Split('.')[1];
            // Each table gets a 1-based running count, stored as the data source's Index. Three
            // data sources on "CustTable" get Index 1, 2 and 3, which keeps the generated SQL
            // aliases distinct.
            if (_dataSourceOccurence.ContainsKey(axTableName))
            {
                _dataSourceOccurence[axTableName] = _dataSourceOccurence[axTableName] + 1;
                dataSource.Index = _dataSourceOccurence[axTableName];
            }
            else
            {
                _dataSourceOccurence.Add(axTableName, 1);
                dataSource.Index = 1;
            }

            // The short key drops everything up to and including the first '~'. For example,
            // "A~B~X.CustTable" becomes "B~X.CustTable", and a key without '~' is its own short
            // key.
            var shortKey = key.IndexOf('~').Equals(-1) ? key : key.Substring(key.IndexOf('~') + 1);
            // When two keys share a short key, the first one registered wins, and later ones can
            // only be reached through their full key.
            if (!_dsShortKey.ContainsKey(shortKey))
            {
                _dsShortKey.Add(shortKey, key);
            }
        }
        /// <summary>
        /// Returns the number of datasources inside this query
        /// </summary>
        public int DataSourcesCount
        {
            get { return _dataSources.Count; }
        }
        /// <summary>
        /// returns true if the current data source do exists
        /// </summary>
        /// <param name="dataSourceKey">data source key</param>
        /// <returns>true if existing</returns>
        public bool ContainsDataSource(string dataSourceKey)
        {
            return _dataSources.ContainsKey(dataSourceKey);
        }
        /// <summary>
        /// Returns the DataSource using its Key
        /// </summary>
        /// <param name="dataSourceKey">dataSource Key</param>
        /// <returns>dataSource</returns>
        public DataSource GetDataSource(string dataSourceKey)
        {
            DataSource result = null;
            if (_dataSources.ContainsKey(dataSourceKey))
            {
                result = _dataSources[dataSourceKey];
            }
            return result;
        }
        /// <summary>
        /// Returns the DataSource using its Short Key
        /// </summary>
        /// <param name="dataSourceShortKey">dataSource Key</param>
        /// <returns>dataSource</returns>
        public DataSource GetDataSourceShortKey(string dataSourceShortKey)
        {
            DataSource result = null;
            if (_dsShortKey.ContainsKey(dataSourceShortKey))
            {
                // The short-key map stores full keys as objects, so lookup goes through it to the
                // full key and then to _dataSources. If that full key is no longer in
                // _dataSources, this indexer throws KeyNotFoundException.
                result = _dataSources[_dsShortKey[dataSourceShortKey].ToString()];
            }
            return result;
        }
        /// <summary>
        /// This method clears the list of data sources from the web query
        /// </summary>
        public void ClearDataSources()
        {
            _primaryDataSource = null;
            _dataSources = new Dictionary<string, DataSource>();
            _dsShortKey = new Dictionary<string, object>();
        }
        /// <summary>
        /// Property: returns the root DataSource (the first datasource)
        /// </summary>
        public DataSource PrimaryDataSource
        {
            // The primary data source is whichever value the dictionary enumerates first. It is
            // cached on first read and is reset only by ClearDataSources.
            get
            {
                if (_primaryDataSource == null && !_dataSources.Count.Equals(0))
                {
                    foreach (DataSource dataSource in _dataSources.Values)
                    {
                        _primaryDataSource = dataSource;
                        break;
                    }
                }
                return _primaryDataSource;
            }
        }
        /// <summary>
        /// Property: Returns all the "Columns" of the web query
        /// </summary>
        public List<Column> Columns
        {
            get
            {
                return _columns;
            }
            set
            {
                _columns = value;
                // Every output field's DataSourceKey must already be registered, or the indexer
                // throws KeyNotFoundException, so data sources must be added before columns are
                // set. A field whose key a data source already holds is not added again.
                foreach (var column in _columns)
                {
                    foreach (FieldOutputField outputField in column.Fields)
                    {
                        if (!_dataSources[outputField.DataSourceKey].OutputFields.ContainsKey(outputField.Key))
                        {
                            _dataSources[outputField.DataSourceKey].OutputFields.Add(outputField.Key, outputField);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Contains report returned by the query
        /// </summary>
        public string Report
        {
            get
            {
                var result = string.Empty;
                // Only the first output object counts as the report. An empty list yields
                // string.Empty.
                if (!OutputObjects.Count.Equals(0))
                {
                    result = OutputObjects[0];
                }
                return result;
            }
        }
        #region Output Objects

        /// <summary>
        /// List of objects returned by the query.
        /// </summary>
        public List<string> OutputObjects
        {
            get { return _outputObjects; }
            set { _outputObjects = value; }
        }

        #endregion
        #region AtlasWeb DataViews (HTML Reports)

        public Dataview DefaultDrillDown
        {
            get
            {
                // DataContract deserialization does not run field initializers, so the list can be
                // null here. It is rebuilt with 6 slots: slot 0 holds the default drill-down and
                // slots 1 to 5 hold snapshots.
                if (_dataViews == null) _dataViews = new List<Dataview>(new Dataview[6]);   // Because of serialization issues...
                return _dataViews.Count > 0 ? _dataViews[0] : null;
            }
            set
            {
                if (_dataViews == null) _dataViews = new List<Dataview>(new Dataview[6]);
                if (_dataViews.Count > 0)
                    _dataViews[0] = value;
                else
                    _dataViews.Add(value);
            }
        }

        /// <summary>
        /// Atlas/Analytics snapshots (HTML dataviews)
        /// </summary>
        public Dataview[] Snapshots
        {
            // Snapshots are every slot after 0, including null placeholders.
            get { return _dataViews.GetRange(1, _dataViews.Count - 1).ToArray(); }
            set
            {
                // Slot 0 (the default drill-down) is kept, and all snapshot slots are replaced by
                // the given array.
                _dataViews.RemoveRange(1, _dataViews.Count - 1);
                _dataViews.AddRange(value);
            }
        }

        /// <summary>
        /// Returns the number of html snapshots
        /// (XML snapshots are not included in this count)
        /// </summary>
        public Int32 SnapShotCount
        {
            // The empty slots hold nulls, so only non-null entries are counted as real snapshots.
            get { return Snapshots.Count(t => t != null); }
        }
        #endregion
        #region Properties


        /// <summary>
        /// Property: The kind of query (Plain table, Crosstab, Composite query or chart)
        /// </summary>
        public QueryType QueryType
        {
            get { return _queryType; }
            set { _queryType = value; }
        }
        /// <summary>
        /// Returns the columns that are used for aggregation
        /// </summary>
        public List<Column> AggregationColumns
        {
            get { return _columns.Where(column => !column.Aggregation.Equals(Aggregation.None)).ToList(); }
        }
        /// <summary>
        /// Returns columns expressed in a managed code
        /// </summary>
        public List<Column> ManagedColumns
        {
            get { return _columns.Where(column => column.ColumnType.Equals(ColumnType.ManagedColumn)).ToList(); }
        }
        /// <summary>
        /// Returns columns that are displayed in the final report
        /// </summary>
        public List<Column> OutputColumns
        {
            get { return _columns.Where(column => column.OutputColumn).ToList(); }
        }

        /// <summary>
        /// Returns all columns that are linked to a numeric field
        /// </summary>
        /// <param name="numeric">if <c>true</c>, take only numeric columns, otherwise take only not numeric columns</param>
        /// <returns>list of columns</returns>
        public List<Column> NumericColumns(bool numeric)
        {
            // Only AXField columns are considered, and only their first field decides whether they
            // are numeric.
            return _columns.Where(column => column.ColumnType.Equals(ColumnType.AXField) && column.Fields[0].isNumeric().Equals(numeric)).ToList();
        }

        /// <summary>
        /// returns a column using its key
        /// </summary>
        /// <param name="key">Key corresponds to column.key ALIAS in the sql query</param>
        public Column ColumnGetByKey(string key)
        {
            return _columns.FirstOrDefault(column => column.Key.Equals(key));
        }
        /// <summary>
        /// Method retrieving a column by its Field Key.
        /// </summary>
        public Column ColumnGetByFieldKey(string fieldKey)
        {
            // This is a suffix match on the first field's key, so "AccountNum" matches
            // "DS~Cust.AccountNum". The first matching column in list order is returned, and the
            // length check keeps Substring from getting a negative start.
            return _columns.FirstOrDefault(column => column.ColumnType.Equals(ColumnType.AXField) && column.Fields[0].Key.Length >= fieldKey.Length &&
                                                     column.Fields[0].Key.Substring(column.Fields[0].Key.Length - fieldKey.Length).Equals(fieldKey));
        }

        /// <summary>
        /// Method retrieving a column by its Id.
        /// </summary>
        public Column ColumnGetById(string id)
        {
            return _columns.FirstOrDefault(column => column.Id.Equals(id));
        }
        #endregion Properties

        /// <summary>
        /// Returns an XML document describing the web query
        /// </summary>
        public XmlDocument toXml()
        {
            var xmlQuery = new XmlDocument();

            var xmlQueryElement = xmlQuery.CreateElement("Query");
            xmlQueryElement.SetAttribute("QueryType", _queryType.ToString());

            foreach (KeyValuePair<AtlasQueryAttributeName, string> keyValuePair in _attributes)
            {
                // Each query attribute becomes an XML attribute of the Query element, named after
                // its enum value.
                xmlQueryElement.SetAttribute(keyValuePair.Key.ToString(), keyValuePair.Value);
            }
            xmlQuery.AppendChild(xmlQueryElement);

            var dataConnection = xmlQuery.CreateElement("DataConnection");
            // DataConnection must be non-null here, otherwise a NullReferenceException is thrown.
            dataConnection.SetAttribute("Name", DataConnection.Name);
            foreach (var key in DataConnection.Attributes.Keys)
            {
                var attributeElement = xmlQuery.CreateElement("Attribute");
                attributeElement.SetAttribute("key", key);
                attributeElement.SetAttribute("value", DataConnection.Attributes[key]);
                dataConnection.AppendChild(attributeElement);
            }
            xmlQueryElement.AppendChild(dataConnection);

            // Each data source writes itself directly under the Query element, while columns are
            // grouped under a separate Columns element.
            foreach (DataSource dataSource in _dataSources.Values)
            {
                dataSource.toXml(xmlQuery, xmlQueryElement);
            }

            var xmlColumnsElement = xmlQuery.CreateElement("Columns");

            foreach (Column column in _columns)
            {
                column.toXml(xmlQuery, xmlColumnsElement);
            }

            xmlQueryElement.AppendChild(xmlColumnsElement);

            return xmlQuery;
        }
        #region Analysis
        /// <summary>
        /// Gets a value indicating whether this instance is cross tab.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is cross tab; otherwise, <c>false</c>.
        /// </value>
        public bool IsCrossTab
        {
            // The query type alone is not enough: the query also needs at least one label column
            // and one value column.
            get { return QueryType.Equals(QueryType.ReportCrosstab) && HasCrossTabColumn(Column.CrossTabColumnType.Label) && HasCrossTabColumn(Column.CrossTabColumnType.Value); }
        }

        /// <summary>
        /// Determines whether [has cross tab column] [the specified cross tab type].
        /// </summary>
        /// <param name="crossTabColumnType">Type of the cross tab.</param>
        /// <returns></returns>
        public bool HasCrossTabColumn(Column.CrossTabColumnType crossTabColumnType)
        {
            return _columns.Any(column => column.CrossTab.Equals(crossTabColumnType));
        }

        /// <summary>
        /// gets the number of CrossTab Fields of a given type
        /// </summary>
        public int ICrossTabFieldKey(Column.CrossTabColumnType crossTabColumnType)
        {
            // This counts the columns before the first one of the given type, which is the
            // zero-based position of that column. For the types [None, Label, Value], asking for
            // Value gives 2. If no column has the type, the result is the total column count.
            return _columns.TakeWhile(column => !column.CrossTab.Equals(crossTabColumnType)).Count();
        }

        #endregion
        /// <summary>
        /// Verifies that a DataSourceGrouByField or DataSourceAggregationField exists
        /// </summary>
        /// <returns></returns>
        public bool hasAggregation()
        {
            // This needs at least one data source, because PrimaryDataSource is null when there
            // are none.
            return PrimaryDataSource.hasAggregation();
        }
        /// <summary>
        /// For each data source (child), update the JoinMode
        /// </summary>
        public void UpdateDataSourceJoinMode()
        {
            // The primary data source's own join mode is left unchanged, and only its descendants
            // are updated.
            foreach (DataSource child in PrimaryDataSource.ChildDataSources.Values)
            {
                UpdateDataSourceJoinMode(child);
            }
        }

        /// <summary>
        /// has multi column
        /// </summary>
        public bool hasMultiColumn()
        {
            // The attribute value must be "True" or "False" (in any case), otherwise bool.Parse
            // throws FormatException.
            return _columns.Any(column => column.Attributes.ContainsKey(ColumnAttributes.MultiColumn) &&
                                          bool.Parse(column.Attributes[ColumnAttributes.MultiColumn]));
        }
        
        /// <summary>
        /// Returns <c>true</c> if the query is cross company enabled. Will always be <c>false</c> with Axapta 4.0
        /// </summary>
        public bool IsCrossCompany(DataPlatform dataPlatform)
        {
            // On platforms other than Ax4, a missing CrossCompany attribute means cross-company is
            // enabled. When the attribute is present, it must parse as a bool.
            return !dataPlatform.Equals(DataPlatform.Ax4) && (!Attributes.ContainsKey(AtlasQueryAttributeName.CrossCompany) || bool.Parse(Attributes[AtlasQueryAttributeName.CrossCompany]));
        }

        /// <summary>
        /// this method updates the DataSource JOINMODE. It's called at the end of the Query Generation
        /// </summary>
        /// <param name="dataSource">dataSource</param>
        /// <returns>true if it is an inner join</returns>
        private static bool UpdateDataSourceJoinMode(DataSource dataSource)
        {
            //if one of the child is "true" or if the range is not 0, then it becomes a INNER JOIN
            var isInnerJoin = dataSource.ChildDataSources.Values.Aggregate(false, (current, ds) => current | UpdateDataSourceJoinMode(ds));
            if (isInnerJoin || dataSource.RangeFields.Count > 0)
            {
                dataSource.JoinMode = DataSourceJoinMode.InnerJoin;
                isInnerJoin = true;
            }
            else
            {
                dataSource.JoinMode = DataSourceJoinMode.OuterJoin;
            }
            return isInnerJoin;
        }
        /// <summary>
        /// This method removes datasources from query object
        /// </summary>
        public void RemoveDataSources(List<string> dataSourceToRemove)
        {
            foreach (string dataSourceKey in dataSourceToRemove)
            {
                // A key that is not present is ignored. Short keys that point to the removed key
                // are dropped, and a cached primary data source with that key is reset.
                _dataSources.Remove(dataSourceKey);
                foreach (var shortKey in _dsShortKey.Where(p => dataSourceKey.Equals(p.Value)).Select(p => p.Key).ToList()) _dsShortKey.Remove(shortKey);
                if (_primaryDataSource != null && dataSourceKey.Equals(_primaryDataSource.Key)) _primaryDataSource = null;
            }
        }

        /// <summary>
        /// Method that returns a List of all Column Fields having a Range.
        /// </summary>
        public List<FieldString> GetRangeFields()
        {
            // This takes the range fields of every data source, in data-source order, as one flat
            // list.
            return _dataSources.Values.SelectMany(ds => ds.RangeFields.Values.Cast<FieldString>()).ToList();
        }

        /// <summary>
        /// Method that clears all OutputFields for all dataSources
        /// </summary>
        public void ClearAllOutputFields()
        {
            foreach (DataSource dataSource in _dataSources.Values)
            {
                dataSource.OutputFields.Clear();
            }
        }
        /// <summary>
        /// Method that clears all Range Fields on each of the DataSources
        /// </summary>
        public void ClearAllRangeFields()
        {
            foreach (DataSource dataSource in _dataSources.Values)
            {
                dataSource.RangeFields.Clear();
            }
        }
        public ReportInsertType ReportInsertMethod
        {
            // The stored text is parsed without regard to case. When the attribute is absent, the
            // enum's default value is returned.
            get { return _attributes.ContainsKey(AtlasQueryAttributeName.ReportInsertMethod) ? (ReportInsertType)Enum.Parse(typeof (ReportInsertType), _attributes[AtlasQueryAttributeName.ReportInsertMethod], true) : default(ReportInsertType) ; }
            set { _attributes[AtlasQueryAttributeName.ReportInsertMethod] = value.ToString(); }
        }
        public string DataAreaId
        {
            get { return _attributes.ContainsKey(AtlasQueryAttributeName.DataAreaId) ? _attributes[AtlasQueryAttributeName.DataAreaId] : string.Empty; }
            set { _attributes[AtlasQueryAttributeName.DataAreaId] = value; }
        }

        public bool ShowReportTitle
        {
            // The stored text must parse as a bool, and a missing attribute means false.
            get { return _attributes.ContainsKey(AtlasQueryAttributeName.ShowReportTitle) ? bool.Parse(_attributes[AtlasQueryAttributeName.ShowReportTitle]) : false; }
            set { _attributes[AtlasQueryAttributeName.ShowReportTitle] = value.ToString(); }
        }

        public string ReportTitle
        {
            get { return _attributes.ContainsKey(AtlasQueryAttributeName.ReportTitle) ? _attributes[AtlasQueryAttributeName.ReportTitle] : string.Empty; }
            set { _attributes[AtlasQueryAttributeName.ReportTitle] = value; }
        }


        public bool ColumnHeadings
        {
            // The stored text must parse as a bool, and a missing attribute means false.
            get { return _attributes.ContainsKey(AtlasQueryAttributeName.ColumnHeadings) ? bool.Parse(_attributes[AtlasQueryAttributeName.ColumnHeadings]) : false; }
            set { _attributes[AtlasQueryAttributeName.ColumnHeadings] = value.ToString(); }
        }

        public string ContentControlTitle
        {
            get { return _attributes.ContainsKey(AtlasQueryAttributeName.ContentControlTitle) ? _attributes[AtlasQueryAttributeName.ContentControlTitle] : string.Empty; }
            set { _attributes[AtlasQueryAttributeName.ContentControlTitle] = value; }
        }

        /// <summary>
        /// Data source for the journal header information
        /// </summary>
        public DataSource JournalHeaderDataSource
        {
            get { return _journalHeaderDataSource; }
            set { _journalHeaderDataSource = value; }
        }

        /// <summary>
        /// Columns for the journal header information
        /// </summary>
        public List<Column> JournalHeaderColumns
        {
            get { return _journalHeaderColumns; }
            set { _journalHeaderColumns = value; }
        }
        /// <summary>
        /// DataConnection
        /// </summary>
        public IDataConnection DataConnection
        {
            get { return _dataConnection; }
            set { _dataConnection = value; }
        }

        /// <summary>
        /// OnDesrialized - Temporary fix for the datasource serialization
        /// </summary>
        /// <param name="sc"></param>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext sc)
        {
            if (DataConnection == null)
            {
                // This finishes the dictionary's own deserialization so that its Values can be
                // enumerated inside this callback.
                _dataSources.OnDeserialization(this);

                if (_dataSources != null)
                {
                    foreach (var dataSource in _dataSources.Values)
                    {
                        // The primary data source has no parent join, so its fetch mode is left
                        // unchanged.
                        if (dataSource == PrimaryDataSource) continue; //No need to process primary datasource

                        // Fetch mode follows join mode: inner joins fetch one-to-one and outer
                        // joins fetch one-to-many. Any other join mode keeps its fetch mode.
                        if (dataSource.JoinMode == DataSourceJoinMode.InnerJoin) dataSource.FetchMode = DataSourceFetchMode.OneToOne;
                        else if (dataSource.JoinMode == DataSourceJoinMode.OuterJoin) dataSource.FetchMode = DataSourceFetchMode.OneToMany;
                    }
                }
            }
        }
        /// <summary>
        /// DataConnection 
        /// </summary>
        [DataMember]
        private IDataConnection _dataConnection = new DataConnection();
        /// <summary>
        /// Data sources, columns, short keys and occurrence counts are serialized together, so
        /// AddDataSource does not need to be replayed after deserialization.
        /// </summary>
        [DataMember]
        private Dictionary<string, DataSource> _dataSources = new Dictionary<string, DataSource>();
        [DataMember]
        private List<Column> _columns = new List<Column>();
        /// This object contains the collection of objects created by the addToReportX
        /// methods. The collection must be cleared before use.
        private List<string> _outputObjects = new List<string>();
        /// <summary>
        /// _outputObjects has no DataMember, so output objects are not carried across
        /// serialization. Report is read from them, not from this field.
        /// </summary>
        [DataMember]
        private string _report = string.Empty;
        /// this variable contains the correspondence between the Last part of a Key (Short Key) and the entire Key
        [DataMember]
        private Dictionary<string, object> _dsShortKey = new Dictionary<string, object>();
        /// <summary>
        /// AtlasWeb dataview snapshots (HTML dataviews) -- Note that this list is initialized to 6 elements due to the fact
        /// that previous serialization didn't support adding of elements to previously serialized lists.
        /// </summary>
        [DataMember]
        private List<Dataview> _dataViews = new List<Dataview>(new Dataview[6]);
        /// <summary>
        /// Collection of all ATTRIBUTES that belongs to the query
        /// </summary>
        [DataMember]
        private Dictionary<AtlasQueryAttributeName, string> _attributes = new Dictionary<AtlasQueryAttributeName, string>();
        /// Dictionary of datasource and number of occurence
        [DataMember]
        private readonly Dictionary<string, int> _dataSourceOccurence = new Dictionary<string, int>();
        /// <summary>
        /// This variable contains the datasource key
        /// </summary>
        [DataMember]
        private string _dataSourcekey0 = string.Empty;
        /// <summary>
        /// journal header data source
        /// </summary>
        [DataMember]
        private DataSource _journalHeaderDataSource;
        /// <summary>
        /// journal header columns
        /// </summary>
        [DataMember]
        private List<Column> _journalHeaderColumns = new List<Column>();
        /// <summary>
        /// kind of query
        /// </summary>
        [DataMember]
        private QueryType _queryType;
        /// <summary>
        /// The cached primary data source is serialized as well, so after deserialization it need
        /// not be the first value the dictionary enumerates.
        /// </summary>
        [DataMember]
        private DataSource _primaryDataSource;
    }
    /// <summary>
    /// This is the concrete type that is registered as a KnownType so that Query can be
    /// deserialized.
    /// </summary>
    [Serializable]
    [DataContract]
    public class QueryImpl : Query { }
}
