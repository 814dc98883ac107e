/*
 * Gathers SQLite helpers for the cache: connection factories, SQL text builders for insert, index,
 * table creation and drop, a date-time to Time conversion, and fluent extensions that configure
 * DBFunction clauses. The builders only produce SQL strings through SQLiteUtility.ToSQL, and
 * running them is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.AtlasType;
using CyriRen.Atlas6.Common.Query;
using CyriRen.Atlas6.Common.SQLite;
using Perceiveit.Data;
using Perceiveit.Data.Query;
using System.Data.SQLite;

namespace CyriRen.Atlas6.CacheManager
{
    public static class DBHelper
    {
        public const string RowIdFieldName = "rowid";

        /// <summary>
        /// Integer values that stand for boolean true and false.
        /// </summary>
        public const int TRUE = 1;
        public const int FALSE = 0;

        /// <summary>
        /// SQLite function names; DATE is what Criterion records as the field function for
        /// date-only filters on date-time columns.
        /// </summary>
        public class Functions
        {
            public static readonly string DATE = "date";
            public static readonly string TIME = "time";
        }

        public static string RemoveInvalidFieldChars(string name)
        {
            return CacheEntityBuilder.RemoveInvalidFieldChars(name);
        }

        /// <summary>
        /// Any space counts, including one at the start or end; a null value throws.
        /// </summary>
        public static bool ContainsTimeString(string value)
        {
            return value.Contains(" ");
        }

        /// <summary>
        /// An in-memory SQLite database lasts only while this connection stays open and is not
        /// shared with other connections.
        /// </summary>
        public static DbConnection CreateMemoryDbConnection()
        {
            return new SQLiteConnection("Data Source=:memory:");
        }

        /// <summary>
        /// Returns a connection that is not yet open; the builder's text is followed by an extra
        /// mmap_size setting of 5 MiB.
        /// </summary>
        public static DbConnection CreateFileDbConnection(string filename)
        {
            var connectionStringBuilder = new SQLiteConnectionStringBuilder
            {
                DataSource = filename,
                SyncMode = SynchronizationModes.Normal,
                CacheSize = 10 * 1024 * 1024
            };
            return new SQLiteConnection(string.Format("{0};PRAGMA mmap_size={1}", connectionStringBuilder, 5 * 1024 * 1024));
        }

        public static string BuildInsertIntoTableSql(string tableName, Dictionary<string, string> columnNameParameterNameMap)
        {
            var insertQuery = DBQuery.InsertInto(tableName);
            // Entries are added in dictionary enumeration order, so each column is paired with its
            // own parameter.
            foreach (var entry in columnNameParameterNameMap)
            {
                var columnName = entry.Key;
                var parameterName = entry.Value;
                insertQuery.Field(columnName);
                insertQuery.Value(DBParam.Param(parameterName));
            }

            return SQLiteUtility.ToSQL(insertQuery);
        }

        public static string BuildCreateIndexSql(string tableName, string[] columnNames)
        {
            // The index name is P_ plus the table name, so a second call for the same table
            // produces the same name.
            var indexQuery = DBQuery.Create.Index(("P_" + tableName));
            indexQuery.On(tableName);
            indexQuery.Columns(columnNames);

            return SQLiteUtility.ToSQL(indexQuery);
        }

        public static string BuildCreateTableSql(string tableName, Entity entity)
        {
            var createQuery = DBQuery.Create.Table(tableName);
            foreach (var field in entity.Fields.Values)
            {
                var fieldType = field.GetFieldType();
                var name = field.GetName();
                var type = SQLiteUtility.GetDbType(fieldType);

                // String columns ignore case in comparisons, and every column is created NOT NULL.
                var localeCollation = type == DbType.String ? "COLLATE NOCASE" : string.Empty;

                createQuery.Add(name, type, -1, DBColumnFlags.NotNull, localeCollation);
            }
            
            return SQLiteUtility.ToSQL(createQuery);
        }

        public static string BuildDropTableSql(string tableName)
        {
            var statement = DBQuery.Drop.Table(tableName);
            return SQLiteUtility.ToSQL(statement);
        }

        public static Time DateTimeToTime(DateTime cellValue)
        {
            // Keeps only hours, minutes and seconds, counted as seconds since midnight:
            // 13:05:30.750 gives 46800 + 300 + 30 = 47130.
            return new Time((int)(new TimeSpan(cellValue.Hour, cellValue.Minute, cellValue.Second).TotalSeconds));
        }

        public static DBFunction Call(this DBFunction functionClause, string name)
        {
            // -1 matches none of the named Function members; the custom name is stored in
            // FunctionName instead.
            functionClause.KnownFunction = (Function)(-1);
            functionClause.FunctionName = name;
            return functionClause;
        }

        /// <summary>
        /// These extensions change the clause passed in and return the same instance, so calls can
        /// be chained.
        /// </summary>
        public static DBFunction As(this DBFunction function, string alias)
        {
            function.Alias = alias;
            return function;
        }

        public static DBFunction WithParameters(this DBFunction func, params DBClause[] param)
        {
            func.Parameters.AddRange(param);
            return func;
        }
    }
}
