using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.AddIn.Base;
using Microsoft.Office.Interop.Excel;
using Xunit;
using Publish = CyriRen.Atlas6.AddIn.Excel.Publish;

namespace AddIns.Tests
{
    /// <summary>
    /// What the Excel add-in (040) keeps when it publishes a workbook: its Atlas formulas, read from
    /// the sheets as PublishWorkbookGet reads them and stored in the workbook's custom XML parts as
    /// WorkbookPublish stores them. Replacing the cells (ThisAddIn.WorkbookProcess) can't run under
    /// Mono: ThisAddIn can't load (AddInBase.SetWindowOwner names WPF's Window).
    /// </summary>
    public class ExcelPublishTests
    {
        [Fact]
        public void PublishingKeepsOnlyTheAtlasFormulasOfEachSheetInTheWorkbook()
        {
            var excel = new Application();
            var sheet = (Worksheet)excel.ActiveSheet;
            sheet.get_Range("B2").Value2 = 3501.0;
            sheet.get_Range("B2").Formula = "=Atlas6(\"AX\",\"T.[CustTrans]\",\"\",\"Sum(AmountMST)\")";
            sheet.get_Range("C2").Formula = "=SUM(B2)";
            var store = new AddinQueryManager(new CustomXMLPartsSource(excel.ActiveWorkbook.CustomXMLParts));

            store.Set("AtlasPublishedFormulas", new Publish.Workbook
            {
                Id = "AtlasPublishedFormulas",
                Worksheets = new List<Publish.Worksheet> { new Publish.Worksheet(sheet) }
            });

            var published = store.Get<Publish.Workbook>("AtlasPublishedFormulas");
            var formula = published.Worksheets.Single().Formulas.Single();
            Assert.Equal(1, published.AtlasFormulaCount);
            Assert.Equal("$B$2", formula.Address);
            Assert.StartsWith("=Atlas6(", formula.Formula);
            Assert.Equal("3501", formula.Value2);
        }
    }
}
