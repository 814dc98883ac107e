/*
 * Bulk-loads rows into a cache table. ImportData is a template method: the subclass supplies the
 * field list, a row sequence and a way to read one field from a row. The base class builds one
 * INSERT with a parameter per field and runs it once per row inside a single transaction. Three
 * sources are provided: a QueryResult paired with an entity, a QueryResult described by its own
 * output fields, and a list of object arrays checked against an entity. Subclass constructors must
 * set Connection and TableName, and the connection must be open before ImportData starts its
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.SQLite;

namespace CyriRen.Atlas6.CacheManager
{
    public abstract class ImportSqlBase
    {
        protected DbConnection Connection { get; set; }
        protected string TableName { get; set; }        
        protected abstract FieldInfo[] BuildFields();
        protected abstract object GetValue(object row, FieldInfo field);
        protected abstract IEnumerable<object> EnumerateData();
        /// <summary>
        /// ImportSqlQueryResultWithoutEntity never sets this, so it stays null there.
        /// </summary>
        protected Entity Entity { get; set; }

        public void ImportData()
        {
            FieldInfo[] fields = BuildFields();

            // Parameter objects keyed by field name, so each row's value lands on the parameter
            // for its column.
            var paramsList = new Dictionary<string, DbParameter>();

            using (var cmd = Connection.CreateCommand())
            {
                Dictionary<string, string> paramNameMap = new Dictionary<string, string>();
                foreach (FieldInfo field in fields)
                {
                    string fieldName = field.FieldName;

                    // Names run d0, d1 and so on in field order, matching the column order of the
                    // generated INSERT.
                    string paramName = string.Format("d{0}", paramNameMap.Count);
                    try
                    {
                        // A repeated field name makes Add throw; the message then lists the names
                        // accepted so far.
                        paramNameMap.Add(fieldName, paramName);
                    }
                    catch (Exception ex)
                    {
                        var sb = new StringBuilder();
                        sb.AppendLine(string.Format("Can't add parameter for column '{0}' ({1})", fieldName, paramName));
                        sb.AppendLine(string.Format(string.Join(",", paramNameMap.Keys), string.Empty));

                        throw new Exception(sb.ToString(), ex);
                    }
                    DbParameter param = cmd.CreateParameter();

                    param.ParameterName = paramName;
                    paramsList.Add(fieldName, param);
                }

                string sql = DBHelper.BuildInsertIntoTableSql(TableName, paramNameMap);
                cmd.CommandText = sql;

                foreach (var param in paramsList.Values)
                {
                    cmd.Parameters.Add(param);
                }

                // One transaction covers every row. If any insert throws, disposal without Commit
                // rolls back the rows already inserted.
                using (var insertTransaction = Connection.BeginTransaction())
                {
                    foreach (object row in EnumerateData())
                    {
                        foreach (FieldInfo field in fields)
                        {
                            object cellValue = GetValue(row, field);

                            var fieldName = field.FieldName;

                            // Each raw value goes through SQLiteUtility's formatting for the
                            // field's type before it is bound.
                            cellValue = SQLiteUtility.FormatCellValueBeforeInsert(field.FieldType, cellValue, false, false);

                            // The same parameter objects and command are reused for every row;
                            // only their values change.
                            paramsList[fieldName].Value = cellValue;
                        }
                        cmd.ExecuteNonQuery();
                    }
                    insertTransaction.Commit();
                }
            }
        }
    }

    class ImportSqlQueryResult : ImportSqlBase
    {
        protected override FieldInfo[] BuildFields()
        {
            Entity entity = Entity;
            QueryResult data = Data;

            // Pairs entity field i with result column i. Zip stops at the shorter sequence, so
            // extra fields or columns are dropped without error.
            return entity.Fields.Values.Zip(data.ColumnNames, (field, name) =>
                FieldInfo.CreateQueryResultFieldKey(field, name)).ToArray();
        }

        protected override object GetValue(object row, FieldInfo field)
        {
            // Ignores row and reads the current record of Data by column key. This works because
            // ImportData reads every field before moving to the next record.
            return Data.GetValue(field.DataColumnKey);
        }

        protected override IEnumerable<object> EnumerateData()
        {
            // Yields the QueryResult itself after each Read, so each yielded value is only valid
            // until the next one is requested.
            Data.InitReader();
            while (Data.Read())
            {
                yield return Data;
            }
        }

        private QueryResult Data { get; set; }

        internal ImportSqlQueryResult(DbConnection connection, string tableName, QueryResult data, Entity entity)
        {
            Connection = connection;
            TableName = tableName;
            Entity = entity;
            Data = data;
        }
    }

    public class ImportSqlQueryResultWithoutEntity : ImportSqlBase
    {
        private QueryResult Data { get; set; }

        public ImportSqlQueryResultWithoutEntity(DbConnection connection, string tableName, QueryResult data)
        {
            Connection = connection;
            TableName = tableName;
            Data = data;
        }

        protected override FieldInfo[] BuildFields()
        {
            // Each output field supplies its key as both the column name and the lookup key, and
            // its computed type as the field type.
            return Data.ServerQuery.Fields.Select(field =>
                FieldInfo.CreateOutputFieldKey(field)).ToArray();
        }

        protected override object GetValue(object row, FieldInfo field)
        {
            return Data.GetValue(field.DataColumnKey);
        }

        protected override IEnumerable<object> EnumerateData()
        {
            Data.InitReader();
            while (Data.Read())
            {
                yield return Data;
            }
        }
    }

    class ImportSqlDataRows : ImportSqlBase
    {
        private List<object[]> DataRows { get; set; }

        internal ImportSqlDataRows(DbConnection connection, string tableName, List<object[]> dataRows, Entity entity)
        {
            Connection = connection;
            TableName = tableName;
            Entity = entity;
            DataRows = dataRows;
        }

        protected override FieldInfo[] BuildFields()
        {
            // Only the first row is checked, and an empty list passes. A later row that is shorter
            // fails with an index error in GetValue.
            if (DataRows.Any() && DataRows[0].Length != Entity.Fields.Count)
            {
                throw new Exception("Number of fields in entity does not match number of columns in data");
            }

            // Field i reads element i of each row array.
            return Entity.Fields.Values.Select((field, i) =>
                FieldInfo.CreateListIndex(field, i)).ToArray();
        }

        protected override object GetValue(object row, FieldInfo field)
        {
            return ((object[])row)[field.DataColumnIndex];
        }

        protected override IEnumerable<object> EnumerateData()
        {
            foreach (object[] row in DataRows)
            {
                yield return row;
            }
        }
    }

    /// <summary>
    /// Describes one target column and where its value sits in a source row: by position for object
    /// arrays, or by key for query results. Each factory sets one of the two and leaves the other
    /// at 0 or null.
    /// </summary>
    public class FieldInfo
    {
        internal string FieldType { get; set; }
        internal string FieldName { get; set; }
        internal int DataColumnIndex { get; set; }
        internal string DataColumnKey { get; set; }

        public static FieldInfo CreateListIndex(EntityField entityField, int dataColumnIndex)
        {
            return new FieldInfo(dataColumnIndex)
            {
                FieldType = entityField.GetFieldType(),
                FieldName = entityField.GetName()
            };
        }

        public static FieldInfo CreateQueryResultFieldKey(EntityField entityField, string dataColumnKey)
        {
            return new FieldInfo(dataColumnKey)
            {
                FieldType = entityField.GetFieldType(),
                FieldName = entityField.GetName()
            };
        }

        private FieldInfo(string dataColumnKey)
        {
            DataColumnKey = dataColumnKey;
        }

        private FieldInfo(int dataColumnIndex)
        {
            DataColumnIndex = dataColumnIndex;
        }

        public static FieldInfo CreateOutputFieldKey(FieldOutputField field)
        {
            return new FieldInfo(field.Key)
            {
                FieldType = field.GetComputedType(),
                FieldName = field.Key,
            };
        }
    }

}
