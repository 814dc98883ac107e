/*
 * Each test builds a query in code, fills a QueryResult row by row and checks what comes back:
 * through the data contract serializer, through a list report's grouping, or through a field-key
 * lookup. The steps are always ServerQuery, then DataSource, then FieldOutputField added to the
 * source's OutputFields under its own Key. Next then opens a result row, and Add fills that row's
 * cells by field key. The report tests also wrap the server query in a MasterQuery and UnionQuery
 * on a list-report ClientQuery, then pass it to HeaderRecorder, which keeps only the group headers
 * it is given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.Report.Presentation;
using ReportType = CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.ReportType;
using Xunit;

namespace CyriRen.Atlas6.Common.Tests
{
    public class QueryModelTests
    {
        [Fact]
        public void QueryResultRoundTripsThroughDataContractSerializer()
        {
            var query = new ServerQuery();
            var customers = DataSource.Create(DataSourceType.Table, "CustTable", "Customers");
            query.AddDataSource(customers);
            var account = FieldOutputField.Create(customers, "AccountNum", "Account", Constants.SupportedTypes.STRING);
            var balance = FieldOutputField.Create(customers, "Balance", "Balance", Constants.SupportedTypes.REAL);
            // The later ColumnNames assertion expects exactly these two keys, in the order they
            // are added here.
            customers.OutputFields.Add(account.Key, account);
            customers.OutputFields.Add(balance.Key, balance);

            var result = new QueryResult(query);
            // Next must come before Add, since Add fills the row Next opened. The second row's
            // null balance checks that a null cell survives the round trip as null rather than
            // being dropped or defaulted.
            result.Next();
            result.Add(account.Key, "C-001");
            result.Add(balance.Key, 12.5m);
            result.Next();
            result.Add(account.Key, "C-002");
            result.Add(balance.Key, null);

            // The reporting contract returns IQueryResult, so the serializer is typed by the interface.
            var serializer = new DataContractSerializer(typeof(IQueryResult), new[] { typeof(QueryResult), typeof(ServerQuery) });
            IQueryResult read;
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, result);
                // The stream is rewound after writing; without it ReadObject would start at the
                // end of the data and have nothing to read.
                stream.Position = 0;
                read = (IQueryResult)serializer.ReadObject(stream);
            }

            Assert.Equal(new[] { account.Key, balance.Key }, read.ColumnNames);
            Assert.Equal("CustTable", read.ServerQuery.PrimaryDataSource.Name);
            // InitReader comes first, and the reader then sits before the first row: Read returns
            // true once for each of the two rows and false after the last.
            read.InitReader();
            Assert.True(read.Read());
            Assert.Equal("C-001", read.GetValue(account.Key));
            Assert.Equal(12.5m, read.GetValue(balance.Key));
            Assert.True(read.Read());
            Assert.Equal("C-002", read.GetValue(account.Key));
            Assert.Null(read.GetValue(balance.Key));
            Assert.False(read.Read());
        }

        /// <summary>
        /// Only the group headers are recorded, each as the group index, a colon and the header
        /// values joined by slashes, so "North" and "Oslo" in group 0 give "0:North/Oslo". Every
        /// other writer step does nothing, so these tests see grouping and nothing else.
        /// </summary>
        private sealed class HeaderRecorder : ReportWriterBase
        {
            public readonly List<string> Headers = new List<string>();
            public override void WriteStartReport(List<ColumnDefinition> outputColumns) { }
            public override void WriteEndReport() { }
            public override void WriteReportTitle(string title) { }
            public override void WriteStartGroup(ReportGroup reportGroup) { }
            public override void WriteGroupHeader(ReportGroup reportGroup, object[] headerRow, int groupIndex) { Headers.Add(groupIndex + ":" + string.Join("/", headerRow)); }
            public override void WriteGroupTotal(ReportGroup reportGroup, object[] groupHeader, object[] groupTotals, int groupNestedIndex) { }
            public override void WriteEndGroup(ReportGroup reportGroup) { }
            public override void WriteStartTable() { }
            public override void WriteTableColumnHeaders(List<ColumnDefinition> columnHeaders) { }
            public override void WriteEndTable() { }
            public override void WriteDataRow(object[] row) { }
            public override void WriteTableTotals(object[] total) { }
            public override void WriteGrandTotal(ReportGroup topMostGroup, object[] totals) { }
        }

        [Fact]
        public void ListReportWritesTheHeadersOfAGroupNestedInATwoHeaderGroup()
        {
            var query = new ServerQuery();
            var sales = DataSource.Create(DataSourceType.Table, "SalesTable", "Sales");
            query.AddDataSource(sales);
            var master = new MasterQuery(false);
            master.AddServerQuery(query);
            // The server query reaches the report through a master query inside the client query's
            // union query. The cast to ReportPresentation is where groups and output columns are
            // set.
            var clientQuery = ClientQuery.CreateReport(ReportType.ReportList);
            clientQuery.UnionQuery = new UnionQuery();
            clientQuery.UnionQuery.AddMasterQuery(master);
            var report = (ReportPresentation)clientQuery.Presentation;
            var columns = new List<ReportColumn>();
            // The loop order fixes columns[0] to columns[3] as Region, City, Customer and Amount;
            // only Amount is typed REAL.
            foreach (var name in new[] { "Region", "City", "Customer", "Amount" })
            {
                var field = FieldOutputField.Create(sales, name, name, name == "Amount" ? Constants.SupportedTypes.REAL : Constants.SupportedTypes.STRING);
                sales.OutputFields.Add(field.Key, field);
                var column = Column.CreateFieldColumn(query, field);
                clientQuery.UnionQuery.Columns.Add(column);
                columns.Add(ReportColumn.CreateReportColumn(column));
            }
            // Region and City head the outer group, Customer the inner one.
            var outer = new ReportGroup();
            outer.HeaderColumns.AddRange(columns.Take(2));
            var inner = new ReportGroup();
            inner.HeaderColumns.Add(columns[2]);
            report.Groups.Add(outer);
            report.Groups.Add(inner);
            // Amount is the only output column, so the other three fields appear only as group
            // headers.
            report.OutputColumns.Add(columns[3]);

            var result = new QueryResult(query);
            result.Next();
            // ElementAt picks keys by their position in OutputFields; the test relies on that
            // order matching the loop that added them.
            result.Add(sales.OutputFields.Keys.ElementAt(0), "North");
            result.Add(sales.OutputFields.Keys.ElementAt(1), "Oslo");
            result.Add(sales.OutputFields.Keys.ElementAt(2), "C-001");
            result.Add(sales.OutputFields.Keys.ElementAt(3), 10m);

            var writer = new HeaderRecorder();
            writer.Write(clientQuery, result);

            // One data row yields one header per group: index 0 carries both outer header values,
            // index 1 the customer.
            Assert.Equal(new[] { "0:North/Oslo", "1:C-001" }, writer.Headers);
        }

        [Fact]
        public void ListReportGroupsASundayUnderTheMondayThatStartsItsWeek()
        {
            var query = new ServerQuery();
            var sales = DataSource.Create(DataSourceType.Table, "SalesTable", "Sales");
            query.AddDataSource(sales);
            var master = new MasterQuery(false);
            master.AddServerQuery(query);
            var clientQuery = ClientQuery.CreateReport(ReportType.ReportList);
            clientQuery.UnionQuery = new UnionQuery();
            clientQuery.UnionQuery.AddMasterQuery(master);
            var report = (ReportPresentation)clientQuery.Presentation;
            var week = FieldOutputField.Create(sales, "InvoiceDate", "Week", Constants.SupportedTypes.DATETIME);
            // With week rounding the group header is the Monday that starts the date's week. Here
            // 12 December 10:00 and 13 December 16:00 both round to 7 December 00:00, so the two
            // rows share one group.
            week.DataRounding = DataRoundingType.Week;
            var amount = FieldOutputField.Create(sales, "Amount", "Amount", Constants.SupportedTypes.REAL);
            sales.OutputFields.Add(week.Key, week);
            sales.OutputFields.Add(amount.Key, amount);
            var weekColumn = Column.CreateFieldColumn(query, week);
            var amountColumn = Column.CreateFieldColumn(query, amount);
            clientQuery.UnionQuery.Columns.Add(weekColumn);
            clientQuery.UnionQuery.Columns.Add(amountColumn);
            var group = new ReportGroup();
            group.HeaderColumns.Add(ReportColumn.CreateReportColumn(weekColumn));
            report.Groups.Add(group);
            report.OutputColumns.Add(ReportColumn.CreateReportColumn(amountColumn));

            // Saturday 12 and Sunday 13 December 2026 both lie in the week that starts on Monday 7.
            var result = new QueryResult(query);
            result.Next();
            result.Add(week.Key, new DateTime(2026, 12, 12, 10, 0, 0));
            result.Add(amount.Key, 10m);
            result.Next();
            result.Add(week.Key, new DateTime(2026, 12, 13, 16, 0, 0));
            result.Add(amount.Key, 5m);

            // The culture is saved and restored in finally, so a failing assertion still leaves
            // later tests on the original culture.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // A culture whose weeks start on Monday.
                CultureInfo.CurrentCulture = new CultureInfo("en-GB");
                var writer = new HeaderRecorder();
                writer.Write(clientQuery, result);

                // The expected string is built while en-GB is current, so the DateTime is
                // formatted the same way as the header the writer joined.
                Assert.Equal(new[] { "0:" + new DateTime(2026, 12, 7) }, writer.Headers);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AFieldWithATwoLetterNameIsFoundAgainByItsAliasKey()
        {
            var query = new ServerQuery();
            var customers = DataSource.Create(DataSourceType.Table, "CustTable", "Customers");
            query.AddDataSource(customers);
            // The field is created but never added to OutputFields; only the key conversion is
            // under test.
            var id = FieldOutputField.Create(customers, "ID", "Id", Constants.SupportedTypes.STRING);

            // The full key turned into an alias key and back must give the field's original Key.
            Assert.Equal(id.Key, query.GetFullFieldKey(query.GetAliasFieldKey(id)));
        }
    }
}
