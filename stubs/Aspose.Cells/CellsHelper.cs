// Stands in for Aspose.Cells.CellsHelper: formula conversion through a scratch ClosedXML cell.
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public static class CellsHelper
    {
        /// <summary>The A1 formula as written in the cell at the 0-based row and column, in R1C1 form.</summary>
        public static string ConvertA1FormulaToR1C1(string formula, int row, int column)
        {
            using (var workbook = new XLWorkbook())
            {
                var cell = workbook.AddWorksheet("Sheet1").Cell(row + 1, column + 1);
                cell.FormulaA1 = formula.TrimStart('=');
                return "=" + cell.FormulaR1C1;
            }
        }
    }
}
