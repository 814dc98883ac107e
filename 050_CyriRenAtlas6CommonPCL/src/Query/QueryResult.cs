using CyriRen.Atlas6.Common.PCL.AtlasType;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6", IsReference = true), KnownType(typeof(UnionQuery)), KnownType(typeof(MasterQuery)), KnownType(typeof(ServerQuery)), KnownType(typeof(DataConnection)), KnownType(typeof(Time))]
    public class QueryResult : IQueryResult
    {
        [DataMember]
        private IServerQuery _serverQuery;

        [DataMember]
        private const string INVALID_INDEX_EXCEPTION_MESSAGE = "Call the Read method to read the next set of values.";

        [DataMember]
        private const string INVALID_FIELD_KEY_EXCEPTION_MSG = "Invalid field key.";

        [DataMember]
        private List<string> _columnNameList = new List<string>();

        [DataMember]
        private List<List<Object>> _values = new List<List<Object>>();

        // -1 means the position is before the first row; Read and Next advance it by one.
        [DataMember]
        private int _currentIndex = -1;

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="query"></param>
        public QueryResult(IServerQuery query)
        {
            // Columns are added per data source in OutputFields order; a row dictionary passed
            // later is matched by field key, not by position.
            _serverQuery = query;
            foreach (var dataSource in query.DataSourcesList)
            {
                foreach (var field in dataSource.OutputFields.Values)
                {
                    ColumnNames.Add(field.Key);
                    _values.Add(new List<object>());
                }
            }
        }

        /// <summary>
        /// Creates a QueryResult from a sequence of dictionaries.
        /// The columns are taken from the output fields of the query; for each row the value of every
        /// column is looked up by its key, and a missing key yields null.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="resultSet"></param>
        public QueryResult(IServerQuery query, IEnumerable<IDictionary<string, object>> resultSet) : this(query)
        {
            foreach (var row in resultSet)
            {
                // Next must come before Add, because Add writes at _currentIndex and the slot only
                // exists once Next has appended a null to every column.
                Next();
                foreach (var columnName in ColumnNames)
                {
                    object value;
                    // A key missing from the row leaves value null, so that column stays null
                    // instead of throwing.
                    row.TryGetValue(columnName, out value);
                    Add(columnName, value);
                }
            }
        }

        /// <summary>
        /// Creates a QueryResult from a sequence of IList`object'.
        ///
        /// The list of columns is taken from the passed columnNames, and each row of the result set
        /// is expected to hold its values in the same order as columnNames.
        /// </summary>
        /// <param name="columnNames"></param>
        /// <param name="resultSet"></param>
        private QueryResult(IList<string> columnNames, IEnumerable<IList<Object>> resultSet)
        {
            ColumnNames.AddRange(columnNames);
            for (var i = 0; i < columnNames.Count; i++)
            {
                _values.Add(new List<object>());
            }
            foreach (var row in resultSet)
            {
                Next();
                for (var i = 0; i < ColumnNames.Count; i++)
                {
                    var columnName = ColumnNames[i];
                    // Each row must hold at least as many values as there are columns; a shorter
                    // row throws an index exception from row[i].
                    Add(fieldKey: columnName, value: row[i]);
                }
            }
        }

        /// <summary>
        /// Creates a QueryResult from a sequence of IList`object' being a server query result set.
        /// 
        /// The elements of each row must be in the same order as the columnNames list.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="columnNames"></param>
        /// <param name="resultSet"></param>
        /// <returns></returns>
        public static QueryResult CreateServerResult(IServerQuery server, IList<string> columnNames, IEnumerable<IList<Object>> resultSet)
        {
            // The object initializer runs after the constructor has filled the rows, so GetValue
            // cannot be called in between without any query set.
            return new QueryResult(columnNames, resultSet) { _serverQuery = server };
        }

        /// <summary>
        /// Creates a QueryResult from a sequence of IList`object' being a Master query result set.
        /// See remarks on the CreateServerResult method.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="columnNames"></param>
        /// <param name="resultSet"></param>
        /// <returns></returns>
        public static QueryResult CreateMasterResult(IMasterQuery query, IList<string> columnNames, IEnumerable<IList<Object>> resultSet)
        {
            return new QueryResult(columnNames, resultSet) { MasterQuery = query };
        }

        /// <summary>
        /// Creates a QueryResult from a sequence of IList`object' being a Union query result set.
        /// See remarks on the CreateServerResult method.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="columnNames"></param>
        /// <param name="resultSet"></param>
        /// <returns></returns>
        public static QueryResult CreateUnionResult(IUnionQuery query, IList<string> columnNames, IEnumerable<IList<Object>> resultSet)
        {
            return new QueryResult(columnNames, resultSet) { UnionQuery = query };
        }

        /// <summary>
        /// Construct the search result object and merge Query results
        /// together with a server query object.
        /// </summary>
        /// <param name="query">Server Query object</param>
        /// <param name="queryResultList">List of QueryResults that we need to merge</param>
        public QueryResult(IServerQuery query, List<IQueryResult> queryResultList)
            : this(query)
        {
            MergeQueryResults(queryResultList);
        }

        /// <summary>
        /// Creates an empty MasterQueryResult
        /// </summary>
        /// <param name="masterQuery">Master to build the result set</param>
        public QueryResult(IMasterQuery masterQuery)
        {
            MasterQuery = masterQuery;
            foreach (var column in masterQuery.Columns)
            {
                // Master result columns are named by ColumnIndex as text, and GetValue later
                // parses that name back with int.Parse to index MasterQuery.Columns.
                ColumnNames.Add(column.ColumnIndex.ToString());
                _values.Add(new List<object>());
            }
        }

        /// <summary>
        /// Create a new QueryResult whose Columns are named by the positions of the passed unionQuery Columns,
        /// whose column data are those from passed queryResultList, and having the passed unionQuery as the original
        /// </summary>
        /// <param name="unionQuery"></param>
        /// <param name="queryResultList"></param>
        public QueryResult(IUnionQuery unionQuery, IList<IQueryResult> queryResultList)
        {
            UnionQuery = unionQuery;
            // Maps a source column name (the master column's ColumnIndex) to this union's
            // position; with union columns whose ColumnIndex is 5 and 7, "5" maps to "0" and "7"
            // maps to "1".
            Dictionary<string, string> columnNameToIndexMap = new Dictionary<string, string>();
            for (var i = 0; i < unionQuery.Columns.Count; i++)
            {
                ColumnNames.Add(i.ToString());
                // Two union columns with the same ColumnIndex make Dictionary.Add throw.
                columnNameToIndexMap.Add(unionQuery.Columns[i].ColumnIndex.ToString(), i.ToString());
                _values.Add(new List<object>());
            }
            foreach (var queryResult in queryResultList)
            {
                // InitReader moves the source back before its first row, so each source is read
                // from its start even if it was read before.
                queryResult.InitReader();
                while (queryResult.Read())
                {
                    Next();
                    foreach (var columnName in queryResult.ColumnNames)
                    {
                        // Every source column must be in the map, or the indexer throws
                        // KeyNotFoundException.
                        Add(columnNameToIndexMap[columnName], queryResult.GetValue(columnName));
                    }
                }
            }
        }

        #region Server Query
        public IServerQuery ServerQuery
        {
            get
            {
                return _serverQuery;
            }
        }
        #endregion

        #region Master Query Implementation
        [DataMember]
        public IMasterQuery MasterQuery
        {
            get;
            set;
        }
        #endregion

        #region Union Query Implementation

        [DataMember]
        public IUnionQuery UnionQuery
        {
            get;
            set;
        }

        #endregion

        #region Query Result Factory methods
        public List<String> ColumnNames
        {
            get
            {
                return _columnNameList;
            }
        }

        public void MergeQueryResults(IList<IQueryResult> queryResultList)
        {
            foreach (var queryResults in queryResultList)
            {
                queryResults.InitReader();
                while (queryResults.Read())
                {
                    Next();
                    foreach (var columnName in ColumnNames)
                    {
                        // Columns the source lacks are filled with null, so sources with differing
                        // column sets can still be merged row by row.
                        Add(columnName, queryResults.ColumnNames.Contains(columnName) ?
                                   queryResults.GetValue(columnName) : null);
                    }
                }
            }
        }

        public void AddColumn(FieldOutputField field)
        {
            ColumnNames.Add(field.Key);
            // The new column is padded with one null per existing row, so all column lists keep
            // the same length.
            _values.Add(new List<object>(new Object[Count()]));
        }

        public Object GetValue(String fieldKey)
        {
            // At -1 no row is current yet; the caller must call Read or Next first.
            if (_currentIndex == -1)
            {
                throw new Exception(INVALID_INDEX_EXCEPTION_MESSAGE);
            }
            Object value;
            if (ColumnNames.Contains(fieldKey))
            {
                var index = ColumnNames.IndexOf(fieldKey);
                value = _values[index][_currentIndex];
                FieldOutputField field = null;
                //See if this is a server query or a master query
                if(ServerQuery != null)
                {
                    //Get field from server query by field key and converts them correctly with the internal time type.
                    field = this.ServerQuery.GetField(fieldKey);
                }
                else if (MasterQuery != null)
                {
                    // For master and union results the field key is a column position as text; a
                    // key that is not a number makes int.Parse throw.
                    var fieldColumn = MasterQuery.Columns[int.Parse(fieldKey)] as FieldColumn;
                    if(fieldColumn != null)
                    {
                        //The fieldColumn contains "underlying" field field
                        field = fieldColumn.Field;
                    }
                }
                else if (UnionQuery != null)
                {
                    var fieldColumn = UnionQuery.Columns[int.Parse(fieldKey)] as FieldColumn;
                    if (fieldColumn != null)
                    {
                        //The fieldColumn contains "underlying" field field
                        field = fieldColumn.Field;
                    }
                }
                else
                {
                    throw new Exception("Either one of a Server, Master or Union query needs to be set.");
                }

                // Time fields come back as int and are wrapped in Time; other ints are returned
                // unchanged.
                if (field != null && field.GetComputedType().Equals("Time") && value != null && value is int)
                {
                    value = new Time((int)value);
                }

                // the AX empty date is returned as null.
                if (value != null && value.GetType().Equals(typeof(DateTime)) && value.Equals(AX_NULL_DATETIME))
                {
                    value = null;
                }

                if (value != null && value is DateTime)
                {
                    // SpecifyKind only relabels the value as UTC; the clock time itself is not
                    // shifted.
                    value = DateTime.SpecifyKind((DateTime) value, DateTimeKind.Utc);
                }
            }
            else
            {
                throw new Exception(string.Format("{0} - '{1}' ({2})", INVALID_FIELD_KEY_EXCEPTION_MSG, fieldKey, string.Join(", ", ColumnNames)));
            }
            return value;
        }

        /// <summary>
        /// Declared after its use, but as a static field it is set before any instance method runs.
        /// </summary>
        private static readonly DateTime AX_NULL_DATETIME = new DateTime(1900, 1, 1);

        public String GetStringValue(String fieldKey, CultureInfo cultureInfo, String format = "")
        {
            String value = null;
            Object valueObject = GetValue(fieldKey);
            if (valueObject != null)
            {
                Type valueType = valueObject.GetType();
                // A Time or any other type ignores format and falls back to ToString.
                if (!String.IsNullOrEmpty(format))
                {
                    if (valueType.Equals(typeof(int)))
                    {
                        value = ((int)valueObject).ToString(format, cultureInfo);
                    }
                    else if (valueType.Equals(typeof(DateTime)))
                    {
                        value = ((DateTime)valueObject).ToString(format, cultureInfo);
                    }
                    else if (valueType.Equals(typeof(double)))
                    {
                        value = ((double)valueObject).ToString(format, cultureInfo);
                    }
                    else if (valueType.Equals(typeof(long)))
                    {
                        value = ((long)valueObject).ToString(format, cultureInfo);
                    }
                    else
                    {
                        value = valueObject.ToString();
                    }
                }
                else
                {
                    if (valueType.Equals(typeof(int)))
                    {
                        // With no format, whole numbers get group separators and no decimals; for
                        // example 1234567 in en-US gives "1,234,567".
                        value = ((int)valueObject).ToString("N00", cultureInfo);
                    }
                    else if (valueType.Equals(typeof(DateTime)))
                    {
                        value = ((DateTime)valueObject).ToString("G", cultureInfo);
                    }
                    else if (valueType.Equals(typeof(double)))
                    {
                        // Doubles default to two decimals with group separators; for example
                        // 1234.5 in en-US gives "1,234.50".
                        value = ((double)valueObject).ToString("N02", cultureInfo);
                    }
                    else if (valueType.Equals(typeof(long)))
                    {
                        value = ((long)valueObject).ToString("N00", cultureInfo);
                    }
                    else
                    {
                        value = valueObject.ToString();
                    }
                }
            }
            return value;
        }

        public Boolean Read()
        {
            Boolean value = false;
            // The index advances even past the end, so after Read returns false the caller must
            // call InitReader or MoveTo before reading again.
            _currentIndex++;
            if (!_values.Count.Equals(0) && _currentIndex < _values[0].Count)
            {
                value = true;
            }
            return value;
        }

        public void Add(String fieldKey, Object value)
        {
            if (ColumnNames.Contains(fieldKey))
            {
                var index = ColumnNames.IndexOf(fieldKey);
                // Throws if _currentIndex is -1 or past the last row, so Next must have added the
                // row first.
                _values[index][_currentIndex] = value;
            }
            else
            {
                throw new Exception(INVALID_FIELD_KEY_EXCEPTION_MSG + " - " + fieldKey);
            }
        }

        public void Next()
        {
            _currentIndex++;
            foreach (List<object> list in _values)
            {
                list.Add(null);
            }
        }

        public int Index
        {
            get { return _currentIndex; }
        }

        public void MoveTo(int index)
        {
            if (index >= 0 && index < Count())
            {
                _currentIndex = index;
            }
            else
            {
                throw new Exception("Invalid index");
            }
        }

        public void Clear()
        {
            foreach (List<object> list in _values)
            {
                // Only the rows are cleared; columns remain and _currentIndex is left unchanged.
                list.Clear();
            }
        }

        public void InitReader()
        {
            _currentIndex = -1;
        }

        public int Count()
        {
            if (_values.Count.Equals(0))
            {
                return 0;
            }
            return _values[0].Count;
        }

        public void RemoveIndex(int index)
        {
            if (_values != null)
            {
                foreach (List<Object> list in _values)
                {
                    list.RemoveAt(index);
                }

                // After a removal the index is clamped into range; when no rows remain it ends at
                // -1.
                if (_currentIndex < 0)
                {
                    _currentIndex = 0;
                }

                int count = Count();
                if (_currentIndex >= count)
                {
                    _currentIndex = count - 1;
                }
            }
        }

        public void RemoveRange( int startIndex, int count )
        {
            if ( _values != null )
            {
                foreach ( List<Object> list in _values )
                {
                    // Throws if the range reaches past the end of any column.
                    list.RemoveRange(startIndex, count);
                }

                if ( _currentIndex < 0 )
                {
                    _currentIndex = 0;
                }

                int total = Count();

                if ( _currentIndex >= total )
                {
                    _currentIndex = total - 1;
                }
            }
        }
        #endregion
    }
}
