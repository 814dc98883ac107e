/*
 * Stores query results as tables in a database connection opened by the constructor and kept open
 * for the object's lifetime, then answers later queries against those tables. AddCache picks or
 * reuses a name and hands off to CreateCacheEntry. CreateCacheEntry derives unique column
 * descriptions, builds a metadata tree for the cache, creates the table and its index, inserts
 * every row in one transaction, and records the entry in a name map. RunQuery finds the entry
 * through the query's primary data source name, retypes the query's output fields from the stored
 * descriptions, and runs the generated SQL. It then maps each result column back to a field key.
 * Every statement goes through Connection, which reopens the connection whenever it is not open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using Perceiveit.Data;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace CyriRen.Atlas40.AtlasClientServiceLibrary.CacheManager
{
    public sealed class AtlasCacheManager : IDisposable
    {
        #region Private fields

        /// <summary>
        /// Set by the constructor and nulled by Dispose, after which Connection throws.
        /// </summary>
        private DbConnection _connection;
        /// <summary>
        /// Keys compare case-insensitively, so "Cache_1" and "cache_1" find the same entry.
        /// </summary>
        private readonly Dictionary<string, CacheEntry> _caches = new Dictionary<string, CacheEntry>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Turns a Query into SQL text plus named parameter values for RunQuery.
        /// </summary>
        private readonly AtlasQueryBuilder _queryBuilder = new AtlasQueryBuilder();
        /// <summary>
        /// At Info level the create, index, insert and drop statements are traced; Verbose also
        /// traces select statements with their parameter values.
        /// </summary>
        private static readonly TraceSwitch _sqlTraceSwitch = new TraceSwitch("TraceSQLSwitch", "Switch for tracing generated SQL statements");

        #endregion
        
        /// <summary>
        /// Throws NullReferenceException once Dispose has run. Opens the connection if its state is
        /// anything but Open, and wraps an open failure in an Exception whose message carries the
        /// inner message.
        /// </summary>
        public DbConnection Connection
        {
            get
            {
                if (_connection == null)
                    throw new NullReferenceException("Cache connection is null");
                try
                {
                    if (_connection.State != ConnectionState.Open)
                        _connection.Open();
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to open cache connection: " + ex.Message, ex);
                }
                return _connection;
            }
        }

        #region Constructor

        public AtlasCacheManager()
        {
            _connection = DBHelper.CreateMemoryDbConnection();
            _connection.Open();
        }
        #endregion
        
        #region Public methods
        
        /// <summary>
        /// The order is required: the descriptions feed every later step, and the table must exist
        /// before the index and the inserts. The map entry is overwritten if the name exists, but
        /// no old table is dropped here; AddCache does that first.
        /// </summary>
        public CacheEntry CreateCacheEntry(string cacheName, Query cacheQuery, QueryResult cacheData, Dictionary<string, Aot> aots)
        {
            //Create Field Descriptions
            var outputFields = cacheData.Query.Columns.SelectMany(column => (IEnumerable<FieldOutputField>)column.Fields).ToList();
            // Descriptions come from the result's own query columns; cacheQuery only supplies the
            // data source for an added DataAreaId field.
            var fields = BuildFieldDescriptions(cacheQuery, outputFields);
            // The cache label is taken from the result's query, not from cacheQuery.
            var cacheAot = BuildCacheAOT(cacheName, cacheData.Query, aots, fields);
            BuildCacheTable(cacheName, fields);
            BuildCacheIndex(cacheName, fields);
            ImportDataToCache(cacheName, cacheData, fields);
            var entry = new CacheEntry(cacheName, cacheQuery, fields, cacheAot);
            _caches[cacheName] = entry;
            return entry;
        }
        
        private void BuildCacheTable(string cacheName, IEnumerable<FieldDescription> fields)
        {
            string sql = DBHelper.BuildCreateTableSql(cacheName, fields);
            TraceSqlLog(_sqlTraceSwitch.TraceInfo, "Create Table", sql);
            using (DbCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Only schema fields with no aggregation are indexed, so summed or counted columns and the
        /// inserted DataAreaId field are left out; if nothing qualifies, no index is created.
        /// </summary>
        private void BuildCacheIndex(string cacheName, IEnumerable<FieldDescription> fields)
        {
            //Indexes only first schema fields, i.e. not DataAreaId field
            var indexCols = fields.Where(field => field.IsSchemaField && field.Field.Aggregation == Aggregation.None).Select(field => field.DbName).ToArray();
            if (indexCols.Any())
            {
                string sql = DBHelper.BuildCreateIndexSql(cacheName, indexCols);
                TraceSqlLog(_sqlTraceSwitch.TraceInfo, "Create Index", sql);
                using (DbCommand cmd = Connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Parameters are written one "key =&gt; value" per line, or as "Parameters: empty" when
        /// none are passed. The text is built even when isTrace is false.
        /// </summary>
        private static void TraceSqlLog(bool isTrace, string title, string sql, Dictionary<string, string> paramValues = null)
        {
            string param = "Parameters: empty";
            if (paramValues != null)
            {
                param = string.Join("\r\n", paramValues.Select(entry => entry.Key + " => " + entry.Value));
            }
            string trace = string.Format("{0}\r\n{1}", sql, param);
            Trace.WriteLineIf(isTrace, trace, title);
        }

        /// <summary>
        /// Only descriptions whose OriginalFieldKey is a column of the result table are inserted,
        /// so a DataAreaId field added by BuildFieldDescriptions stays empty unless the data has
        /// it. One command and one parameter set are reused for every row, with values overwritten
        /// before each execute.
        /// </summary>
        private void ImportDataToCache(string cacheName, QueryResult data, IEnumerable<FieldDescription> fields)
        {   
            var dataTable = data.ToDataTable();
            
            var sqlParams = new Dictionary<string, DbParameter>();
            using (var command = Connection.CreateCommand())
            {
                var fieldDescrs = fields.Where(f => dataTable.Columns.Contains(f.OriginalFieldKey)).ToList();
                var fieldDbKeys = new Dictionary<string, string>();
                //Preparing SQL parameters
                foreach (var fieldDescription in fieldDescrs)
                {
                    var f = fieldDescription;
                    // Parameters are named by position: the third inserted field gets "d2".
                    var key = "d" + fieldDbKeys.Count;
                    fieldDbKeys.Add(f.DbName, key);
                    var sqlParam = command.CreateParameter();
                    sqlParam.ParameterName = key;
                    sqlParams.Add(f.DbName, sqlParam);
                }
                //Preparing SQL command
                var sql = DBHelper.BuildInsertIntoTableSql(cacheName, fieldDbKeys);
                TraceSqlLog(_sqlTraceSwitch.TraceInfo, "Insert Into Table", sql);
                command.CommandText = sql;
                foreach (var sqlParam in sqlParams.Values)
                {
                    command.Parameters.Add(sqlParam);
                }
                // All rows are committed together after the loop; an exception before Commit
                // leaves the transaction to be disposed uncommitted, which rolls it back.
                using(var transaction = Connection.BeginTransaction())
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        foreach (var fieldDescription in fieldDescrs)
                        {
                            var f = fieldDescription;
                            var originKey = f.OriginalFieldKey;
                            object value = dataRow[originKey];
                            //Converting Time parameters
                            if (f.DbType == DbType.Time)
                            {
                                if (value is DateTime)
                                {
                                    value = DBHelper.FormatTime((DateTime)value);
                                }
                                else if (value is Time)
                                {
                                    value = DBHelper.FormatTime((Time)value);
                                }
                            }
                            //Converting Date parameters
                            else if (f.DbType == DbType.Date)
                            {
                                if (value is DateTime)
                                {
                                    value = DBHelper.FormatDate((DateTime)value);
                                }
                            }
                            // Parameters are keyed by DbName, matching the keys used when they
                            // were created.
                            sqlParams[f.DbName].Value = value;
                        }
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }                    
        }

        /// <summary>
        /// Generates cache field descriptions
        /// </summary>
        private List<FieldDescription> BuildFieldDescriptions(Query query, List<FieldOutputField> fields)
        {
            // Names are kept unique, since they become column and metadata names. Example: field
            // keys Cust.Name, Vend.Name and a second Vend key named Name yield "Name", "Vend_Name"
            // and "Vend_Name2". The counter starts at 1 and is pre-incremented, so the first
            // numeric suffix is 2.
            var cacheFields = new List<FieldDescription>();
            //Distinct entries
            var metaFields = fields.GroupBy(field => field.Key).Select(g => g.First());
            foreach (var metaField in metaFields)
            {
                //Solving issue with same entity names
                var entityName = metaField.Name;
                // Comparison is case-sensitive, so "name" and "Name" both keep their plain names.
                if (cacheFields.Any(f => f.Name.Equals(entityName)))
                {
                    entityName = metaField.DsName + "_" + metaField.Name;
                }
                var index = 1;
                while (cacheFields.Any(f => f.Name.Equals(entityName)))
                {
                    entityName = metaField.DsName + "_" + metaField.Name + ++index;                        
                }
                cacheFields.Add(new FieldDescription(entityName, metaField, DBHelper.GetDbType(metaField.Type)) { IsSchemaField = true });
            }            
            
            // Add DataAreaId field if it not added yet
            if (!fields.Any(AtlasExtensions.IsDataAreaIdField))
            {
                var dataAreaIdField = AtlasExtensions.CreateDataAreaIdField(query.PrimaryDataSource);
                cacheFields.Insert(0, new FieldDescription(dataAreaIdField.Name, dataAreaIdField, DBHelper.GetDbType(dataAreaIdField.Type)) { IsSchemaField = false });
            }
            
            return cacheFields;
        }
        
        /// <summary>
        /// Generates AOT structure for cache
        /// </summary>
        private Aot BuildCacheAOT(string cacheName, Query cacheDataQuery, Dictionary<string, Aot> aots, IEnumerable<FieldDescription> cacheFields)
        {
            // Falls back to the cache name when the primary data source has a null or empty label.
            var cacheListLabel = cacheDataQuery.PrimaryDataSource.Label;
            cacheListLabel = string.IsNullOrEmpty(cacheListLabel) ? cacheName : cacheListLabel;
            var usedAot = new Aot().SetName(cacheName).SetLabel(cacheListLabel);
            var usedAxFields = new List<AxField>();
            foreach (var fieldDescription in cacheFields.Where(field => field.IsSchemaField))
            {
                Aot aot;
                // Every schema field's data source must have an Aot in aots keyed by DsName;
                // otherwise KeyNotFoundException is thrown before the table is created.
                if (aots.TryGetValue(fieldDescription.Field.DsName, out aot)) 
                {
                    AxField axField;
                    // A found AxField is renamed in place, so the object shared with the source
                    // Aot also carries the cache column name.
                    if (aot.Fields.TryGetValue(fieldDescription.OriginalName, out axField))
                    {
                        axField.SetName(fieldDescription.Name);
                        usedAxFields.Add(axField);
                    }
                    else // Generate AxField if it's missing in source AOT e.g. ViewComputedColumns
                    {
                        axField = new AxField();
                        var field = fieldDescription.Field;
                        var helpText = field.GetHelpText();
                        axField.SetHelpText(helpText);
                        axField.SetName(fieldDescription.Name);
                        axField.SetLabel(field.Label);
                        axField.SetFieldType(fieldDescription.Type);
                        axField.SetVisible(); //Always visible
                        // The source Aot's id ties the generated field to its data source when the
                        // cache joins several.
                        axField.SetDataSourceId(aot.Id.ToString()); //Important to attach to the right source in case we have multiple data sources.
                        usedAxFields.Add(axField);
                    }
                }
                else
                {
                    throw new KeyNotFoundException(string.Format("Field '{0}' created from '{1}', but was not found.", fieldDescription.OriginalName, fieldDescription.Field.DsName));                    
                }
            }

            foreach (var axField in usedAxFields)
            {
                string name = axField.GetName();
                // Names here are the unique description names, so no two fields share a key.
                usedAot.Fields.Add(name, axField);
            }
            // Add automatically generated group
            var autoGroup = new AxGroup();
            autoGroup.SetName(AtlasExtensions.AUTO_REPORT);
            foreach (var field in usedAxFields)
            {
                autoGroup.Fields.Add(field.GetName(), field);    
            }
            usedAot.Groups[AtlasExtensions.AUTO_REPORT] = autoGroup;
            return usedAot;
        }

        #endregion

        /// <summary>
        /// Lookup is case-insensitive, as for every use of the name map.
        /// </summary>
        public bool CacheExists(string cacheName)
        {
            return _caches.ContainsKey(cacheName);
        }

        /// <summary>
        /// Every output field of every data source must match a stored description by Name, or
        /// KeyNotFoundException is thrown. Its type is copied into both the Type attribute and the
        /// Type property before SQL is built. Result columns are then resolved by DbName, and each
        /// value is stored under the key generated for the primary data source.
        /// </summary>
        public QueryResult RunQuery(Query query)
        {
            var dataSource = query.PrimaryDataSource;
            if (dataSource == null)
                throw new NullReferenceException("RunQuery requires a cache data source");
            var cacheName = GetCacheName(query);
            var cacheEntry = GetCacheEntry(cacheName);
            if (cacheEntry == null)
                throw new KeyNotFoundException(string.Format("Cache '{0}' not found", cacheName));
            //Update query fields since cached data table may not include all query fields (i.e. for Summaries)
            //We also need to update field types so that QueryResult can correctly handle values            
            foreach (var field in query.DataSources.SelectMany(ds => ds.OutputFields.Values))
            {
                var fieldDescr = cacheEntry.Fields.FindByName(field.Name);
                if (fieldDescr == null)
                {
                    throw new KeyNotFoundException(string.Format("Field '{0}' not found in cache '{1}'", field.Name, cacheEntry.Name));
                }
                field.SetFieldType(fieldDescr.Type);
                field.Type = fieldDescr.Type;
            }
            var sqlParams = new Dictionary<string, string>();
            string sql = _queryBuilder.BuildQuerySqlStatement(query, cacheEntry.Fields, sqlParams);

            using (var cmd = Connection.CreateCommand())
            {
                cmd.CommandText = sql;
                foreach (var sqlParam in sqlParams)
                {
                    var param = cmd.CreateParameter();
                    param.ParameterName = sqlParam.Key;
                    param.Value = sqlParam.Value;                    
                    cmd.Parameters.Add(param);
                }

                TraceSqlLog(_sqlTraceSwitch.TraceVerbose, "Select", sql, sqlParams);

                // The reader is disposed when the result has been built.
                using (var reader = cmd.ExecuteReader())
                {
                // With no rows the column names are never resolved and the result has an empty row
                // list.
                var rows = new List<Dictionary<string, object>>();
                if (reader.HasRows)
                {
                    int fieldCount = reader.FieldCount;
                    var names = new string[fieldCount];
                    var types = new string[fieldCount];

                    //Get names only once
                    for (int valueIdx=0; valueIdx < fieldCount; valueIdx++)
                    {
                        var dbName = reader.GetName(valueIdx);
                        var fieldDescr = cacheEntry.Fields.FindByDbName(dbName);
                        var field = fieldDescr.GenerateFieldKey(dataSource);
                        names[valueIdx] = field;
                        types[valueIdx] = fieldDescr.Type;
                    }
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>();
                        var values = new object[fieldCount];
                        reader.GetValues(values);
                        for (int valueIdx = 0; valueIdx < fieldCount; valueIdx++)
                        {
                            var value = values[valueIdx];
                            // DBNull becomes null. Only columns whose stored type is exactly
                            // "Time" and whose value arrives as DateTime are converted back.
                            if (value == DBNull.Value)
                                value = null;
                            //Converting time from .NET to Atlas format 
                            else  if (types[valueIdx].Equals("Time"))
                                if (value is DateTime)
                                    value = DBHelper.DateTimeToTime((DateTime)value);
                            row[names[valueIdx]] = value;
                        }
                        rows.Add(row);
                    }
                }
                return new QueryResultImpl(query, rows);
                }
            }
        }

        /// <summary>
        /// False for a null query or one without a primary data source, rather than throwing.
        /// </summary>
        public static bool IsCacheQuery(Query query)
        {
            if (query == null) return false;
            if (query.PrimaryDataSource == null) return false;
            return (query.PrimaryDataSource.DataSourceType == DataSourceType.Cache);
        }

        #region Private methods
        
        /// <summary>
        /// Returns null for an unknown name.
        /// </summary>
        public CacheEntry GetCacheEntry(string cacheName)
        {
            CacheEntry entry;
            _caches.TryGetValue(cacheName, out entry);
            return entry;
        }

        /// <summary>
        /// A non-empty name already in the map is reused after its table and entry are dropped. Any
        /// other name, including an unknown non-empty one, is replaced by a generated name.
        /// Example: with two caches stored, a Superlative query with aggregation becomes
        /// "CacheRankedSummary_3", and a plain list query becomes "CacheList_3".
        /// </summary>
        public string AddCache(string cacheName, Query query, QueryResult cacheData, Dictionary<string, Aot> usedAots)
        {
            if (!String.IsNullOrEmpty(cacheName) && _caches.ContainsKey(cacheName))
            {
                DeleteCache(cacheName);
            }
            else
            {
                bool isRanked = query.QueryType == QueryType.Superlative;
                string isSummary = query.hasAggregation() ? "Summary" : "List";
                cacheName = "Cache" + (isRanked ? "Ranked" : string.Empty) + isSummary + "_" + (_caches.Count + 1);
            }
            CreateCacheEntry(cacheName, query, cacheData, usedAots);
            return cacheName;
        }

        /// <summary>
        /// The map entry is removed before the table is dropped, so a failed drop still leaves the
        /// name unknown.
        /// </summary>
        private void DeleteCache(string cacheName)
        {
            _caches.Remove(cacheName);
            var sql = DBHelper.BuildDropTableSql(cacheName);
            TraceSqlLog(_sqlTraceSwitch.TraceInfo, "Drop Table", sql);
            using (var cmd = Connection.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Throws if the query has no primary data source; RunQuery checks that first.
        /// </summary>
        public static string GetCacheName(Query query)
        {
            return query.PrimaryDataSource.Name;
        }

        /// <summary>
        /// Returns null when no cache has that name.
        /// </summary>
        public Aot GetCacheAot(string tableName)
        {
            CacheEntry entry = GetCacheEntry(tableName);
            return entry != null ? entry.CacheAot : null;
        }
        
        /// <summary>
        /// Gets all data stored at a cache of given name
        /// </summary>
        /// <param name="cacheName">Name of cache to return</param>
        public QueryResult GetCacheData(string cacheName)
        {
            var cache = GetCacheEntry(cacheName);
            if (cache == null)
                return null;
            //Generating simple query
            var query = new QueryImpl();
            var ds = new DataSource(DataSourceType.Cache, cacheName);
            query.AddDataSource(ds);
            var columns = new List<Column>();
            foreach (var field in cache.Fields)
            {
                var metaField = new FieldOutputField(null, field.Name, field.Field.Label, ds, field.Type);
                var column = new Column(metaField, 0);
                columns.Add(column);
            }
            query.Columns = columns;
            return RunQuery(query);
        }

        #endregion
        #region IDisposable implementation

        /// <summary>
        /// Close and dispose failures are logged, not thrown. The field is then nulled, so a second
        /// call does nothing and Connection throws afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_connection != null)
            {
                try
                {
                    _connection.Close();
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Unable to close cache connection: " + ex.Message, ex);
                }
                
                try
                {
                    _connection.Dispose();
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Unable to dispose cache connection: " + ex.Message, ex);        
                }
                
                _connection = null;
            }            
        }

        /// <summary>
        /// Runs Dispose from the finalizer when the object was never disposed explicitly.
        /// </summary>
        ~AtlasCacheManager()
        {
            Dispose();
        }

        #endregion
    }
}
