/*
 * Builds report queries over CustTrans, runs them on the shared Server's client or feeds in fixed
 * results, and checks the cell grid that ReportData lays out. Cases cover a plain list, the
 * transposed list, grouping, page breaks, date groups under a Thai culture, cross-tabs, and blank
 * amounts. A month-rounding helper and the list report's file extension are checked as well. The
 * List, CrossTab and Add helpers build the queries; Add numbers the columns in the order they are
 * added. Grids are compared after Cast<object>, which walks a two-dimensional array row by row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.Report;
using CyriRen.Atlas40.UserControlsWPF;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace AddIn40.Tests
{
    /// <summary>
    /// List and cross-tab reports as ThisAddIn.RefreshReport lays them out (the add-in itself can't
    /// load without WPF): the report query runs on the client service and 018's report model
    /// (ReportData) gives the cells, as R1C1 formulas, that the add-in writes from the report's
    /// named range ("AtlasReport_n") on.
    /// </summary>
    public class ReportTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public ReportTests(Server server)
        {
            _server = server;
        }

        [Fact]
        public void AListReportIsLaidOutByTheReportModelIntoTheReportRange()
        {
            // Voucher and amount columns, limited to the transactions of account 1001.
            Query query = List("1001");

            // An empty PeriodResult is passed, with the invariant culture's short date pattern as
            // the date format.
            var reportData = new ReportData(query, _server.Client.QueryGet(query), HostAppType.Excel, new PeriodResult(),
                CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern);
            reportData.PopulateReportData();

            // Headings, then one row per transaction of the account; text is marked as text for Excel.
            Assert.Equal(new[] { 4, 2 }, new[] { reportData.Rows, reportData.Columns });
            Assert.Equal(new object[] { "Voucher", "AmountMST", "'ARI-0001", 1200.0, "'ARI-0002", 845.25, "'ARP-0001", -1200.0 },
                reportData.Data.Cast<object>().ToArray());
        }

        [Fact]
        public void AListReportTransposedHasARowPerColumnAndAColumnPerRow()
        {
            Query query = List("1001");

            var reportData = new ReportData(query, _server.Client.QueryGet(query), HostAppType.Excel, new PeriodResult(),
                CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern);
            reportData.PopulateReportData();
            object[,] transposed = reportData.TransposedData;

            // TransposedData swaps the dimensions from 4×2 to 2×4. Read row by row, its first row
            // is the Voucher heading followed by the vouchers.
            Assert.Equal(new[] { 2, 4 }, new[] { transposed.GetLength(0), transposed.GetLength(1) });
            Assert.Equal(new object[] { "Voucher", "'ARI-0001", "'ARI-0002", "'ARP-0001", "AmountMST", 1200.0, 845.25, -1200.0 },
                transposed.Cast<object>().ToArray());
        }

        [Fact]
        public void AListReportGroupedOnAColumnHasAHeadingForEachValue()
        {
            // The same query as List but with no range on the account, so every account's
            // transactions come back.
            Query query = new QueryImpl { QueryType = QueryType.Report, DataConnection = new DataConnection { Name = "AX" } };
            query.DataAreaId = "dat";
            var trans = new DataSource(DataSourceType.Table, "CustTrans");
            query.AddDataSource(trans);
            Add(query, trans, "AccountNum", "String", Aggregation.None);
            Add(query, trans, "Voucher", "String", Aggregation.None);
            // Grouped with the account as its heading, as the report designer sets a group column.
            query.Columns[0].Group = true;
            // A group column is marked with Group and given a header column over its own field at
            // position 0.
            query.Columns[0].HeaderColumns = new List<Column> { new Column(query.Columns[0].Fields[0], 0) };

            var reportData = new ReportData(query, _server.Client.QueryGet(query), HostAppType.Excel, new PeriodResult(),
                CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern);
            reportData.PopulateReportData();

            // Each account's heading as a string formula, then its vouchers under the column heading.
            Assert.Equal(new[] { 8, 1 }, new[] { reportData.Rows, reportData.Columns });
            Assert.Equal(new object[] { "=\"1001\"", "Voucher", "'ARI-0001", "'ARI-0002", "'ARP-0001", "=\"1002\"", "Voucher", "'ARI-0003" },
                reportData.Data.Cast<object>().ToArray());
        }

        [Fact]
        public void APageBreakBeforeAGroupHeadingComesBetweenTheGroupsInTheOutputObjects()
        {
            Query query = new QueryImpl { QueryType = QueryType.Report, DataConnection = new DataConnection { Name = "AX" } };
            query.DataAreaId = "dat";
            var trans = new DataSource(DataSourceType.Table, "CustTrans");
            query.AddDataSource(trans);
            Add(query, trans, "AccountNum", "String", Aggregation.None);
            Add(query, trans, "Voucher", "String", Aggregation.None);
            query.Columns[0].Group = true;
            query.Columns[0].HeaderColumns = new List<Column> { new Column(query.Columns[0].Fields[0], 0) };
            // HeaderPageBreak Before asks for a break ahead of each group heading.
            query.Columns[0].HeaderPageBreak = Column.BreakPosition.Before;

            var reportData = new ReportData(query, _server.Client.QueryGet(query), HostAppType.Excel, new PeriodResult(),
                CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern);
            reportData.PopulateReportData();

            // Each account's heading line and vouchers' list object; the break recorded at the second
            // heading's row (the first heading takes none) comes between the two accounts.
            Assert.Equal(new[] { 5 }, reportData.PageBreaks.ToArray());
            // Each group gives a blank line for its heading and a list object for its rows, with
            // the page break only between the two groups.
            Assert.Equal(new[]
                {
                    OutputObject.OutputObjectType.BlankLine, OutputObject.OutputObjectType.ListObject, OutputObject.OutputObjectType.PageBreak,
                    OutputObject.OutputObjectType.BlankLine, OutputObject.OutputObjectType.ListObject
                },
                reportData.OutputObjects().Cast<OutputObject>().Select(o => o.OutputType).ToArray());
        }

        [Fact]
        public void AListReportGroupedOnADateUnderAThaiCultureHasTheRecordsOfEachDateUnderItsHeading()
        {
            Query query = new QueryImpl { QueryType = QueryType.Report, DataConnection = new DataConnection { Name = "AX" } };
            query.DataAreaId = "dat";
            var trans = new DataSource(DataSourceType.Table, "CustTrans");
            query.AddDataSource(trans);
            Add(query, trans, "TransDate", "Date", Aggregation.None);
            Add(query, trans, "Voucher", "String", Aggregation.None);
            query.Columns[0].Group = true;
            query.Columns[0].HeaderColumns = new List<Column> { new Column(query.Columns[0].Fields[0], 0) };
            // The caller's culture is saved and restored in finally, so later code on this thread
            // does not run under the Thai culture.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The Thai culture writes dates in its Buddhist calendar (2026 is 2569).
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                var reportData = new ReportData(query, _server.Client.QueryGet(query), HostAppType.Excel, new PeriodResult(),
                    CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern);
                reportData.PopulateReportData();

                // Keeping only the apostrophe cells drops the date headings, whose text depends on
                // the Thai calendar. The vouchers left are expected in the order of their date
                // groups.
                Assert.Equal(new object[] { "'ARI-0001", "'ARP-0001", "'ARI-0003", "'ARI-0002" },
                    reportData.Data.Cast<object>().Where(cell => cell.ToString().StartsWith("'")).ToArray());
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ACrossTabReportHasAColumnPerLabelValueWithItsSumAndARowTotal()
        {
            Query query = CrossTab();

            var reportData = new ReportData(query, _server.Client.QueryGet(query), HostAppType.Excel, new PeriodResult(),
                CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern);
            reportData.PopulateReportData();

            // A row per currency, a column per account with its sum, then the row total as an R1C1
            // formula over the account columns; the last row is left for the table's total row.
            Assert.Equal(new object[] { "1001", "1002" }, reportData.CrossTabLabels.ToArray());
            // Three rows are the heading row, one row for the one currency, and the blank row left
            // for totals. Four columns are the currency, the two accounts and the total.
            Assert.Equal(new[] { 3, 4 }, new[] { reportData.Rows, reportData.Columns });
            Assert.Equal(new object[]
                {
                    "CurrencyCode", "'1001", "'1002", "Total - AmountMST",
                    "'USD", 845.25, 310.4, "=RC[-2]+RC[-1]",
                    "", "", "", ""
                },
                reportData.Data.Cast<object>().ToArray());
        }

        [Fact]
        public void ACrossTabReportGroupedOnItsRowColumnIsLaidOutUnderEachGroupHeading()
        {
            Query query = CrossTab();
            // Grouped on the currency, with the vouchers as rows and the group's heading and footers as
            // the report designer keeps them: the currency, then one footer for each column after it.
            Add(query, query.DataSources[0], "Voucher", "String", Aggregation.None);
            query.Columns[0].Group = true;
            query.Columns[0].HeaderColumns = new List<Column> { new Column(query.Columns[0].Fields[0], 0) };
            // One footer for each column after the first, each over that column's first field at
            // Order − 1. Account, amount and voucher get 0, 1 and 2.
            query.Columns[0].FooterColumns = query.Columns.Skip(1).Select(column => new Column(column.Fields[0], column.Order - 1)).ToList();

            var reportData = new ReportData(query, _server.Client.QueryGet(query), HostAppType.Excel, new PeriodResult(),
                CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern);
            reportData.PopulateReportData();

            // The currency's heading, then a row per voucher with its amount under its account and
            // the row total, and the total row.
            Assert.Equal(new[] { 8, 4 }, new[] { reportData.Rows, reportData.Columns });
            Assert.Equal(new object[]
                {
                    "=\"USD\"", "", "", "",
                    "Voucher", "'1001", "'1002", "Total - AmountMST",
                    "'ARI-0001", 1200.0, 0.0, "=RC[-2]+RC[-1]",
                    "'ARI-0002", 845.25, 0.0, "=RC[-2]+RC[-1]",
                    "'ARP-0001", -1200.0, 0.0, "=RC[-2]+RC[-1]",
                    "'ARI-0003", 0.0, 310.4, "=RC[-2]+RC[-1]",
                    "", "", "", "",
                    "Total", "[AtlasFormula]Sum(AtlasReport_(n)_Table_1[[#Totals],['1001]])",
                    "[AtlasFormula]Sum(AtlasReport_(n)_Table_1[[#Totals],['1002]])",
                    "[AtlasFormula]Sum(AtlasReport_(n)_Table_1[[#Totals],[Total - AmountMST]])"
                },
                reportData.Data.Cast<object>().ToArray());
        }

        [Fact]
        public void ACrossTabReportGroupedOverASourceWithABlankAmountSumsTheOtherAmounts()
        {
            Query query = CrossTab();
            Add(query, query.DataSources[0], "Voucher", "String", Aggregation.None);
            query.Columns[0].Group = true;
            query.Columns[0].HeaderColumns = new List<Column> { new Column(query.Columns[0].Fields[0], 0) };
            query.Columns[0].FooterColumns = query.Columns.Skip(1).Select(column => new Column(column.Fields[0], column.Order - 1)).ToList();
            // A source with nulls (SQL, OData) gives a blank amount, which the report's table holds as DBNull.
            var result = new QueryResultImpl(query, new[] { "1001", "1002", "1002" }.Zip(new object[] { 845.25, null, 310.4 },
                (account, amount) => new Dictionary<string, object>
                {
                    { query.Columns[0].FieldKey, "USD" }, { query.Columns[1].FieldKey, account },
                    { query.Columns[2].FieldKey, amount }, { query.Columns[3].FieldKey, "V" + amount }
                }));

            var reportData = new ReportData(query, result, HostAppType.Excel, new PeriodResult(),
                CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern);
            reportData.PopulateReportData();

            // Skip(8) passes over the heading row and the column-heading row (2 × 4 cells), and
            // Take(12) reads the three voucher rows. The blank amount shows as 0.0 under both
            // accounts, and its row total formula is kept.
            Assert.Equal(new object[]
                {
                    "'V845.25", 845.25, 0.0, "=RC[-2]+RC[-1]",
                    "'V", 0.0, 0.0, "=RC[-2]+RC[-1]",
                    "'V310.4", 0.0, 310.4, "=RC[-2]+RC[-1]"
                },
                reportData.Data.Cast<object>().Skip(8).Take(12).ToArray());
        }

        [Fact]
        public void AListReportGroupedOverASourceWithABlankAmountTotalsTheOtherAmounts()
        {
            var query = new QueryImpl { QueryType = QueryType.Report, DataConnection = new DataConnection { Name = "AX" } };
            var trans = new DataSource(DataSourceType.Table, "CustTrans");
            query.AddDataSource(trans);
            Add(query, trans, "CurrencyCode", "String", Aggregation.None);
            Add(query, trans, "AmountMST", "Real", Aggregation.Sum);
            query.Columns[0].Group = true;
            query.Columns[0].HeaderColumns = new List<Column> { new Column(query.Columns[0].Fields[0], 0) };
            query.Columns[0].FooterColumns = new List<Column> { new Column(query.Columns[1].Fields[0], 0) };
            // Three USD rows with the middle amount null; this query sets no DataAreaId.
            var result = new QueryResultImpl(query, new object[] { 845.25, null, 310.4 }.Select(amount =>
                new Dictionary<string, object> { { query.Columns[0].FieldKey, "USD" }, { query.Columns[1].FieldKey, amount } }));

            var reportData = new ReportData(query, result, HostAppType.Excel, new PeriodResult(),
                CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern);
            reportData.PopulateReportData();

            // In a list layout the blank amount stays DBNull in its cell. One column holds the
            // heading formula, the column heading, three amounts, a blank cell and the total text.
            Assert.Equal(new object[]
                {
                    "=\"USD\"", "AmountMST", 845.25, DBNull.Value, 310.4, "", "[AtlasFormula]Sum(AtlasReport_(n)_Table_1[[#Totals],[AmountMST]])"
                },
                reportData.Data.Cast<object>().ToArray());
        }

        [Fact]
        public void AMonthGroupShowingMissingMonthsWithABlankDateFillsOnlyTheMonthsBetweenItsDates()
        {
            var trans = new DataSource(DataSourceType.Table, "CustTrans");
            var column = new Column(new FieldOutputField("TransDate", Aggregation.None, false, "Date", "TransDate", trans), 0);
            // Month rounding groups the dates by month.
            column.DataRounding = Column.DataRoundingType.Month;
            var records = new DataTable();
            records.Columns.Add(column.FieldKey, typeof(DateTime));
            records.Rows.Add(new DateTime(2026, 1, 1));
            records.Rows.Add(DBNull.Value);
            records.Rows.Add(new DateTime(2026, 3, 1));

            // The view holds two dates two months apart and a DBNull.
            var values = new DataRoundingValues<DateTime>(column, new DataView(records), true, null, Column.DataRoundingType.None, new PeriodResult());

            // The blank date keeps its own group, the default date that the report filters as null.
            Assert.Equal(new[] { new DateTime(), new DateTime(2026, 1, 1), new DateTime(2026, 2, 1), new DateTime(2026, 3, 1) }, values.Values);
        }

        [Fact]
        public void AListReportCreatedByTheAddInIsSavedAndReopenedAsAList()
        {
            // The add-in creates a list report as ReportListing (AddInBase.ShowDesignQuery_ReportList); the
            // designer saves it under its query type's name, and reopening reads the type back from the extension.
            string extension = AtlasUserControlIO.GetFileExtension(QueryType.ReportListing.ToString());

            Assert.Equal("Atlas4List", extension);
            Assert.Equal(QueryType.ReportList, AtlasUserControlIO.GetQueryTypeFromExtension(extension));
        }

        /// <summary>
        /// Voucher and AmountMST columns plus a range on AccountNum equal to the given account,
        /// stored in RangeFields under the range's Key.
        /// </summary>
        private static Query List(string account)
        {
            var query = new QueryImpl { QueryType = QueryType.Report, DataConnection = new DataConnection { Name = "AX" } };
            query.DataAreaId = "dat";
            var trans = new DataSource(DataSourceType.Table, "CustTrans");
            query.AddDataSource(trans);
            Add(query, trans, "Voucher", "String", Aggregation.None);
            Add(query, trans, "AmountMST", "Real", Aggregation.None);
            var range = new FieldString(account, trans, "AccountNum");
            trans.RangeFields.Add(range.Key, range);
            return query;
        }

        /// <summary>
        /// A cross-tab query as the cross-tab designer sets it (XTB): the row column first, then the label column whose values become the
        /// report's columns, then the value column summed into them.
        /// </summary>
        private static Query CrossTab()
        {
            // The query type is XTB; column 0 is the row column, column 1 the label column and
            // column 2 the summed value column.
            var query = new QueryImpl { QueryType = QueryType.XTB, DataConnection = new DataConnection { Name = "AX" } };
            query.DataAreaId = "dat";
            var trans = new DataSource(DataSourceType.Table, "CustTrans");
            query.AddDataSource(trans);
            Add(query, trans, "CurrencyCode", "String", Aggregation.None);
            Add(query, trans, "AccountNum", "String", Aggregation.None);
            Add(query, trans, "AmountMST", "Real", Aggregation.Sum);
            query.Columns[1].CrossTab = Column.CrossTabColumnType.Label;
            query.Columns[2].CrossTab = Column.CrossTabColumnType.Value;
            return query;
        }

        /// <summary>
        /// The field's display name is its name, and the column's order is the current column
        /// count, so columns are numbered from 0 in the order Add is called.
        /// </summary>
        private static void Add(Query query, DataSource dataSource, string name, string type, Aggregation aggregation)
        {
            var field = new FieldOutputField(name, aggregation, false, type, name, dataSource);
            dataSource.OutputFields.Add(field.Key, field);
            query.Columns.Add(new Column(field, query.Columns.Count));
        }
    }
}
