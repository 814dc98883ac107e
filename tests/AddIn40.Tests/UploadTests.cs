using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyriRen.Atlas40.AIBase.Upload;
using CyriRen.Atlas40.AtlasClientServiceLibrary;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace AddIn40.Tests
{
    /// <summary>
    /// A main-table upload of a sheet's rows as AddInBase.UploadData runs it (the add-in itself
    /// can't load without WPF): 013's UploadDataConsolidation steps resolve the template's columns
    /// into typed rows, and the rows go to the client service only when no row was refused.
    /// </summary>
    public class UploadTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public UploadTests(Server server)
        {
            _server = server;
        }

        [Fact]
        public void SheetRowsAreUploadedIntoTheMainTableLeavingOutEmptyAndIncompleteRows()
        {
            Workbook workbook = Sheet(new object[,]
            {
                { "2001", "Delta Dive", "10", "1500" },
                { "", "", "", "" },
                { "", "No account", "20", "75" },
                { "2002", "Echo Emporium", "20", "250.5" }
            });
            var logs = new List<TransactionLog>();

            bool uploaded = SheetUpload.UploadData(_server.Client, workbook, CustTableTemplate(), logs, new List<QueryResult>());

            // The empty row goes silently, the row without its mandatory account with a warning.
            Assert.True(uploaded);
            Assert.Equal(2, logs.Single().InsertedRecords);
            Assert.Single(logs.Single().WarningMessages[-1]);
            Assert.Equal(new[] { "2001|Delta Dive|10|1500", "2002|Echo Emporium|20|250.5" }, Customers(_server.Client, "200"));
        }

        [Fact]
        public void ARowWhoseNumberFailsToParseStopsTheWholeUpload()
        {
            Workbook workbook = Sheet(new object[,]
            {
                { "3001", "Foxtrot Foods", "10", "900" },
                { "3002", "Golf Gear", "10", "12,5x" }
            });
            var logs = new List<TransactionLog>();

            bool uploaded = SheetUpload.UploadData(_server.Client, workbook, CustTableTemplate(), logs, new List<QueryResult>());

            Assert.False(uploaded);
            Assert.Equal(new[] { "Failed to parse 12,5x" }, logs.Single().ErrorMessages[1]);
            Assert.Empty(Customers(_server.Client, "300"));
        }

        /// <summary>
        /// The sheet rows from A2 on, each template column's values under its own name
        /// (UploadAccountNum, UploadName, UploadCustGroup, UploadCreditMax).
        /// </summary>
        internal static Workbook Sheet(object[,] rows)
        {
            var excel = new ApplicationClass();
            Workbook workbook = excel.Workbooks.Add();
            int last = rows.GetLength(0) + 1;
            excel.get_Range("A2:D" + last).Value2 = rows;
            string[] names = { "UploadAccountNum", "UploadName", "UploadCustGroup", "UploadCreditMax" };
            for (int i = 0; i < names.Length; i++)
            {
                string column = ((char)('A' + i)).ToString();
                workbook.Names.Add(names[i], excel.get_Range(column + "2:" + column + last));
            }
            return workbook;
        }

        /// <summary>
        /// A main-table insert template as the upload designer saves it: each column takes its
        /// values from a named range ("=Name"); account and group are mandatory.
        /// </summary>
        internal static Query CustTableTemplate()
        {
            var query = new QueryImpl { QueryType = QueryType.Insert, DataConnection = new DataConnection { Name = "AX" }, ReportTitle = "Customers" };
            query.DataAreaId = "dat";
            var table = new DataSource(DataSourceType.Table, "CustTable");
            query.AddDataSource(table);
            Add(query, table, "AccountNum", "String", true).Fields[0].Attributes["UniqueField"] = bool.TrueString;
            Add(query, table, "Name", "String", false);
            Add(query, table, "CustGroup", "String", true);
            Add(query, table, "CreditMax", "Real", false);
            return query;
        }

        /// <summary>
        /// The data service's customers whose account starts with the prefix, as
        /// "account|name|group|credit limit".
        /// </summary>
        internal static string[] Customers(AtlasClientService client, string accountPrefix)
        {
            var query = new QueryImpl { QueryType = QueryType.Table, DataConnection = new DataConnection { Name = "AX" } };
            query.DataAreaId = "dat";
            var table = new DataSource(DataSourceType.Table, "CustTable");
            query.AddDataSource(table);
            string[] fields = { "AccountNum", "Name", "CustGroup", "CreditMax" };
            foreach (string name in fields)
            {
                var field = new FieldOutputField(name, Aggregation.None, false, name == "CreditMax" ? "Real" : "String", name, table);
                table.OutputFields.Add(field.Key, field);
            }
            QueryResult result = client.QueryGet(query);
            var rows = new List<string>();
            result.InitReader();
            while (result.Read())
            {
                rows.Add(string.Join("|", fields.Select(name => Convert.ToString(result.GetValue(table.Key + "." + name), CultureInfo.InvariantCulture))));
            }
            return rows.Where(row => row.StartsWith(accountPrefix)).OrderBy(row => row).ToArray();
        }

        private static Column Add(Query query, DataSource dataSource, string name, string type, bool mandatory)
        {
            var field = new FieldOutputField(name, Aggregation.None, false, type, name, dataSource);
            dataSource.OutputFields.Add(field.Key, field);
            var column = new Column(field, query.Columns.Count) { UploadValue = "=Upload" + name };
            column.Attributes[ColumnAttributes.IsMandatory] = mandatory.ToString();
            query.Columns.Add(column);
            return column;
        }
    }

    /// <summary>
    /// AddInBase.UploadData(query, logList, dataList, false) with its ResolveUploadTemplate, step by
    /// step on 013's UploadDataConsolidation, for a template whose columns name ranges of the sheet.
    /// </summary>
    internal static class SheetUpload
    {
        /// <summary>
        /// Under Mono, without WPF, the first method compiled that calls into AddInBase
        /// (ConvertToValueTypes asks AddInBase.Client for enum fields) fails once with AddInBase's
        /// field-type load error; the class is then marked broken and later compiles go through.
        /// The failure is taken here once, so the steps below run in any test order.
        /// </summary>
        static SheetUpload()
        {
            try
            {
                typeof(CyriRen.Atlas40.AIBase.AddInBase).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            }
            catch (TypeLoadException)
            {
            }
        }

        public static bool UploadData(AtlasClientService client, Workbook workbook, Query query, List<TransactionLog> logList, List<QueryResult> dataList)
        {
            string message = dataList.Count <= 0 ? ResolveUploadTemplate(workbook, query, dataList, logList) : null;
            if (message != null || logList.Any(log => log.ErrorMessages.Count > 0))
            {
                return false;
            }
            List<TransactionLog> serviceLogs = client.UploadData(dataList);
            foreach (TransactionLog log in logList)
            {
                foreach (KeyValuePair<int, List<string>> warning in log.WarningMessages)
                {
                    serviceLogs.ForEach(serviceLog => serviceLog.AddWarningMessage(warning.Key, warning.Value));
                }
            }
            logList.Clear();
            logList.AddRange(serviceLogs);
            return !logList.Any(log => log.ErrorMessages.Count > 0 && log.WarningMessages.Count > 0);
        }

        private static string ResolveUploadTemplate(Workbook workbook, Query query, List<QueryResult> dataList, List<TransactionLog> logList)
        {
            var log = new TransactionLog();
            UploadDataConsolidation.RemoveEmptyColumns(query);

            // ExtractFieldTypesAndResolveFilter: each column's type, and the values of the range
            // its upload value names, read by the add-in's GetControlValues (as cell texts here:
            // the add-in, which that step is handed, can't be made without WPF).
            List<string> fieldTypes = query.Columns.Select(column => column.Fields[0].Type).ToList();
            List<List<string>> values = query.Columns.Select(column => workbook.Names.Cast<Name>()
                .Single(name => name.Name == column.UploadValue.Substring(1)).RefersToRange.Cells.Cast<Range>()
                .Select(cell => Convert.ToString((object)cell.Value2, CultureInfo.InvariantCulture) ?? string.Empty).ToList()).ToList();

            string message = UploadDataConsolidation.PopulateAdditionalData(values, query);
            if (message != null)
            {
                return message;
            }
            UploadDataConsolidation.RemoveEmptyRowsAndEmptyMandatoryColumn(values, fieldTypes, query, log);
            message = UploadDataConsolidation.ProcessIncrementalColumns(values, query);
            var typedValues = new List<List<object>>();
            if (message == null)
            {
                message = UploadDataConsolidation.ConvertToValueTypes(query.DataConnection.Name, fieldTypes, values, typedValues,
                    query.Columns.Select(column => column.Fields[0]).ToList(), log);
            }
            if (message != null)
            {
                return message;
            }
            QueryResult rows = new QueryResultImpl(query);
            for (int row = 0; row < typedValues[0].Count; row++)
            {
                rows.Next();
                for (int column = 0; column < query.Columns.Count; column++)
                {
                    rows.Add(query.Columns[column].Fields[0].Key, typedValues[column][row]);
                }
            }
            dataList.Add(rows);
            logList.Add(log);
            return UploadDataConsolidation.ValidateUploadTemplate(dataList);
        }
    }
}
