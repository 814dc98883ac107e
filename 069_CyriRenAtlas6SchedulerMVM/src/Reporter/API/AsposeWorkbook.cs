/*
 * Holds the Aspose workbook for one run and resolves addresses, intersections and parameters
 * against it. Open must come first: it keeps the file and loads the workbook that every other
 * member reads. Every range and worksheet wrapper made here gets the same WorkbookEvents, so row
 * shifts reported by one reach the others. Save writes back to the file given to Open, and Dispose
 * releases the workbook.
 */
using System;
using System.IO;
using System.Linq;
using Aspose.Cells;
using CyriRen.Atlas6.CommonClient.AddIn.Excel;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.Scheduler.MVM.Reporter.Hosts.ControlResolver;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.API
{
    /// <summary>
    /// The workbook a run works on: opened from the working copy, saved back to it.
    /// </summary>
    public class AsposeWorkbook : IDisposable
    {
        /// <summary>
        /// Null before Open and after Dispose.
        /// </summary>
        public Workbook Workbook { get; private set; }

        public WorkbookEvents WorkbookEvents { get; } = new WorkbookEvents();

        /// <summary>
        /// Kept from Open so Save overwrites the same path.
        /// </summary>
        private FileInfo File { get; set; }

        public void Open(FileInfo file)
        {
            File = file;
            Workbook = new Workbook(file.FullName);
        }

        public bool IsManualCalculation
        {
            get => Workbook.Settings.CalcMode == CalcModeType.Manual;
            set => Workbook.Settings.CalcMode = value ? CalcModeType.Manual : CalcModeType.Automatic;
        }

        public AsposeWorksheet GetWorksheet(string name)
        {
            return AsposeWorksheet.Create(Workbook.Worksheets[name], Workbook, WorkbookEvents);
        }

        public void SetActiveSheet(AsposeWorksheet worksheet)
        {
            // A null worksheet leaves the active sheet unchanged.
            if (worksheet != null)
            {
                Workbook.Worksheets.ActiveSheetIndex = worksheet.Worksheet.Index;
            }
        }

        /// <summary>
        /// Looked up again on each use, so it follows later SetActiveSheet calls.
        /// </summary>
        private AsposeWorksheet ActiveSheet => GetWorksheet(Workbook.Worksheets[Workbook.Worksheets.ActiveSheetIndex].Name);

        public AsposeRange GetRange(string address)
        {
            return GetRange(address, null);
        }

        /// <summary>
        /// A sheet-qualified address is found on its sheet; any other address or name on the sheet
        /// of the reference range, else the active sheet.
        /// </summary>
        public AsposeRange GetRange(string address, AsposeRange referenceRange)
        {
            // For example, "Data!A1:B3" is looked up on sheet Data, while "A1" or a defined name
            // uses the reference range's sheet, or the active sheet when there is no reference
            // range.
            var excelAddress = ExcelAddress.Parse(address);
            if (excelAddress != null && !string.IsNullOrEmpty(excelAddress.SheetName))
            {
                return GetWorksheet(excelAddress.SheetName)?.GetRange(address);
            }

            return (referenceRange?.Worksheet ?? ActiveSheet).GetRange(address);
        }

        public AsposeRange GetCellsIntersection(AsposeRange left, AsposeRange right)
        {
            // Ranges on different sheets, or a missing range, have no intersection.
            if (left == null || right == null || left.Range.Worksheet != right.Range.Worksheet)
            {
                return null;
            }

            // Top, Left, Bottom and Right are 1-based, so CreateRange below subtracts one. For
            // example, rows 2–5 by columns 1–3 and rows 4–8 by columns 2–6 overlap in rows 4–5 and
            // columns 2–3, giving CreateRange(3, 1, 2, 2).
            var top = Math.Max(left.Top, right.Top);
            var leftColumn = Math.Max(left.Left, right.Left);
            var bottom = Math.Min(left.Bottom, right.Bottom);
            var rightColumn = Math.Min(left.Right, right.Right);
            // Ranges that do not overlap give null.
            if (top > bottom || leftColumn > rightColumn)
            {
                return null;
            }

            return AsposeRange.Create(left.Range.Worksheet.Cells.CreateRange(top - 1, leftColumn - 1, bottom - top + 1, rightColumn - leftColumn + 1), Workbook, WorkbookEvents);
        }

        public ExcelReferenceResolver GetReferenceResolver(DocumentManager documentManager)
        {
            // The resolver chain reaches this workbook through the control resolver host.
            return new ExcelReferenceResolver(new ExcelControlResolver(new AsposeControlResolverHost(this, documentManager)));
        }

        /// <summary>
        /// A parameter starting with "=" names cells: each comma-separated part is replaced by the
        /// values of its cells; a part that names no cells stays as written. Other text is kept.
        /// </summary>
        public string EvaluateParameter(object parameter)
        {
            // A null parameter becomes an empty string and is returned as is.
            var text = (parameter?.ToString() ?? string.Empty).Trim();
            if (!text.StartsWith("="))
            {
                return text;
            }

            // For example, "=A1, Data!B1:B2" gives A1's text, then B1's and B2's, joined by
            // commas. A part that finds no range is kept untrimmed.
            return string.Join(",", text.Substring(1).Split(',').Select(part =>
            {
                var range = GetRange(part.Trim());
                return range == null ? part : string.Join(",", range.EnumerateCells().Select(cell => cell.StringValue));
            }));
        }

        public void Save()
        {
            Workbook.Save(File.FullName);
        }

        public void Dispose()
        {
            // Safe to repeat: the second call finds Workbook already null.
            Workbook?.Dispose();
            Workbook = null;
        }
    }
}
