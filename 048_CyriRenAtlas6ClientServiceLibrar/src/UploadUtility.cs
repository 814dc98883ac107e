/*
 * Checks each uploaded row's values against the main tables the server reports for their fields. A
 * first pass asks the client for each column's main table and keeps a list whose positions match
 * ColumnNames. A second pass reads every row and, for each column that has a main table, builds a
 * one-table query filtered on the row's value; when the query returns no rows, it adds an error to
 * the log. ColumnNames must give the same order on both passes for those positions to line up.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.ClientServiceLibrary
{
    public static class UploadUtility
    {
        /// <summary>
        ///     Check if Main Tables tagged in fields are still existing in the database.
        /// </summary>
        /// <param name="data">QueryResult</param>
        /// <param name="client">Client</param>
        /// <param name="log">Transaction Log</param>
        public static void PerformMainTableValidation(IQueryResult data, AtlasClientService client, TransactionLog log)
        {
            IServerQuery serverQuery = data.ServerQuery;
            var mainTables = new List<Entity>();

            foreach (string column in data.ColumnNames)
            {
                FieldOutputField field = serverQuery.GetField(column);
                Entity mainTable = client.MainTable(serverQuery.DataConnection.Name, field.DsName, field.Name);
                // A main table with the same name as the field's own data source is stored as
                // null, so that table is not checked against itself.
                if (mainTable != null && mainTable.Attributes["Name"].Equals(field.DsName))
                {
                    mainTable = null;
                }

                // Null entries are still added so that index col in the row loop matches the
                // column's position.
                mainTables.Add(mainTable);
            }

            data.InitReader();
            while (data.Read())
            {
                // col restarts at zero for each row and advances for every column, including
                // skipped ones, keeping mainTables[col] paired with columnName.
                int col = 0;
                foreach (string columnName in data.ColumnNames)
                {
                    if (mainTables[col] != null)
                    {
                        MasterQuery mq = new MasterQuery(true);
                        IServerQuery mainTableQuery = mq.ServerQueries.First<IServerQuery>();
                        mainTableQuery.QueryType = QueryType.DataOnly;
                        mainTableQuery.DataConnection = new DataConnection()
                        {
                            Name = serverQuery.DataConnection.Name
                        };

                        DataSource mainTableDataSource = DataSource.Create(DataSourceType.Table, mainTables[col].Attributes["Name"].ToString());
                        mainTableQuery.AddDataSource(mainTableDataSource);
                        // The main table is read on its own key field, which its RelatedField attribute names.
                        string relatedField = mainTables[col].Attributes["RelatedField"];
                        FieldOutputField moms =
                            FieldOutputField.Create(
                                relatedField,
                                Aggregation.None,
                                false,
                                type: serverQuery.GetField(columnName).Type,
                                dataSource: mainTableDataSource);
                        mainTableDataSource.OutputFields.Add(moms.Key, moms);

                        mq.Columns.Add(Column.CreateFieldColumn(mainTableQuery, moms));

                        // The row's value, as text in the current thread's culture, becomes a
                        // range on the related field, restricting the query to matching main-table
                        // rows.
                        FieldString fs = new FieldString(data.GetStringValue(columnName, Thread.CurrentThread.CurrentCulture),
                                dataSource: mainTableDataSource, name: relatedField);
                        mainTableDataSource.RangeFields.Add(fs.Key, fs);
                        // No result means the value was not found. The error is recorded against
                        // data.Index, for example "X does not exist in" followed by the main
                        // table's Label attribute.
                        if (client.RunQuery(mq, smallDataSet: true).Count() == 0)
                        {
                            log.AddErrorMessage(data.Index, $"{data.GetStringValue(columnName, Thread.CurrentThread.CurrentCulture)} does not exist in {mainTables[col].Attributes["Label"]}");
                        }
                    }

                    col++;
                }
            }
        }
    }
}
