/*
 * Builds SQLite SQL text for the cache from field descriptions, and converts values into the text
 * forms that SQL uses. Type names map to DbType through a table built on first use. Field names
 * are cut down to letters, digits and underscores to give column names. Perceiveit.Data query
 * builders produce insert, create-table, create-index and drop statements, and ToSQL renders each
 * one against a shared in-memory SQLite database object created on first read. Call and
 * WithParameters extend DBFunction so that functions named in Functions can be put into queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Text.RegularExpressions;
using Perceiveit.Data;
using Perceiveit.Data.Query;
using Perceiveit.Data.SqLite;

namespace CyriRen.Atlas40.AtlasClientServiceLibrary.CacheManager
{
    public static class DBHelper
    {
        /// <summary>
        /// Created on the first read of DB and then reused; ToSQL renders every statement with it,
        /// so it decides the SQL dialect.
        /// </summary>
        private static DBDatabase _db;
        private static Dictionary<string, DbType> _axTypeToDbType;
 
        public static DBDatabase DB
        {
            get
            {
                if (_db == null)
                {
                    var provider = DBSqLiteImplementaion.Create();
                    _db = provider.CreateDatabase("Data Source=:memory:", provider.ProviderName, new SQLiteFactory());
                }
                return _db;
            }
        }

        private static readonly Regex _invalidCharRegex = new Regex("[^a-zA-Z0-9_]", RegexOptions.Compiled);

        public static DbType GetDbType(string type)
        {
            // Built on the first call, with case-ignoring keys, so "integer" and "INTEGER" both
            // give Int32.
            if (_axTypeToDbType==null)
            {
                _axTypeToDbType = new Dictionary<string, DbType>(StringComparer.InvariantCultureIgnoreCase)
                {
                    {"Date",DbType.Date},
                    {"DateTime",DbType.DateTime},
                    {"Enum",DbType.String},
                    {"Int64",DbType.Int64},
                    {"Integer",DbType.Int32},
                    {"Real",DbType.Double},
                    {"String",DbType.String},
                    {"Time",DbType.Time},
                    {"VarString",DbType.String},
                };
            }

            // A type name not in the table leaves val at default(DbType), which is AnsiString,
            // instead of failing.
            DbType val;
            _axTypeToDbType.TryGetValue(type, out val);
            return val;
        }

        public static string GetValidFieldName(string name)
        {
            // Every character other than an ASCII letter, digit or underscore is removed, so
            // "Order Date-2" becomes "OrderDate2"; a name made only of such characters becomes
            // empty.
            return _invalidCharRegex.Replace(name, string.Empty);
        }

        public static string FormatTime(DateTime cellValue)
        {
            return cellValue.ToString("HH:mm:ss");
        }

        public static string FormatTime(AtlasCommon.Type.Time cellValue)
        {
            // The Time is read as whole seconds from midnight, so 3725 prints as 01:02:05; 90000
            // runs past one day and prints as 01:00:00.
            DateTime target = new DateTime(TimeSpan.FromSeconds((int)cellValue).Ticks);
            return FormatTime(target);
        }

        public static string FormatDate(DateTime cellValue)
        {
            return cellValue.ToString("yyyy-MM-dd");
        }

        public static string FormatDateTime(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static bool ContainsTimeString(string value)
        {
            // Only the FormatDateTime form has a space, so this separates its output from
            // FormatDate's.
            return (value.Contains(" "));
        }

        public class Functions
        {
            public static readonly string DATE = "date";
            public static readonly string TIME = "time";
        }

        public static DbConnection CreateMemoryDbConnection()
        {
            // SQLite gives each connection to :memory: its own private database, so every call
            // starts with an empty one.
            return new SQLiteConnection("Data Source=:memory:");
        }

        public static string BuildInsertIntoTableSql(string tableName, Dictionary<string, string> columnNameParameterNameMap)
        {
            DBInsertQuery insert = DBQuery.InsertInto(tableName);
            // Each pair adds its column and its parameter in the same step, which keeps the field
            // list and the value list aligned.
            foreach (var kvp in columnNameParameterNameMap)
            {
                var columnName = kvp.Key;
                var parameterName = kvp.Value;
                insert.Field(columnName);
                insert.Value(DBParam.Param(parameterName));
            }
            return ToSQL(insert);
        }

        public static string BuildCreateIndexSql(string tableName, string[] columnNames)
        {
            // The index name comes from the table name alone, so every call for the same table
            // gives the same name.
            var create = DBQuery.Create.Index("P_" + tableName);
            create.On(tableName);
            create.Columns(columnNames);
            return ToSQL(create);
        }

        public static string BuildCreateTableSql(string tableName, IEnumerable<FieldDescription> fields)
        {
            DBCreateTableQuery create = DBQuery.Create.Table(tableName);
            foreach (FieldDescription field in fields)
            {
                // String columns compare without regard to case; length -1 and Nullable apply to
                // every column.
                string nocase = field.DbType==DbType.String ? "COLLATE NOCASE" : string.Empty; 
                create.Add(field.DbName, field.DbType, -1, DBColumnFlags.Nullable, nocase);
            }
            return ToSQL(create);
        }

        public static string BuildDropTableSql(string tableName)
        {
            return ToSQL(DBQuery.Drop.Table(tableName));
        }

        public static AtlasCommon.Type.Time DateTimeToTime(DateTime cellValue)
        {
            // The date and any fraction of a second are dropped, so 14:30:15 gives 52215.
            return new AtlasCommon.Type.Time((int)new TimeSpan(cellValue.Hour,cellValue.Minute,cellValue.Second).TotalSeconds);
        }

        public static DBFunction Call(this DBFunction functionClause, string name)
        {
            // KnownFunction is set to (Function)(-1) and FunctionName to the given name, such as
            // Functions.DATE; the same object is returned so calls can be chained.
            functionClause.KnownFunction = (Function) (-1);
            functionClause.FunctionName = name;
            return functionClause;
        }

        public static DBFunction WithParameters(this DBFunction func, params DBClause[] param)
        {
            // Adds to any parameters already present and returns the same object.
            func.Parameters.AddRange(param);
            return func;
        }

        public static string ToSQL(this DBStatement db)
        {
            return db.ToSQLString(DB);
        }
    }
}
