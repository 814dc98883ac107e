/*
 * Keeps cached copies of entities in one SQLite connection (in memory or on file), together with a
 * dictionary of entity metadata that has to stay in step with the tables. The factory methods open
 * the connection and initialise the dictionary from it. AddTable and AddEntityData build or take
 * an entity, create its table and unique-field index, import the rows and register the metadata.
 * RunQuery reloads field types from that metadata, has AtlasQueryBuilder produce SQL plus a
 * parameter dictionary, and normalises null, time and date values while reading rows. Close, which
 * Dispose and the finalizer also reach, drops the connection, after which Connection and
 * GetOpenConnection throw.
 */
#region using

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Transactions;
using CyriRen.Atlas6.Common;
using System.Data.Common;
using System.Data;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.Query;
using CyriRen.Atlas6.Common.SQLite;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;

#endregion

namespace CyriRen.Atlas6.CacheManager
{
    /// <summary>
    /// Manager for cached copies of entities from the main data source on the Atlas Server.
    /// </summary>
    public sealed class AtlasCacheManager : IAtlasQueryBuilderCallback, IDisposable
    {
        /// <summary>
        /// The single connection every table and query in this cache uses; it is set to null by
        /// Close.
        /// </summary>
        private DbConnection _connection;


        /// <summary>
        /// Reopens a connection that is not open before handing it out; a failure to open is
        /// wrapped with the original as inner exception.
        /// </summary>
        private DbConnection GetOpenConnection()
        {
            if (_connection == null)
            {
                throw new NullReferenceException("Cache connection is null");
            }
            try
            {
                if (_connection.State != ConnectionState.Open)
                {
                    _connection.Open();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to open cache connection: " + ex.Message, ex);
            }
            return _connection;
        }

        /// <summary>
        /// Works the same way as GetOpenConnection; most SQL paths in this class reach the
        /// connection through this property.
        /// </summary>
        public DbConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    throw new NullReferenceException("Cache connection is null");
                }
                try
                {
                    if (_connection.State != ConnectionState.Open)
                    {
                        _connection.Open();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to open cache connection: " + ex.Message, ex);
                }
                return _connection;
            }
        }

        /// <summary>
        /// Statements are written only when this switch allows it: table, index and drop statements
        /// at Info level, selects at Verbose level.
        /// </summary>
        private static readonly TraceSwitch _sqlTraceSwitch = new TraceSwitch("TraceSQLSwitch", "Switch for tracing generated SQL statements");

        #region Entity information

        /// <summary>
        /// Metadata for every table in the cache, keyed by table name; table creation, drop and
        /// lookups all go through it.
        /// </summary>
        private readonly EntitiesDictionary _entities = new EntitiesDictionary();
        /// <summary>
        /// Attribute key that GetCacheConnection reads from an entity's Attributes.
        /// </summary>
        private const string ConnectionKey = "Connection";

        /// <summary>
        /// The entities defined in this cache.
        /// </summary>
        public EntitiesDictionary Entities
        {
            get { return _entities; }
        }

        #endregion

        #region Constructors

        private AtlasCacheManager(DbConnection connection)
        {
            _connection = connection;
            // Opened with no ambient transaction: under Mono the WCF thread this runs on may hold a
            // completed TransactionScope as Transaction.Current, which SQLite's Open reads.
            using (new TransactionScope(TransactionScopeOption.Suppress))
            {
                _connection.Open();
            }
            // Runs after Open because it is given the live connection.
            this.Entities.Initialize(_connection);
        }

        public static AtlasCacheManager CreateMemoryCache()
        {
            DbConnection connection = DBHelper.CreateMemoryDbConnection();

            return new AtlasCacheManager(connection);
        }

        public static AtlasCacheManager CreateFileCache(String dbFilePath)
        {
            DbConnection connection = DBHelper.CreateFileDbConnection(dbFilePath);
            return new AtlasCacheManager(connection);
        }

        #endregion



        #region Cache creation

        #region Entity

        /// <summary>
        /// Creates a cache entry based on a query to one or more entities (unionQuery).  
        /// The cache manager will create a SQLite table containing the  data
        /// </summary>
        private  Entity CreateTableEntry(string tableName, IUnionQuery sourceQuery, QueryResult data, Dictionary<string, Dictionary<string, Entity>> entities)
        {
            // Order matters: the table has to exist before the index and the import, and the
            // entity is registered only after the data has loaded, so a failure leaves it out of
            // Entities.
            Entity entity = BuildEntityFromQuery(tableName, sourceQuery, entities);
            BuildSqlTable(tableName, entity);
            BuildSqlIndex(tableName, entity);
            ImportSqlData(tableName, data, entity);
            Entities[tableName] = entity;
            return entity;
        }

        private void BuildSqlTable(string cacheName, Entity entity)
        {
            string sql = DBHelper.BuildCreateTableSql(cacheName, entity);
            TraceSqlLog(_sqlTraceSwitch.TraceInfo, "Create Table", sql);

            using (DbCommand cmd = Connection.CreateCommand()) 
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        private void BuildSqlIndex(string cacheName, Entity entity)
        {
            // Only fields whose GetUnique() is true are indexed; their names are passed together
            // to build one statement.
            string[] fieldsToIndex = entity.Fields.Values.Where(item => item.GetUnique()).Select(item => item.GetName()).ToArray();

            // When no field is unique, no index statement runs.
            if (fieldsToIndex.Any())
            {
                string sql = DBHelper.BuildCreateIndexSql(cacheName, fieldsToIndex);

                TraceSqlLog(_sqlTraceSwitch.TraceInfo, "Create Index", sql);

                using (DbCommand cmd = Connection.CreateCommand()) 
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private static void TraceSqlLog(bool isTrace, string title, string sql, Dictionary<string, string> paramValues = null)
        {
            string param = "Parameters: empty";
            if (paramValues != null)
            {
                param = string.Join("\r\n", paramValues.Select(entry => entry.Key + " => " + entry.Value));
            }

            var combined = string.Format("{0}\r\n{1}", sql, param);
            Trace.WriteLineIf(isTrace, combined, title);
        }


        private void ImportSqlData(string tableName, QueryResult data, Entity entity)
        {
            // Loads a server QueryResult into the table; the overload below takes raw rows
            // instead.
            ImportSqlQueryResult importDriver = new ImportSqlQueryResult(
                Connection,
                tableName,
                data, entity);

            importDriver.ImportData();
        }


        private void ImportSqlData(string tableName, List<object[]> data, Entity entity)
        {
            ImportSqlDataRows importDriver = new ImportSqlDataRows(
                Connection,
                tableName,
                data, entity);

            importDriver.ImportData();
        }


        #endregion

        #endregion

        #region Querying

        /// <summary>
        /// Gets the cached data for a query by running its generated SQL on this cache's
        /// connection.
        /// </summary>
        public QueryResult RunQuery(IServerQuery query)
        {

            Dictionary<string, string> parameters = new Dictionary<string, string>();

            // Reload and reassign the types!
            foreach (var outputfield in query.DataSourcesList.SelectMany(ds => ds.OutputFields.Values))
            {
                var reloadType = GetEntityField(GetEntity(outputfield.DsName), outputfield.Name).GetFieldType();
                outputfield.SetFieldType(reloadType);
                outputfield.Type = reloadType;
            }

            AtlasQueryBuilder builder = new AtlasQueryBuilder(this);
            // The builder fills parameters while building the SQL, and these are bound to the
            // command below.
            string selectSql = builder.BuildQuerySqlStatement(query, parameters);
            // isDateTimeInSQLUTC is false here, so DateTime columns read from this cache are
            // treated as local time and converted to UTC.
            return RunQuery(Connection, selectSql, parameters, query, outputfield => GetEntityField(GetEntity(outputfield.DsName), outputfield.Name).GetFieldType(), false);
        }

        /// <summary>
        /// Runs a select on any given connection and turns each reader row into an object array
        /// sized to query.Fields, converting values by each field's computed type.
        /// </summary>
        public static QueryResult RunQuery(DbConnection connection, string selectSql, Dictionary<string, string> paramsList, IServerQuery query, Func<FieldOutputField, string> getEntityFieldType, bool isDateTimeInSQLUTC)
        {
            var resultList = new List<object[]>();


            // Rows are sized by the query's field count, and GetValues fills that many columns in
            // reader order, so column order must match query.Fields.
            var fieldCount = query.Fields.Count;
            using (DbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = selectSql;

                // initialize parameters
                foreach (var entry in paramsList)
                {
                    var parameter = cmd.CreateParameter();
                    parameter.ParameterName = entry.Key;
                    parameter.Value = entry.Value;
                    cmd.Parameters.Add(parameter);
                }

                TraceSqlLog(_sqlTraceSwitch.TraceVerbose, "Select", selectSql, paramsList);

                using (var reader = cmd.ExecuteReader())
                {
                    // When there are no rows, the result is built from an empty list.
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var row = new object[fieldCount];
                            //the types on outputFields need to match the types from getEntityFieldType callback
                            var outputFields = new object[fieldCount];
                            reader.GetValues(outputFields);
                            for (int iRow = 0; iRow < fieldCount; iRow++)
                            {
                                var fieldType = query.Fields[iRow].GetComputedType();
                                var outputField = outputFields[iRow];
                                // A database NULL becomes a plain null whatever the field type.
                                if (outputField == DBNull.Value)
                                {
                                    outputField = null;
                                }
                                else
                                {
                                    // A Time field read as DateTime is reduced by
                                    // DBHelper.DateTimeToTime; values of any other type pass
                                    // through unchanged.
                                    if (fieldType.Equals("Time"))
                                    {
                                        if (outputField is DateTime)
                                        {
                                            outputField = DBHelper.DateTimeToTime((DateTime)outputField);
                                        }
                                    }
                                    else if (fieldType.Equals("DateTime"))  // SQlite does not have different sorts of dates, DateTime does not work in all cases
                                    {
                                        if (outputField != null)
                                        {
                                            outputField = Convert.ToDateTime(outputField);
                                        }
                                        if (outputField != null && !isDateTimeInSQLUTC)
                                        {
                                            //when sqlite stores the dateTime it does so with the Kind set to Unspecified, when retreiving it assumed UTC and converts to localtimes instead of UTC as need here
                                            //first we need to set Kind to Local in order to apply "ToUiversalime on"
                                            outputField = DateTime.SpecifyKind((DateTime)outputField, DateTimeKind.Local).ToUniversalTime();
                                        }

                                    }
                                    else if (fieldType.Equals("Date"))  // SQlite does not have different sorts of dates, DateTime does not work in all cases
                                    {
                                        if (outputField != null)
                                        {
                                            outputField = Convert.ToDateTime(outputField);
                                        }
                                        if (outputField != null)
                                        {
                                            // Date values only have their Kind set to Utc; the
                                            // clock value is not shifted.
                                            outputField = DateTime.SpecifyKind((DateTime)outputField, DateTimeKind.Utc);
                                        }

                                    }
                                }
                                row[iRow] = outputField;
                            }
                            resultList.Add(row);
                        }
                    }
                }
            }

            // Column keys are passed in query.Fields order, the same order used to fill each row.
            return QueryResult.CreateServerResult(query, query.Fields.Select(f => f.Key).ToList(), resultList);
        }

        /// <summary>
        /// Returns false for a null query or a query with no primary data source instead of
        /// throwing.
        /// </summary>
        public static bool IsCacheQuery(IServerQuery query)
        {
            if (query == null)
            {
                return false;
            }

            if (query.PrimaryDataSource == null)
            {
                return false;
            }

            return query.PrimaryDataSource.DataSourceType == DataSourceType.Cache;
        }





        #endregion

        #region Cache management

        /// <summary>
        /// Replaces a table of the same name: the old table is dropped and removed from Entities
        /// before the new one is built from the query.
        /// </summary>
        public Entity AddTable(string cacheName, IUnionQuery query, QueryResult cacheData, Dictionary<string, Dictionary<string, Entity>> usedEntities)
        {
            if (Entities.ContainsKey(cacheName))
            {
                DeleteTable(cacheName);
            }
            return CreateTableEntry(cacheName, query, cacheData, usedEntities);
        }

        /// <summary>
        /// Unlike CreateTableEntry, the entity is registered before the table is created and
        /// loaded, so it stays in Entities if a later step throws.
        /// </summary>
        public void AddTable(Entity entity, List<object[]> data)
        {
            string tableName = entity.GetName();
            if (Entities.ContainsKey(tableName))
            {
                DeleteTable(tableName);
            }
            Entities[tableName] = entity;
            BuildSqlTable(tableName, entity);
            BuildSqlIndex(tableName, entity);
            ImportSqlData(tableName, data, entity);            
        }

        /// <summary>
        /// Adds rows for an entity, creating its table the first time the name is seen and
        /// appending to the existing table after that.
        /// </summary>
        public void AddEntityData(Entity entity, List<object[]> data)
        {
            var name = entity.GetName();

            // If the table and entity has not been created - we need to do it, then import the data
            if (Entities.All(i => !i.Key.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                // Create the table and entity, save it in the Entities collection
                Entities.AddEntity(name, entity);
                BuildSqlTable(name, entity);
                BuildSqlIndex(name, entity);
            }

            // In all cases we import the data
            ImportSqlData(name, data, entity);
            
        }

        public void DeleteFromTable(string entityName, string fieldName, string fieldValue)
        {
            using (DbCommand cmd = GetOpenConnection().CreateCommand())
            {
                cmd.CommandText = string.Format("delete from {0} where {1} = @fieldValue", entityName, fieldName);
                var parameter = cmd.CreateParameter();
                parameter.ParameterName = "@fieldValue";
                // A null value is sent as an empty string, so it matches rows holding "" and not
                // rows holding NULL.
                parameter.Value = fieldValue ?? string.Empty;
                cmd.Parameters.Add(parameter);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Drops a table inside a transaction; on error the transaction is rolled back and the
        /// exception rethrown.
        /// </summary>
        private void DeleteTable(string cacheName)
        {
            string sql = DBHelper.BuildDropTableSql(cacheName);
            TraceSqlLog(_sqlTraceSwitch.TraceInfo, "Drop Table", sql);

            using (DbTransaction transaction = Connection.BeginTransaction())
            {
                try
                {
                    using (DbCommand cmd = Connection.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                        transaction.Commit();
                    }
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }

            // Metadata is removed only after the drop committed, so a failed drop leaves the
            // entity registered.
            Entities.Remove(cacheName);
        }


        /// <summary>
        /// Replaces only the metadata for the entity's name; the SQLite table itself is not
        /// touched.
        /// </summary>
        public void UpdateEntitySchema(Entity entity)
        {
            Entities.DeleteEntity(entity.GetName());
            Entities.AddEntity(entity.GetName(), entity);
        }

        #endregion

        #region Entity data access

        public static String GetEntityName(IServerQuery query)
        {
            return query.PrimaryDataSource.Name;
        }

        /// <summary>
        /// Returns null when the table is not in the cache; GetEntity throws instead.
        /// </summary>
        public Entity TryGetEntity(string tableName)
        {
            Entity entity;
            Entities.TryGetValue(tableName, out entity);
            return entity;
        }

        public Entity GetEntity(string tableName)
        {
            var entity = TryGetEntity(tableName);
            if (entity == null)
            {
                throw new Exception(string.Format("Entity '{0}' not found", tableName));
            }
            return entity;
        }

        public EntityRelation GetEntityRelation(string tableName, string relationName)
        {
            // Relation names are matched case-sensitively and the first match is returned; a
            // missing table makes GetEntity throw first.
            EntityRelation entityRelation = GetEntity(tableName).Relations.Find(rel => rel.GetRelationName().Equals(relationName));
            if (entityRelation == null)
            {
                throw new Exception(string.Format("Relation '{0}' not found in table '{1}'", relationName, tableName));
            }
            return entityRelation;
        }

        #endregion

        public void Dispose()
        {
            Close();
        }

        //connection needs to be closed during Dispose to remove file locks and remove in memory tables.
        public void Close()
        {
            if (_connection != null)
            {
                try
                {
                    _connection.Close();
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Unable to close cache connection: " + ex.Message, ex, EventLogEntryType.Error);
                }
                try
                {
                    _connection.Dispose();
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Unable to dispose cache connection: " + ex.Message, ex, EventLogEntryType.Error);
                }
                // Clearing the field makes later Close calls do nothing.
                _connection = null;
            }

            
        }


        /// <summary>
        /// Reaches Close through Dispose, so an undisposed cache still releases its connection when
        /// collected.
        /// </summary>
        ~AtlasCacheManager()
        {
            Dispose();
        }

        /// <summary>
        /// Returns null when the entity has no Connection attribute, and throws when the entity is
        /// not cached.
        /// </summary>
        public string GetCacheConnection(string cacheName)
        {
            string connection;
            GetEntity(cacheName).Attributes.TryGetValue(ConnectionKey, out connection);
            return connection;
        }

        /// <summary>
        /// Build an entity from query and add relation information
        /// </summary>
        /// <param name="tableName">The name of the entity to build</param>
        /// <param name="query">Query that defines the entity to build</param>
        /// <param name="entities">Metadata of the existing entites (datasource for query)</param>
        static private Entity BuildEntityFromQuery(string tableName, IUnionQuery query, Dictionary<string, Dictionary<string, Entity>> entities)
        {
            return CacheEntityBuilder
                .BuildEntityFromQuery(tableName, query, entities);
        }

        /// <summary>
        /// Field lookup is delegated to CacheEntityBuilder; RunQuery uses it to reload output field
        /// types.
        /// </summary>
        static private EntityField GetEntityField(Entity entity, string fieldName)
        {
            return CacheEntityBuilder
                .GetEntityField(entity, fieldName);
        }

    }

}
