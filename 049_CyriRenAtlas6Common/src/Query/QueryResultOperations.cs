/*
 * Converts query results between IQueryResult and other tabular forms: an ADO.NET DataTable, an
 * in-memory SQLite table and lists of dictionaries. Each path calls InitReader before walking
 * rows, then uses Read to consume a result or Next and Add to fill one. ToSQLite returns the open
 * connection, and its in-memory data lasts only while the caller keeps that connection open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Transactions;
using Perceiveit.Data.Query;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.SQLite;

namespace CyriRen.Atlas6.Common.Query
{
    public static class QueryResultOperations
    {
        /// <summary>
        /// Columns are keyed by each field's Key and typed from its computed type, so the result's
        /// column names must match those keys.
        /// </summary>
        public static DataTable ToDataTable(IQueryResult queryResult, IServerQuery serverQuery)
        {
            var dataTable = new DataTable(serverQuery.PrimaryDataSource.Name);
            foreach (FieldOutputField field in serverQuery.Fields)
            {
                dataTable.Columns.Add(
                    new DataColumn(field.Key,
                                   TypeUtil.DataType(field.GetComputedType())));
            }

            queryResult.InitReader();
            while (queryResult.Read())
            {
                var row = dataTable.NewRow();
                foreach (var kv in queryResult.ColumnNames)
                {
                    // Null values are stored as DBNull.
                    row[kv] = queryResult.GetValue(kv) ?? DBNull.Value;
                }
                dataTable.Rows.Add(row);
            }
            return dataTable;
        }

        /// <summary>
        /// The table is always named "T0", with columns c0, c1 and so on, typed from the union
        /// query's columns in order.
        /// </summary>
        public static DbConnection ToSQLite(IQueryResult queryResult, out string tableName)
        {
            if (queryResult.UnionQuery == null)
            {
                throw new Exception("A union query must be defined for this functionality to work.");
            }

            tableName = "T" + 0;

            var sqLiteConnection = new SQLiteConnection("Data Source=:memory:");
            // Opened with no ambient transaction: under Mono a thread that opened a WCF channel keeps its
            // TransactionScope as Transaction.Current, completed once the channel closes, and Open reads
            // Transaction.Current whatever Enlist says ("The current TransactionScope is already complete").
            using (new TransactionScope(TransactionScopeOption.Suppress))
            {
                sqLiteConnection.Open();
            }

            var createTable = DBQuery.Create.Table(tableName);

            var varTypes = new List<string>();
            for (var i = 0; i < queryResult.UnionQuery.Columns.Count; i++)
            {
                varTypes.Add(queryResult.UnionQuery.Columns[i].GetComputedType());
                // Every column is nullable with size -1; its type string stays in varTypes so
                // values can be formatted at insert time.
                createTable.Add("c" + i, SQLiteUtility.GetDbType(varTypes[i]), -1, DBColumnFlags.Nullable);
            }

            var command = sqLiteConnection.CreateCommand();
            command.CommandText = createTable.ToSQL();

            command.ExecuteNonQuery();

            command = sqLiteConnection.CreateCommand();

            var insertData = DBQuery.InsertInto(tableName);

            var paramDictionary = new Dictionary<string, DbParameter>();

            var parameterCounter = 0;
            // Binds column ci to parameter pi, e.g. c2 to p2, and keeps each parameter under its
            // column name, so each row only changes values on one reused command.
            for (var i = 0; i < queryResult.UnionQuery.Columns.Count; i++)
            {
                var columnName = "c" + i;
                insertData.Field(columnName);

                var paramName = "p" + (parameterCounter);
                insertData.Value(DBParam.Param(paramName));

                var param = command.CreateParameter();
                param.ParameterName = paramName;
                command.Parameters.Add(param);
                paramDictionary.Add(columnName, param);

                parameterCounter++;
            }

            command.CommandText = insertData.ToSQL();

            // All inserts run in one transaction and are written by a single commit.
            using (SQLiteTransaction transaction = sqLiteConnection.BeginTransaction())
            {
                queryResult.InitReader();
                while (queryResult.Read())
                {
                    for (int i = 0; i < queryResult.UnionQuery.Columns.Count; i++)
                    {
                        // Values are read by column index as a string, "0", "1" and so on, in the
                        // order of the union query's columns.
                        var value = queryResult.GetValue(i.ToString());

                        // Each value is formatted for SQLite using its column's computed type.
                        value = SQLiteUtility.FormatCellValueBeforeInsert(varTypes[i], value, true, true);

                        paramDictionary["c" + i].Value = value;
                    }
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            return sqLiteConnection;
        }

        /// <summary>
        /// The table needs a column for each name in the result's ColumnNames; each DataTable row
        /// gets one Next, and DBNull becomes null.
        /// </summary>
        public static void CopyFromDataTable(IQueryResult queryResult, DataTable dataTable)
        {
            queryResult.InitReader();
            foreach (DataRow row in dataTable.Rows)
            {
                queryResult.Next();
                foreach (var kv in queryResult.ColumnNames)
                {
                    queryResult.Add(kv, row[kv].Equals(DBNull.Value) ? null : row[kv]);
                }
            }
        }

        public static QueryResult CreateQueryResultFromDataTable(IServerQuery query, DataTable dataTable)
        {
            var qr = new QueryResult(query);
            CopyFromDataTable(qr, dataTable);
            return qr;
        }

        /// <summary>
        /// Each dictionary must contain every column name of the result, or its indexer throws
        /// KeyNotFoundException; DBNull values become null.
        /// </summary>
        public static QueryResult CreateQueryResultFromListofDictionaries(IMasterQuery masterQuery, IEnumerable<Dictionary<string, object>> resultSet)
        {
            var qr = new QueryResult(masterQuery);
            qr.InitReader();
            foreach (var row in resultSet)
            {
                qr.Next();
                foreach (var kv in qr.ColumnNames)
                {
                    object o = row[kv];
                    if (o == DBNull.Value)
                    {
                        o = null;
                    }
                    qr.Add(kv, o);
                }
            }
            return qr;
        }
    }
}
