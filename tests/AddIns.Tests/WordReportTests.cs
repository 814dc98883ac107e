using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.AddIn.Word;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using ReportType = CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.ReportType;
using CyriRen.Atlas6.Common.PCL.Report.Presentation;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;
using Microsoft.Office.Interop.Word;
using Xunit;

namespace AddIns.Tests
{
    /// <summary>
    /// A report run again into a Word content control that holds the table of its last run, styled by
    /// the user, through the steps 043's ThisAddIn.InsertReportData takes: InsertReportContext keeps
    /// the table's format and clears the control, ReportWriterWord writes the report, and the kept
    /// format goes onto the new table. ThisAddIn can't load under Mono (AddInBase.SetWindowOwner
    /// names WPF's Window): its IWordReport.InsertTable is stood in for by the few steps it takes to
    /// make the table (the rows' cells joined by tabs, wrapped into rows by the column count).
    /// </summary>
    [Collection("Client service")]
    public class WordReportTests
    {
        private sealed class WordReport : IWordReport
        {
            public void InsertParagraph(object selection, string text) { }

            public void InsertParagraph(object selection, string text, string style) { }

            public object InsertTable(object selection, List<ColumnDefinition> outputColumns, WordTableType tableType, List<object[]> data, object context, bool hasTotal, bool isShowColumnHeadings, List<bool> columnHyperlinkBitFlags)
            {
                var range = ((ContentControl)selection).Range;
                range.InsertAfter(string.Join("\t", data.SelectMany(row => row)));
                var table = WordCore.ConvertToTable(range, WdTableFieldSeparator.wdSeparateByTabs, outputColumns.Count, isShowColumnHeadings);
                ((InsertReportContext)context).NewTables.Add(new TableEntry { Table = table, OffsetInfo = new WordTableRangeOffset(table.Range.Start, table.Range.End) { HasHeader = isShowColumnHeadings } });
                return table;
            }

            public void FormatNumericColumn(object table, int columnIndex) { }
        }

        [Fact]
        public void AReportIntoAContentControlHoldingAStyledTableGivesTheReportsTableInThatFormat()
        {
            var client = ClientService.Client(true);
            var formula = new FormulaToQueryBuilder((connection, table) => client.EntityByName(connection, table), null)
                .ParseFormula($"=Atlas6(\"{ClientServiceFixture.Connection}\",\"T.[CustTrans]\",\"\",\"AccountNum,Sum(AmountMST)\",\"[C0]\",\"\")", cell => cell.ToString(), name => null);
            var query = ClientQuery.CreateReport(ReportType.ReportList);
            query.UnionQuery = formula.UnionQuery;
            ((ReportPresentation)query.Presentation).OutputColumns.AddRange(query.UnionQuery.Columns.Select(ReportColumn.CreateReportColumn));

            var word = new Application();
            var last = word.ActiveDocument.Range();
            last.InsertAfter("Account\tAmount\rC-100\t1\rC-200\t2");
            var styled = WordCore.ConvertToTable(last, WdTableFieldSeparator.wdSeparateByTabs, 2, true);
            styled.Style = "Grid Table 4 - Accent 2";
            styled.ApplyStyleRowBands = false;
            styled.Columns[1].Width = 150f;
            object tableRange = styled.Range;
            var control = word.ActiveDocument.ContentControls.Add(WdContentControlType.wdContentControlRichText, ref tableRange);

            var context = new InsertReportContext(word, control);
            context.RetainTableFormat(query);
            control.Range.Text = "";
            new ReportWriterWord(new WordReport(), control, context).Write(query, client.RunUnionQuery(query.UnionQuery, true));
            context.ApplyTableFormat(query);

            var table = control.Range.TopLevelTables.Cast<Table>().Single();
            var rows = table.Rows.Cast<Row>().Select(r => string.Join("|", r.Cells.Cast<Cell>().Select(WordCore.GetTableCellText))).ToList();
            Assert.Equal(4, rows.Count);
            Assert.Contains("C-300|980.25", rows);
            Assert.Equal("Grid Table 4 - Accent 2", table.Style);
            Assert.False(table.ApplyStyleRowBands);
            Assert.Equal(150f, table.Columns[1].Width);
        }
    }
}
