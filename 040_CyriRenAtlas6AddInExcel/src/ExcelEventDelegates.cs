/*
 * Delegate signatures for forwarding Excel selection changes and workbook activate, before-save,
 * close and open events, carrying the sheet, range or Workbook involved.
 */
using System.Windows.Forms;
using CyriRen.Atlas6.AddIn.Base;

namespace CyriRen.Atlas6.AddIn.Excel
{
    public delegate void ExcelSelectionChangedEventHandler(object sheet, Microsoft.Office.Interop.Excel.Range range);

    public delegate void ExcelWorkbookActivated(Microsoft.Office.Interop.Excel.Workbook workbook);

    public delegate void ExcelWorkbookBeforeSave(Microsoft.Office.Interop.Excel.Workbook workbook);

    /// <summary>
    /// The parameter receives a Workbook object despite its name.
    /// </summary>
    public delegate void ExcelWorkbookClosed(Microsoft.Office.Interop.Excel.Workbook workbookId);

    public delegate void ExcelWorkbookOpened(Microsoft.Office.Interop.Excel.Workbook workbook);
}
