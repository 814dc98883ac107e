/*
 * Tests DocumentUpgrader on files made in a per-instance temp folder: a spreadsheet and a
 * word-processing document built with the Open XML SDK, a text file named like a workbook, and a
 * BinaryFormatter file for the snippet upgrade. Each document holds one custom XML part in the old
 * format: a Base64 binary-serialized QueryImpl followed by an Output element. After
 * UpgradeWorkbook or UpgradeWord, that single part must be a query entry naming
 * LookupPresentation. Every run logs into a DocumentLogViewModel; the tests inspect its upgraded
 * items, its exceptions and its serialized XML.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas6.Atlas5Upgrade.MVM;
using CyriRen.Atlas6.Atlas5Upgrade.MVM.Upgrader;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace AtlasAdmin40.Tests
{
    /// <summary>
    /// The Atlas 5 upgrade (044): the window's upgrade of one document (DocumentUpgrader) on
    /// workbooks made here with OpenXml, holding Atlas 5 formulas and an Atlas 5 query.
    /// </summary>
    public class Atlas5UpgradeTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID keeps instances apart; the constructor creates the folder and Dispose
        /// deletes it recursively, so every file a test makes goes with it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "atlas5upgrade-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Passed to each DocumentUpgrader with its properties left at their defaults: no
        /// connection override and a null connection name.
        /// </summary>
        private sealed class Upgrader : IAtlasUpgrader
        {
            public bool IsOverrideConnection { get; set; }
            public string ConnectionName { get; set; }
        }

        public Atlas5UpgradeTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // No existence check is needed, as the constructor always created the folder.
            Directory.Delete(_folder, true);
        }

        /// <summary>An Atlas 5 lookup query.</summary>
        private static QueryImpl LookupQuery()
        {
            // One output object, "Customers", over one table with a single AccountNum column at
            // index 0; that name and the Lookup type are what the logs are checked for later.
            var query = new QueryImpl { QueryType = QueryType.Lookup };
            query.OutputObjects.Add("Customers");
            var dataSource = new DataSource(DataSourceType.Table, "CustTable");
            query.AddDataSource(dataSource);
            var field = new FieldOutputField("AccountNum", Aggregation.None, false, "String", dataSource);
            // The field is registered both as an output field under its key and as the query's
            // column.
            dataSource.OutputFields.Add(field.Key, field);
            query.Columns.Add(new CyriRen.Atlas40.AtlasCommon.Type.Column(field, 0));
            return query;
        }

        /// <summary>An Atlas 5 lookup query as the Atlas 5 add-in stores it in a custom XML part.</summary>
        private static string LookupQueryPart()
        {
            string data;
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, LookupQuery());
                data = Convert.ToBase64String(stream.ToArray());
            }
            // The Base64 text sits directly inside Query as mixed content, before the Output
            // element.
            return "<Atlas><Query>" + data + "<Output><OutputObject name=\"Customers\" /></Output></Query></Atlas>";
        }

        private string Workbook(string formula)
        {
            // A fixed file name: each call replaces the previous workbook in the folder.
            string file = Path.Combine(_folder, "Atlas5.xlsx");
            // Disposing the document at the end of the using block saves the package, so the
            // upgrader opens a complete file.
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(file, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook(new Sheets());
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                // One cell, A1, holds the given formula; the test passes "1+1", which has no old
                // call to rewrite.
                worksheetPart.Worksheet = new Worksheet(new SheetData(new Row(new Cell { CellReference = "A1", CellFormula = new CellFormula(formula) }) { RowIndex = 1 }));
                // The sheet links to the worksheet part through its relationship id; without that
                // link the worksheet is not reachable from the workbook.
                workbookPart.Workbook.Sheets.AppendChild(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Sheet1" });
                // Added to the workbook part, the container CustomXml later reads from.
                CustomXmlPart xmlPart = workbookPart.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(LookupQueryPart())))
                    xmlPart.FeedData(stream);
            }
            return file;
        }

        private static string LogOf(DocumentLogViewModel log)
        {
            var text = new StringBuilder();
            // The writer must be disposed, and so flushed, before ToString, or the buffer can miss
            // the end of the log.
            using (XmlWriter writer = XmlWriter.Create(text))
                log.SerializeLog(writer);
            return text.ToString();
        }

        private static string[] CustomXml(OpenXmlPartContainer container)
        {
            // Each part's stream is read whole as text, in the order the container lists the
            // parts.
            return container.GetPartsOfType<CustomXmlPart>().Select(part =>
            {
                using (var reader = new StreamReader(part.GetStream()))
                    return reader.ReadToEnd();
            }).ToArray();
        }

        private string Document()
        {
            string file = Path.Combine(_folder, "Atlas5.docx");
            using (WordprocessingDocument document = WordprocessingDocument.Create(file, WordprocessingDocumentType.Document))
            {
                MainDocumentPart mainPart = document.AddMainDocumentPart();
                mainPart.Document = new DocumentFormat.OpenXml.Wordprocessing.Document(new DocumentFormat.OpenXml.Wordprocessing.Body());
                CustomXmlPart xmlPart = mainPart.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(LookupQueryPart())))
                    xmlPart.FeedData(stream);
            }
            return file;
        }

        /// <summary>
        /// The Atlas 5 query part becomes an Atlas 6 query entry. (The workbook's Atlas 5 formulas
        /// can't be parsed under Mono: the query builder's signatures name WPF's Application.)
        /// </summary>
        [Fact]
        public void WorkbookAndDocumentQueriesAreUpgradedAndLogged()
        {
            // "1+1" leaves the formula with nothing to upgrade, so the query part is what the
            // assertions cover.
            string workbook = Workbook("1+1");
            string document = Document();
            var workbookLog = new DocumentLogViewModel { SourceFile = workbook };
            var documentLog = new DocumentLogViewModel { SourceFile = document };

            new DocumentUpgrader(new Upgrader(), new FileInfo(workbook), workbookLog.Log).UpgradeWorkbook();
            new DocumentUpgrader(new Upgrader(), new FileInfo(document), documentLog.Log).UpgradeWord();

            string workbookPart, documentPart;
            // Opened read-only; Single fails unless the upgrade left exactly one custom part, the
            // old one replaced rather than joined by a new one.
            using (SpreadsheetDocument spreadsheet = SpreadsheetDocument.Open(workbook, false))
                workbookPart = CustomXml(spreadsheet.WorkbookPart).Single();
            using (WordprocessingDocument wordprocessing = WordprocessingDocument.Open(document, false))
                documentPart = CustomXml(wordprocessing.MainDocumentPart).Single();
            foreach (string part in new[] { workbookPart, documentPart })
            {
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(part);
                // LocalName ignores any namespace the new entry carries.
                Assert.Equal("AtlasQueryEntry", xml.DocumentElement.LocalName);
                Assert.Contains("LookupPresentation", part);
            }
            foreach (DocumentLogViewModel log in new[] { workbookLog, documentLog })
            {
                // The workbook's part, rewritten by the Atlas 5 upgrade, is seen and logged again by the
                // Atlas 6 upgrade that runs after it; the first entry is the Atlas 5 query's.
                var item = log.UpgradedItems.First();
                // The Atlas 5 query's name and type reach the log unchanged from LookupQuery.
                Assert.Equal("Customers", item.Name);
                Assert.Equal("Lookup", item.Type);
                Assert.Contains("<Name>Customers</Name>", LogOf(log));
            }
        }

        [Fact]
        public void AFileThatIsNoOfficeDocumentIsLoggedAsAnException()
        {
            string file = Path.Combine(_folder, "notes.xlsx");
            // A plain text file with a workbook extension cannot open as a package.
            File.WriteAllText(file, "not a workbook");
            var log = new DocumentLogViewModel { SourceFile = file };

            // The call returns normally; the failure is recorded in the log, not thrown to the
            // test.
            new DocumentUpgrader(new Upgrader(), new FileInfo(file), log.Log).UpgradeWorkbook();

            // Exactly one exception is logged, and the document is not marked upgraded.
            Assert.Single(log.Exceptions);
            Assert.False(log.IsUpgraded);
        }

        [Fact]
        public void TheSavedLogKeepsTheMessageOfAnExceptionTheUpgradeMet()
        {
            string file = Path.Combine(_folder, "notes.xlsx");
            File.WriteAllText(file, "not a workbook");
            var log = new DocumentLogViewModel { SourceFile = file };

            new DocumentUpgrader(new Upgrader(), new FileInfo(file), log.Log).UpgradeWorkbook();

            var message = log.Exceptions.Single().Message;
            Assert.False(string.IsNullOrEmpty(message));
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(LogOf(log));
            // The null-conditional makes a missing node fail the comparison against null instead
            // of throwing NullReferenceException.
            Assert.Equal(message, xml.SelectSingleNode("//Exceptions/ExceptionLog/Message")?.InnerText);
        }

        [Fact]
        public void AnAtlas5SnippetUpgradedOverALongerTargetFileLeavesNoneOfTheOldBytes()
        {
            string source = Path.Combine(_folder, "Customers.aqy");
            using (var stream = File.Create(source))
                new BinaryFormatter().Serialize(stream, LookupQuery());
            string target = Path.Combine(_folder, "Customers.snippet");
            // A million 'x' characters, far longer than the upgraded output: if the upgrader wrote
            // over the file without truncating it, the trailing x's would remain.
            File.WriteAllText(target, new string('x', 1000000));
            var log = new DocumentLogViewModel { SourceFile = source };

            new DocumentUpgrader(new Upgrader(), new FileInfo(source), log.Log).Upgrade50Snippet(target);

            Assert.Equal("Customers", log.UpgradedItems.Single().Name);
            XmlDocument xml = new XmlDocument();
            // Load parses the whole file, so any bytes left after the XML would make it throw.
            xml.Load(target);
            Assert.Contains("LookupPresentation", xml.OuterXml);
        }
    }
}
