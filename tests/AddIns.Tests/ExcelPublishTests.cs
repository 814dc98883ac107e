using System.Linq;
using Microsoft.Office.Interop.Excel;
using Xunit;
using Publish = CyriRen.Atlas6.AddIn.Excel.Publish;

namespace AddIns.Tests
{
    /// <summary>
    /// What the Excel add-in (040) keeps of a sheet when it publishes a workbook: its Atlas formulas,
    /// as 040's Publish.Worksheet reads them for PublishWorkbookGet. Storing them and replacing the
    /// cells (ThisAddIn.WorkbookPublish, WorkbookProcess) can't run under Mono: ThisAddIn can't load
    /// (AddInBase.SetWindowOwner names WPF's Window).
    /// </summary>
    public class ExcelPublishTests
    {
        [Fact]
        public void PublishingKeepsOnlyTheAtlasFormulasOfASheet()
        {
            var excel = new Application();
            var sheet = (Worksheet)excel.ActiveSheet;
            // A sheet without formulas: Excel's "No cells were found." is taken for none.
            Assert.Empty(new Publish.Worksheet(sheet).Formulas);
            sheet.get_Range("B2").Value2 = 3501.0;
            sheet.get_Range("B2").Formula = "=Atlas6(\"AX\",\"T.[CustTrans]\",\"\",\"Sum(AmountMST)\")";
            sheet.get_Range("C2").Formula = "=SUM(B2)";

            var formula = new Publish.Worksheet(sheet).Formulas.Single();

            Assert.Equal("$B$2", formula.Address);
            Assert.StartsWith("=Atlas6(", formula.Formula);
            Assert.Equal("3501", formula.Value2);
        }
    }
}
