/*
 * Runs RunWorkbook against the shared client service on workbooks built with ClosedXML, then reads
 * the saved output back with ClosedXML. One workbook holds an Atlas6 worksheet formula. Another
 * holds a report query serialized into a custom XML part, plus a defined name for where its table
 * goes. The tests cover calculation, refresh, refresh past an unreadable entry, and how an Aspose
 * tracked range shrinks when rows inside it are deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ClosedXML.Excel;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Office;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;
using DocumentFormat.OpenXml.Packaging;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.Reporter;
using CyriRen.Atlas6.Scheduler.MVM.Reporter.API;
using Xunit;

namespace Scheduler.Tests
{
    /// <summary>
    /// Headless recalculation: RunWorkbook opens a copy of the workbook through the Aspose
    /// stand-in, calculates its Atlas formulas through the client service and saves the output,
    /// which is read back here with ClosedXML.
    /// </summary>
    [Collection("Client service")]
    public class RunWorkbookTests : IDisposable
    {
        private readonly ClientServiceFixture _fixture;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, removed in
        /// Dispose.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "atlas-runworkbook-" + Guid.NewGuid().ToString("N"));

        public RunWorkbookTests(ClientServiceFixture fixture)
        {
            _fixture = fixture;
            Directory.CreateDirectory(_folder);
        }

        private string MakeWorkbook()
        {
            var file = Path.Combine(_folder, "Balances.xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Report");
                sheet.Cell("A1").Value = "C-100";
                // The formula names the fixture's connection and takes A1 as its last argument. B2
                // depends on B1, so the output shows whether ordinary formulas are recalculated
                // once the Atlas value arrives.
                sheet.Cell("B1").FormulaA1 = $"Atlas6(\"{ClientServiceFixture.Connection}\",\"T.[CustTrans]\",\"\",\"Sum(AmountMST)\",\"[C0]\",\"\",\"AccountNum\",A1)";
                sheet.Cell("B2").FormulaA1 = "B1*2";
                workbook.SaveAs(file);
            }
            return file;
        }

        private FileInfo CreateTempFile(string file)
        {
            // RunWorkbook receives this as its factory for working copies. The "~" prefix lets the
            // first test search for "~*" afterwards to see that each copy was removed.
            var temp = new FileInfo(Path.Combine(_folder, "~" + Guid.NewGuid().ToString("N") + ".xlsx"));
            File.Copy(file, temp.FullName);
            return temp;
        }

        [Fact]
        public void CalculationFillsTheAtlasFormulasAndSavesTheOutput()
        {
            var source = MakeWorkbook();
            // The Output subfolder is not created here, yet the result is read from it afterwards,
            // so the test expects the run to create it.
            var output = Path.Combine(_folder, "Output", "Balances.xlsx");
            var profile = new RunProfile { IsCalculateWorkbook = true };

            using (var run = new RunWorkbook(_fixture.Client, new WorkbookEntry(source), CreateTempFile))
            {
                run.Run(profile, CancellationToken.None, (p, fileName) => output);
            }

            using (var workbook = new XLWorkbook(output))
            {
                var sheet = workbook.Worksheet("Report");
                // B1 must hold the computed value and keep its Atlas6 formula. B2 is B1*2, so
                // 1750.5 × 2 = 3501.0 shows the dependent cell was recalculated after the Atlas
                // value came in.
                Assert.Equal(1750.5, sheet.Cell("B1").CachedValue.GetNumber());
                Assert.StartsWith("Atlas6(", sheet.Cell("B1").FormulaA1);
                Assert.Equal(3501.0, sheet.Cell("B2").CachedValue.GetNumber());
            }
            // An empty "~*" search means the working copy made through CreateTempFile was deleted
            // when the run was disposed.
            Assert.Empty(Directory.GetFiles(_folder, "~*"));
        }

        /// <summary>
        /// A workbook as the Excel add-in leaves it: a report query stored in a custom XML part and
        /// a name for where its table goes.
        /// </summary>
        private string MakeReportWorkbook()
        {
            var file = Path.Combine(_folder, "Customers.xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Customers");
                sheet.Cell("A1").Value = "Customer balances";
                workbook.DefinedNames.Add("CustBalances", sheet.Range("A3"));
                workbook.SaveAs(file);
            }

            // Builds the report query by parsing an Atlas6 formula, with table names resolved
            // through the client service. The cell and name resolvers are trivial because every
            // argument of this formula is a literal.
            var formulaQuery = new FormulaToQueryBuilder((connection, table) => _fixture.Client.EntityByName(connection, table), null)
                .ParseFormula($"=Atlas6(\"{ClientServiceFixture.Connection}\",\"T.[CustTrans]\",\"\",\"AccountNum,Sum(AmountMST)\",\"[C0]\",\"\")", cell => cell.ToString(), name => null);
            var report = ClientQuery.CreateReport(ReportType.ReportList);
            report.UnionQuery = formulaQuery.UnionQuery;
            // The title matches the defined name "CustBalances" added above, which points at A3,
            // where the refreshed table is expected to start.
            report.ContentControlTitle = "CustBalances";
            foreach (var column in report.UnionQuery.Columns)
            {
                ((ReportPresentation)report.Presentation).OutputColumns.Add(ReportColumn.CreateReportColumn(column));
            }

            using (var document = SpreadsheetDocument.Open(file, true))
            {
                // The entry is serialized into a new custom XML part of the saved file, which is
                // opened for writing with the Open XML SDK.
                var part = document.WorkbookPart.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                using (var stream = part.GetStream(FileMode.Create))
                {
                    Util.Serialize(stream, new AtlasQueryEntry { QueryDetails = QueryDetails.Create("CustBalances", report), Query = report });
                }
            }
            return file;
        }

        [Fact]
        public void RefreshWritesTheReportQueryTable()
        {
            var source = MakeReportWorkbook();
            var output = Path.Combine(_folder, "Output", "Customers.xlsx");
            var entry = new WorkbookEntry(source);

            using (var run = new RunWorkbook(_fixture.Client, entry, CreateTempFile))
            {
                run.Run(new RunProfile { IsRefreshAtlas = true, IsCalculateWorkbook = false }, CancellationToken.None, (p, fileName) => output);
            }

            // The run's single log must hold no messages, so the refresh completed without
            // reporting a problem.
            Assert.Empty(entry.Logs.Single().GetMessages());
            using (var workbook = new XLWorkbook(output))
            {
                var table = workbook.Worksheet("Customers").Tables.Single();
                Assert.Equal("A3", table.RangeAddress.FirstAddress.ToString());
                // Each row becomes "account=amount" and the list is sorted, so the comparison does
                // not depend on row order.
                var rows = table.DataRange.Rows().Select(r => r.Cell(1).GetString() + "=" + r.Cell(2).GetDouble()).OrderBy(r => r).ToList();
                Assert.Equal(new[] { "C-100=1750.5", "C-200=420", "C-300=980.25" }, rows);
            }
        }

        [Fact]
        public void AnEntryThatCannotBeReadDoesNotStopTheRefresh()
        {
            var source = MakeReportWorkbook();
            using (var document = SpreadsheetDocument.Open(source, true))
            {
                var part = document.WorkbookPart.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                using (var writer = new StreamWriter(part.GetStream(FileMode.Create)))
                {
                    // Adds a second part whose root element matches an entry but whose
                    // QueryDetails holds plain text, so it cannot be read as one. The valid part
                    // from MakeReportWorkbook is still in the file.
                    writer.Write("<AtlasQueryEntry xmlns=\"http://www.cyriren.com.au/Atlas6\"><QueryDetails>Old balances</QueryDetails></AtlasQueryEntry>");
                }
            }
            var output = Path.Combine(_folder, "Output", "Customers.xlsx");

            using (var run = new RunWorkbook(_fixture.Client, new WorkbookEntry(source), CreateTempFile))
            {
                run.Run(new RunProfile { IsRefreshAtlas = true, IsCalculateWorkbook = false }, CancellationToken.None, (p, fileName) => output);
            }

            using (var workbook = new XLWorkbook(output))
            {
                // Three data rows show that the readable entry was still refreshed, even with the
                // unreadable one present.
                Assert.Equal(3, workbook.Worksheet("Customers").Tables.Single().DataRange.RowCount());
            }
        }

        [Fact]
        public void DeletingRowsInsideATrackedRangeShrinksItByThoseRows()
        {
            using (var workbook = new Aspose.Cells.Workbook(MakeWorkbook()))
            {
                var events = new WorkbookEvents();
                // Tracks rows 5 to 10 through the events object, which relays row deletions to the
                // range.
                var range = AsposeRange.Create(workbook.Worksheets["Report"].Cells.CreateRange("A5:C10"), workbook, events);

                // Deletes 2 rows starting at row 7, both inside the range. Top stays at 5 and
                // Bottom moves from 10 to 8.
                events.OnDeleteRow(7, 2);

                Assert.Equal(5, range.Top);
                Assert.Equal(8, range.Bottom);
            }
        }

        public void Dispose()
        {
            // The recursive delete also removes the Output subfolder and any files the run left
            // there.
            Directory.Delete(_folder, true);
        }
    }
}
