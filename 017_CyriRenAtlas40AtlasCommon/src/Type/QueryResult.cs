using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using System.Data;
using CyriRen.Atlas40.AtlasCommon.Type;
using System.Dynamic;
using CyriRen.Atlas40.AtlasCommon.AxType;

namespace CyriRen.Atlas40.AtlasCommon.Type {
    /// <summary>
    /// Represents a query result. Created by <see cref="CyriRen.Atlas40.AtlasCommon.Type.Query"/> instance.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(Time))]
    [KnownType(typeof(QueryResultImpl))]
    public abstract class QueryResult : IQueryResult {

        [DataMember]
        private const string INVALID_INDEX_EXCEPTION_MESSAGE = "Call the Read method to read the next set of values.";

        [DataMember]
        private const string INVALID_FIELD_KEY_EXCEPTION_MSG = "Invalid field key.";
        
        [DataMember]
        private Query _query;
        /// <summary>
        /// This cache is not a DataMember, so it is null after deserialization and ToDataTable
        /// rebuilds it from the values.
        /// </summary>
        private DataTable _dataTable;

        ///<summary>
        ///Represents what is in the query columns. The column list is a string representation of the fields in the query.
        ///</summary>
        [DataMember]
        private List<string> _fieldKeys = new List<string>();

        /// <summary> 
        /// Represents the column data of the query. 
        /// </summary>
        [DataMember]
        private List<FieldOutputField> _fields = new List<FieldOutputField>();

        /// <summary> 
        /// Represents the row data of the query. 
        /// </summary>
        [DataMember]
        private List<List<Object>> _values = new List<List<Object>>();

        /// <summary> 
        /// Indicates the current index of the row data. 
        /// </summary>
        [DataMember]
        private int _currentIndex = -1;

        /// <summary>
        /// Lambda Functions
        /// </summary>
        private DynamicLinqGenerator _queryFunctions = new DynamicLinqGenerator();

        /// <summary>
        /// Constructor for this class. The column data list
        /// and <see cref="CyriRen.Atlas40.AtlasCommon.Type.Query"/> of this class is initialized using the value of the parameter query.
        /// Moreover, one row list is initialized for each output field
        /// of the <see cref="CyriRen.Atlas40.AtlasCommon.Type.Query"/> instance.
        /// </summary>
        /// <param name="query">To come from <see cref="CyriRen.Atlas40.AtlasCommon.Type.Query"/></param>
        protected QueryResult(Query query) {
            _query = query;

            foreach (DataSource dataSource in query.DataSources) {
                // Keys, fields and value lists are added together, so one position addresses the
                // same column in all three lists. Values are stored column by column as
                // _values[column][row].
                foreach (FieldOutputField field in dataSource.OutputFields.Values) {
                    FieldKeys.Add(field.Key);
                    _fields.Add(field);
                    _values.Add(new List<Object>());
                }
            }
        }

        /// <summary>
        /// Instantiates a new class and sets <code>Query</code> and list of 
        /// values from the passed <code>Query</code> and result set.
        /// </summary>
        /// <param name="query"><code>Query</code> object</param>
        /// <param name="resultSet">List of field key/value pairs (<code>Dictionary<string, string></code>(</param>
        protected QueryResult(Query query, IEnumerable<Dictionary<string, Object>> resultSet)
            : this(query) {
            // Each dictionary becomes one row, in enumeration order.
            foreach (Dictionary<string, Object> dict in resultSet) {
                Next();
                foreach (string key in FieldKeys) {
                    // Every field key must be present in each dictionary, otherwise the indexer
                    // throws KeyNotFoundException.
                    Add(key, dict[key]);
                }
            }
        }

        /// <summary>
        /// Instantiates a new class and sets <code>Query</code> and list of 
        /// values from the passed <code>IQueryResult</code> list.
        /// </summary>
        /// <param name="query"><code>Query</code> object</param>
        /// <param name="queryResultList">List of <code>IQueryResult</code> objects</param>
        protected QueryResult(Query query, List<IQueryResult> queryResultList)
            : this(query) {
            foreach (IQueryResult queryResult in queryResultList) {
                // Each source result is rewound and then read to the end, so its reader is left
                // past its last row.
                queryResult.InitReader();
                while (queryResult.Read()) {
                    Next();
                    foreach (string key in FieldKeys) {
                        Add(key, queryResult.GetValue(key));
                    }
                }
            }
        }

        /// <summary>
        /// Instantiates a new class and sets <code>Query</code> and list of 
        /// values from the passed <code>DataTable</code>.
        /// </summary>
        /// <param name="query"><code>Query</code> object</param>
        /// <param name="dataTable"><code>DataTable</code> query result</param>
        protected QueryResult(Query query, DataTable dataTable)
            : this(query) {
            CopyFromDataTable(dataTable);
        }

        /// <summary>
        /// Returns the query.
        /// <value><seealso cref="CyriRen.Atlas40.AtlasCommon.Type.Query"/></value>
        /// </summary>
        public Query Query { get { return _query; } }
      
        /// <summary>
        /// Returns the array of column datas in String.
        /// <value><seealso cref="System.Collections.Generic.List{T}" /></value>
        /// </summary>
        public List<String> FieldKeys {
            get { return _fieldKeys; }
        }

        /// <inheritdoc/>
        public FieldOutputField GetField(string key) {

            FieldOutputField result = null;

            if (_fieldKeys.Contains(key)) {
                // Returns null for an unknown key rather than throwing.
                result = _fields[_fieldKeys.IndexOf(key)];
            }

            return result;
        }

        /// <inheritdoc/>
        public bool ContainsValue(string fieldKey, object value) {
            bool result;

            if (FieldKeys.Contains(fieldKey)) {
                int pos = FieldKeys.IndexOf(fieldKey);
                // Compares the raw stored values with Equals, so a boxed int 5 does not match a
                // long 5, and the Time and date conversions of GetValue do not apply.
                result = _values[pos].Contains(value);
            }
            else {
                throw new Exception(INVALID_FIELD_KEY_EXCEPTION_MSG + " - " + fieldKey);
            }

            return result;
        }

        /// <inheritdoc/>
        public void ReadMatchedValue(string fieldKey, Object value) {

            if (FieldKeys.Contains(fieldKey)) {
                int keyPos = FieldKeys.IndexOf(fieldKey);
                // When no row matches, IndexOf returns -1, which leaves the reader before the
                // first row, as InitReader does.
                _currentIndex = _values[keyPos].IndexOf(value);
            }
            else {
                throw new Exception(INVALID_FIELD_KEY_EXCEPTION_MSG + " - " + fieldKey);
            }
        }

        /// <inheritdoc/>
        public void AddColumn(FieldOutputField field) {
            FieldKeys.Add(field.Key);
            _fields.Add(field);
            // The new column gets one null per existing row so all column lists keep the same
            // length. Count reads the first column, so this throws when there are no columns yet.
            _values.Add(new List<Object>(new Object[Count()]));
        }

        /// <inheritdoc/>
        public void AddColumn(Query query, FieldOutputField field) {
            // The replaced query also supplies the table name, the sort columns and the query XML
            // used later.
            _query = query;
            AddColumn(field);
        }

        /// <inheritdoc/>
        public void RemoveColumn(string fieldKey) {

            if (FieldKeys.Contains(fieldKey)) {

                int keyPos = FieldKeys.IndexOf(fieldKey);
                _values.RemoveAt(keyPos);
                _fields.RemoveAt(keyPos);
                _fieldKeys.RemoveAt(keyPos);
            }
            else {
                throw new Exception(INVALID_FIELD_KEY_EXCEPTION_MSG + " - " + fieldKey);
            }
        }

        /// <summary>
        /// Wraps this object into the XML format of <code>QueryResult</code>.
        /// </summary>
        /// <returns><code>XmlDocument</code> version of this object</returns>
        public XmlDocument toXml() {
            XmlDocument document = new XmlDocument();

            XmlElement rootElem = document.CreateElement("QueryResult");
            rootElem.SetAttribute("Count", Count().ToString());

            // Reading all rows leaves the index past the last row, so callers must reset it before
            // reading again.
            InitReader();

            XmlElement recordElem;
            XmlElement fieldElem;
            while (Read()) {
                recordElem = document.CreateElement("Record");
                rootElem.AppendChild(recordElem);

                foreach (string key in FieldKeys) {
                    fieldElem = document.CreateElement("Field");
                    fieldElem.SetAttribute("Key", key);
                    fieldElem.InnerText = GetStringValue(key);
                    recordElem.AppendChild(fieldElem);
                }
            }

            document.AppendChild(rootElem);

            XmlDocument queryDoc = _query.toXml();
            XmlNode queryNode = queryDoc.SelectSingleNode("Query");
            queryNode = document.ImportNode(queryNode, true);
            // The query's XML follows the records as the last child of the root.
            rootElem.AppendChild(queryNode);

            return document;
        }

        public void Sort() {

            // With no sort columns the rows keep their order.
            List<SortProperty> sortProperties = ExtractSortProperties(this.Query);

            if (sortProperties.Count > 0) {

                //sort using DataView
                _dataTable = null;
                DataTable resultTable = ToDataTable();

                String dataViewSortExp = string.Empty;

                //create sort expression
                int counter = 0;
                foreach (SortProperty sortProperty in sortProperties) {
                    // The first pass formats onto an empty string, so the expression starts with a
                    // space, e.g. " Name ASC, Amount DESC". Earlier columns take priority, and any
                    // order other than Ascending becomes DESC.
                    dataViewSortExp = string.Format("{0} {1} {2}", dataViewSortExp, sortProperty.Key, (sortProperty.SortOrder.Equals(SortOrder.Ascending.ToString()) ? "ASC" : "DESC"));
                    counter++;
                    if (counter < sortProperties.Count) {
                        dataViewSortExp += ",";
                    }
                }

                resultTable.DefaultView.Sort = dataViewSortExp;

                // Replacing the cache means later ToDataTable calls return the sorted table.
                _dataTable = resultTable.DefaultView.ToTable();

                // Next increments the index before it appends, so the index must restart at -1 for
                // CopyFromDataTable to refill rows 0, 1, 2 and so on.
                InitReader();
                foreach (List<Object> list in _values) {
                    list.Clear();
                }

                //sort
                CopyFromDataTable(_dataTable);

            }
        }

        /// <summary>
        /// Copies the table values to the <code>QueryResult</code> value.
        /// </summary>
        /// <param name="dataTable"><code>DataTable</code> object to copy from</param>
        private void CopyFromDataTable(DataTable dataTable) {
            foreach (DataRow dataRow in dataTable.Rows) {
                Next();
                foreach (string fieldKey in FieldKeys) {
                    // DBNull becomes null so stored values match the other constructors. A field
                    // key missing from the table's columns throws.
                    Add(fieldKey, dataRow[fieldKey].Equals(DBNull.Value) ? null : dataRow[fieldKey]);
                }
            }
        }

        private static readonly DateTime AX_NULL_DATETIME = new DateTime(1900, 1, 1);

        /// <inheritdoc/>
        public Object GetValue(string fieldKey) {

            // Check if there is any value.
            if (_currentIndex == -1) {
                // Thrown before the first Read or Next, and after InitReader.
                throw new Exception(INVALID_INDEX_EXCEPTION_MESSAGE);
            }

            Object value;
            if (FieldKeys.Contains(fieldKey)) {
                int keyPos = FieldKeys.IndexOf(fieldKey);
                value = _values[keyPos][_currentIndex];
                FieldOutputField field = GetField(fieldKey);

                // Time fields stored as Int32 are wrapped in a Time when read. Other stored types
                // pass through unchanged.
                if (field != null && field.Type.Equals(typeof(Time).Name)) {
                    if (value != null) {
                        if (value is Int32) {
                            value = new Time((Int32)value);
                        }
                    }
                } 
                // Values equal to this placeholder date are returned as null, so ToDataTable
                // stores them as DBNull.
                if ((value != null) && (value.GetType().Equals(typeof(DateTime))) && value.Equals(AX_NULL_DATETIME)) {
                    value = null;
                }
                if ((value != null) && (value.GetType().Equals(typeof(DateTime))) && value.Equals(new DateTime(1900, 1, 1))) {
                    value = null;
                }
                if ((value != null) && value is DateTime) {
                    // SpecifyKind only labels the value as UTC. The clock time is not converted.
                    value = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
                }
            }
            else {
                throw new Exception(INVALID_FIELD_KEY_EXCEPTION_MSG + " - " + fieldKey);
            }

            return value;
        }

        /// <inheritdoc/>
        public string GetStringValue(string fieldKey) {

            // An unknown key gives index -1 here, so this throws ArgumentOutOfRangeException
            // instead of the invalid-key exception.
            IField field = _fields[FieldKeys.IndexOf(fieldKey)];

            return GetStringValue(fieldKey, field.FormatString);
        }


        /// <summary>
        /// Returns the format string of a field given a column index
        /// </summary>
        /// <param name="fieldKey">column index</param>
        /// <returns>format string</returns>
        public string GetFieldFormatString(string fieldKey) {

            // An unknown key gives index -1, so this throws ArgumentOutOfRangeException.
            return _fields[FieldKeys.IndexOf(fieldKey)].FormatString;
        }

        /// <inheritdoc/>
        public string GetStringValue(string fieldKey, string format) {

            string value = null;

            Object origValue = GetValue(fieldKey);

            if (origValue != null) {
                System.Type type = origValue.GetType();

                if (!string.IsNullOrEmpty(format)) {

                    // A format applies only to int, DateTime, double and long. Other types use
                    // plain ToString, and a null value returns null.
                    if (type.Equals(typeof(int))) {
                        value = ((int)origValue).ToString(format, Thread.CurrentThread.CurrentCulture);
                    }
                    else if (type.Equals(typeof(DateTime))) {
                        value = ((DateTime)origValue).ToString(format, Thread.CurrentThread.CurrentCulture);
                    }
                    else if (type.Equals(typeof(double))) {
                        value = ((double)origValue).ToString(format, Thread.CurrentThread.CurrentCulture);
                    }
                    else if (type.Equals(typeof(long))) {
                        value = ((long)origValue).ToString(format, Thread.CurrentThread.CurrentCulture);
                    }
                    else {
                        value = origValue.ToString();
                    }

                }
                else {

                    if (type.Equals(typeof(int))) {
                        // N00 groups digits without decimals, e.g. 1234 gives "1,234" in en-US.
                        // N02 keeps two decimals, e.g. 1234.5 gives "1,234.50".
                        value = ((int)origValue).ToString("N00", Thread.CurrentThread.CurrentCulture);
                    }
                    else if (type.Equals(typeof(DateTime))) {
                        value = ((DateTime)origValue).ToString("G", Thread.CurrentThread.CurrentCulture);
                    }
                    else if (type.Equals(typeof(double))) {
                        value = ((double)origValue).ToString("N02", Thread.CurrentThread.CurrentCulture);
                    }
                    else if (type.Equals(typeof(long))) {
                        value = ((long)origValue).ToString("N00", Thread.CurrentThread.CurrentCulture);
                    }
                    else {
                        value = origValue.ToString();
                    }

                }
            }

            return value;
        }

        /// <inheritdoc/>
        public bool Read() {

            // After the last row the index stays past the end and keeps growing on further calls,
            // so GetValue throws until InitReader or MoveTo resets it.
            bool result = false;

            // Increment the current index in order to get the next row values.
            _currentIndex++;

            // Check if the current index is greater than the current row count.
            // When it is greater, return false to inform that the given row sets are
            // all fetched.
            if (_currentIndex < _values[0].Count) {
                result = true;
            }

            return result;
        }


        /// <inheritdoc/>
        public void Add(string fieldKey, Object value) {
            if (FieldKeys.Contains(fieldKey)) {
                int pos = FieldKeys.IndexOf(fieldKey);
                List<Object> result = _values[pos];
                // Writes into the slot Next created. Calling this without Next first fails with
                // ArgumentOutOfRangeException.
                result[_currentIndex] = value;
            }
            else {
                throw new Exception(INVALID_FIELD_KEY_EXCEPTION_MSG + " - " + fieldKey);
            }
        }

        /// <inheritdoc/>
        public void Next() {
            // Appending null to every column keeps the lengths equal, and the new row becomes the
            // current one.
            _currentIndex++;

            foreach (List<Object> values in _values) {
                values.Add(null);
            }
        }

        /// <inheritdoc/>
        public int Index { get { return _currentIndex; } }


        /// <inheritdoc/>
        public void MoveTo(int index) {
            // Only existing rows are accepted, so on an empty result every index throws.
            if ((index >= 0) && (index < Count())) {
                _currentIndex = index;
            }
            else {
                throw new Exception("Invalid index");
            }
        }

        /// <inheritdoc/>
        public void InitReader() {
            _currentIndex = -1;
        }

        /// <inheritdoc/>
        public int Count() {
            // Rows are counted from the first column. With no columns this throws
            // ArgumentOutOfRangeException.
            return _values[0].Count;
        }

        /// <inheritdoc/>
        public DataTable ToDataTable() {

            //cache the table value
            if (_dataTable == null) {

                // The table is built once and then returned as is. Add, Next, RemoveIndex and
                // RemoveRange do not update it.
                _dataTable = new DataTable(this.Query.PrimaryDataSource.Name);

                foreach (FieldOutputField field in _fields) {
                    _dataTable.Columns.Add(new DataColumn(field.Key, TypeUtil.DataType(field.Type)));
                }

                //get current index
                int prevIndex = this.Index;

                // Building the table walks the reader, so the caller's position is saved before
                // and restored after.
                InitReader();
                while (Read()) {
                    DataRow tableRow = _dataTable.NewRow();
                    foreach (string fieldKey in FieldKeys) {
                        // Values go through GetValue, so placeholder dates become DBNull and dates
                        // are marked UTC.
                        tableRow[fieldKey] = GetValue(fieldKey) ?? DBNull.Value;
                    }

                    _dataTable.Rows.Add(tableRow);
                }

                //restore current index
                _currentIndex = prevIndex;
            }

            return _dataTable;
        }

        /// <summary>
        /// Extracts the sort properties from the specified query.
        /// </summary>
        /// <param name="query"><see cref="Query"/>.</param>
        /// <returns><see cref="List{SortProperty}"/>.</returns>
        private static List<SortProperty> ExtractSortProperties(Query query) {

            SortProperty sortProp;
            List<SortProperty> sortProperties = new List<SortProperty>();
            foreach (Column column in query.Columns) {
                // Only columns with a sort order take part, and their column order sets the sort
                // priority.
                if (!(column.SortOrder == SortOrder.None)) {
                    sortProp = new SortProperty();

                    //Since a column from query can only have one field at most, 
                    //we can just extract the first field from the list
                    sortProp.Key = column.Fields[0].Key;

                    sortProp.SortOrder = column.SortOrder.ToString();
                    sortProperties.Add(sortProp);
                }
            }

            return sortProperties;
        }

        #region function implementation

        /// <inheritdoc/>
        public double RunBalance(Query query) {
            // DataContract deserialization skips fields without DataMember and does not run their
            // initializers, so on a deserialized instance this generator is null and is created on
            // first use.
            if (_queryFunctions == null) _queryFunctions = new DynamicLinqGenerator(); // after serialization...
            return _queryFunctions.RunBalance(this, query);
        }

        /// <inheritdoc/>
        public string[] RunTable(Query query, List<Aot> aots) {
            // Same as in RunBalance: the generator is null after deserialization.
            if (_queryFunctions == null) _queryFunctions = new DynamicLinqGenerator(); // after serialization...
            return _queryFunctions.RunTable(this, query, aots);
        }

        /// <inheritdoc/>
        public QueryResult FilterResult(Query query) {
            // Same as in RunBalance: the generator is null after deserialization.
            if (_queryFunctions == null) _queryFunctions = new DynamicLinqGenerator(); // after serialization...
            return _queryFunctions.FilterResult(this, query);
        }

        #endregion

        /// <inheritdoc/>
        public override string ToString() {

            string value = string.Empty;

            // Returns an empty string when no row is current.
            if (_currentIndex != -1) {

                int counter = 0;
                foreach (string fieldKey in FieldKeys) {
                    // Null values give an empty entry, e.g. "a, , c".
                    string tmpValue = GetStringValue(fieldKey);

                    if (tmpValue == null) {
                        tmpValue = string.Empty;
                    }
                    value += tmpValue;

                    if (counter < FieldKeys.Count - 1) {
                        value += ", ";
                    }
                    counter++;
                }
            }

            return value;
        }

        public void RemoveIndex(int index) {
            if (_values != null) {
                foreach (List<Object> values in _values) {
                    // The current index is not shifted by the removal, so it then points at the
                    // row that followed. It is clamped into the remaining rows, or set to -1 when
                    // none are left. For example, with 3 rows, current index 2 and row 0 removed,
                    // 2 rows remain and the index becomes 1.
                    values.RemoveAt(index);
                }
                //if current index have been removed -> set to beginning
                if (_currentIndex < -1) _currentIndex = -1;
                int count = Count();
                //if current index is out of range -> set to last
                if (_currentIndex >= count) _currentIndex = count - 1;
            }
        }

        public void RemoveRange(int startIndex, int count) {
            if (_values != null) {
                foreach (List<Object> values in _values) {
                    // Same clamping as RemoveIndex. For example, at index 4 of 5 rows,
                    // RemoveRange(0, 2) leaves 3 rows and sets the index to 2.
                    values.RemoveRange(startIndex, count);
                }
                //if current index have been removed -> set to beginning
                if (_currentIndex < -1) _currentIndex = -1;
                int num = Count();
                //if current index is out of range -> set to last
                if (_currentIndex >= num) _currentIndex = num - 1;
            }
        }

    }

    /// <summary>
    ///  Subclass of <code>QueryResult</code>. Doesn't override any of <code>QueryResult</code>'s methods.
    /// </summary>
    /// <seealso cref="CyriRen.Atlas40.AtlasCommon.Type.QueryResult"/>
    /// <seealso cref="CyriRen.Atlas40.AtlasCommon.Type.IQueryResult"/>
    [Serializable]
    [DataContract]
    public class QueryResultImpl : QueryResult {
        /// <summary>
        /// QueryResult lists this concrete type as a KnownType so the serializer can restore
        /// instances of it.
        /// </summary>
        public QueryResultImpl(Query query) : base(query) { }
        public QueryResultImpl(Query query, IEnumerable<Dictionary<string, Object>> resultSet) :
            base(query, resultSet) { }
        public QueryResultImpl(Query query, List<IQueryResult> queryResultList) :
            base(query, queryResultList) { }
        public QueryResultImpl(Query query, DataTable queryDataTable) :
            base(query, queryDataTable) { }
    }
}
