/*
 * Copies the look of an Excel table into a scratch table on a dedicated worksheet, then replays
 * that look onto a regenerated table for a new query. CreateFormat builds the scratch table from
 * the original's header values, column widths, pasted formats, table style and totals row formats,
 * and returns the holder. ApplyFormat matches each target column to a scratch column, by query
 * output identity or else by header text. It pastes each matched column's formats and sets the
 * matching total number formats, then stores the column map that ApplyTotalFormat later reads.
 * Dispose deletes the scratch table and very-hides the sheet so a later CreateFormat can reuse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AtlasFormulas;
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.AddIn.Excel.Common;
using CyriRen.Atlas6.Client.Shared;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.AddIn.Excel.ReportWriter
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class ListObjectFormat : ListObjectFormatBase
    {
        /// <summary>
        /// Set once Dispose has finished; after that, a second Dispose throws instead of running
        /// again.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// CreateFormat reuses an existing sheet with this name in the active workbook before it
        /// adds a new one.
        /// </summary>
        private const string ScrapSheetName = "AtlasListFormatTempSheet";

        /// <summary>
        /// Excel number format written into the data body of columns whose computed type is a date.
        /// </summary>
        private const string STANDARD_DATE_FORMAT = "m/d/yyyy";

        #region Properties

        /// <summary>
        /// Style captured from the original table in CreateFormat; when it is null, ApplyFormat
        /// clears the target's table style instead.
        /// </summary>
        private TableFormatStyle TableFormat { get; set; }

        public Excel.Application Application { get; set; }

        public Excel.Worksheet Sheet { get; set; }

        /// <summary>
        /// Output columns of the query that produced the original table, empty when there was no
        /// previous query; their positions line up with the scratch table's columns.
        /// </summary>
        private List<ReportOutputColumnInfo> SourceColumns { get; set; }
        /// <summary>
        /// Anonymous objects holding a 0-based TargetIndex and SourceIndex, read through dynamic;
        /// it stays null until ApplyFormat runs, and while it is null ApplyTotalFormat does
        /// nothing.
        /// </summary>
        private List<object> SourceTargetColumnMap { get; set; }
        /// <summary>
        /// When set, ApplyFormat never maps target column 0.
        /// </summary>
        private bool IsCompact { get; set; }

        /// <summary>
        /// The scratch table on Sheet, not the user's original table; all formats are later copied
        /// from here.
        /// </summary>
        public Excel.ListObject Source { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances are built only through CreateFormat, which fills the remaining
        /// properties.
        /// </summary>
        private ListObjectFormat(Excel.Worksheet sheet, Excel.ListObject source)
        {
            Sheet = sheet;
            Source = source;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Builds the scratch copy of listObject's formatting and returns a holder for ApplyFormat
        /// and ApplyTotalFormat; the user's selection is saved first and restored at the end
        /// because selecting the scratch sheet moves it.
        /// </summary>
        public static IListObjectFormat CreateFormat(
            ClientQuery previousQuery,
            Excel.ListObject listObject,
            Excel.Application application,
            bool isCompact)
        {
            List<ReportOutputColumnInfo> sourceColumns =
                    new List<ReportOutputColumnInfo>();
            if (previousQuery != null)
            {
                sourceColumns =
                    ReportOutputColumnInfo.GenerateOutputColumns(previousQuery,
                        listObject.ListColumns.Count, true);
            }

            string selection = GetSelectionAddress(application);

            // An existing scratch sheet is made visible before Select, because Dispose leaves it
            // very hidden and a hidden sheet cannot be selected.
            Excel.Worksheet worksheet =
                application.ActiveWorkbook.Sheets.OfType<Excel.Worksheet>()
                    .FirstOrDefault(s => s.Name.Equals(ScrapSheetName));
            if (worksheet != null)
            {
                worksheet.Visible = Excel.XlSheetVisibility.xlSheetVisible;
                worksheet.Select();
            }
            else
            {
                worksheet =
                    (Excel.Worksheet) application.ActiveWorkbook.Sheets.Add(
                        Type: Excel.XlSheetType.xlWorksheet);
                worksheet.Name = ScrapSheetName;
            }

            // A header row plus one data row as wide as the source, so with 5 source columns the
            // range is A1:E2.
            Excel.Range pasteRange =
                worksheet.Range["A1"].Resize[2, listObject.ListColumns.Count];
            // A table left in that range by an earlier run is removed first, since a new table
            // cannot overlap an existing one.
            if (pasteRange.ListObject != null) pasteRange.ListObject.Delete();
            Excel.ListObject tempListObject = worksheet.ListObjects.Add(
                Excel.XlListObjectSourceType.xlSrcRange,
                pasteRange, XlListObjectHasHeaders:
                Excel.XlYesNoGuess.xlYes);

            // Copying the header text lets ApplyFormat fall back to matching columns by header
            // name.
            if (listObject.HeaderRowRange != null &&
                tempListObject.HeaderRowRange != null)
                tempListObject.HeaderRowRange.Value2 =
                    listObject.HeaderRowRange.Value2;

            // ListColumns are 1-based, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= listObject.ListColumns.Count; i++)
            {
                var listColumn = listObject.ListColumns[i];
                var tlColumn = tempListObject.ListColumns[i];

                tlColumn.Range.ColumnWidth = listColumn.Range.ColumnWidth;
            }

            // Pasting formats runs after the widths are set and after the header values are
            // copied, so only the look of the copied source range lands on the scratch table and
            // its header text stays. The source range is copied only now, because adding the sheet
            // and table, writing the headers and setting the widths each cancel Excel's copy mode.
            listObject.Range.Copy();
            tempListObject.Range.PasteSpecial(
                Excel.XlPasteType.xlPasteFormats); 

            // The cast yields null when the table has no style object, and the scratch table then
            // gets its style cleared with an empty name.
            var tableStyle = listObject.TableStyle as Excel.TableStyle;
            var tableFormat = TableFormatStyle.Create(listObject);
            if (tableStyle != null)
            {
                tempListObject.TableStyle = tableStyle.Name;
            }
            else
            {
                tempListObject.TableStyle = string.Empty;
            }
            // The scratch table gets its own totals row with the original's totals formats pasted
            // in, so each scratch column's Total cell carries the number format that ApplyFormat
            // and ApplyTotalFormat copy.
            if (listObject.ShowTotals && listObject.TotalsRowRange != null)
            {
                tempListObject.ShowTotals = true;
                listObject.TotalsRowRange.Copy();
                tempListObject.TotalsRowRange.PasteSpecial(
                    Excel.XlPasteType.xlPasteFormats);
            }

            SelectAddress(application, selection);

            var f = new ListObjectFormat(worksheet, tempListObject)
            {
                Application = application,
                TableFormat = tableFormat,
                SourceColumns = sourceColumns,
                IsCompact = isCompact
            };
            return f;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Throws on a second call; display alerts are switched off so deleting the table raises no
        /// prompt, and the finally block turns them back on even if cleanup fails, in which case
        /// the references are left set.
        /// </summary>
        public override void Dispose()
        {
            if (Source == null || Sheet == null || _isDisposed)
            {
                throw new Exception(
                    "Cannot dispose a ListObjectFormat that is already disposed.");
            }
            try
            {
                ExcelCore.SetDisplayAlerts(Application, false);
                var listObject = Source;
                var worksheet = Sheet;

                listObject.Delete();
                // Clears cells still formatted by the earlier pastes, leaving the sheet empty for
                // the next CreateFormat.
                worksheet.UsedRange.Clear();

                // Very hidden rather than deleted, so the next CreateFormat finds the sheet by
                // name and reuses it.
                worksheet.Visible = Excel.XlSheetVisibility.xlSheetVeryHidden;
            }
            finally
            {
                ExcelCore.SetDisplayAlerts(Application, true);
            }
            Source = null;
            Sheet = null;
            Application = null;
            _isDisposed = true;
        }

        /// <summary>
        /// Restyles the target table from the scratch copy. The order matters: style first, then
        /// header formats, then cleared data formats, date formats, and last the per-column pasted
        /// formats, so a matched column's pasted format wins over the date default.
        /// </summary>
        protected override void ApplyFormat(
            ClientQuery currentQuery,
            Excel.ListObject target)
        {
            Excel.ListObject listObject = target;
            if (listObject == null) return;

            // Output columns of the new query; their positions are trusted only when the count
            // equals the header count.
            List<ReportOutputColumnInfo> targetColumns =
                    ReportOutputColumnInfo.GenerateOutputColumns(
                        currentQuery,
                        listObject.ListColumns.Count, true);

            List<ReportOutputColumnInfo> sourceColumns = SourceColumns;

            string selection = GetSelectionAddress(Application);

            Excel.ListObject copyingObject = Source;

            if (TableFormat != null)
            {
                TableFormat.ApplyStyle(listObject);
            }
            else
            {
                listObject.TableStyle = string.Empty;
            }

            // Since ApplyStyle above will also change the header style, we
            // must re-apply the headerstyle because we already
            // captured the fomatting in the scrapsheet tempListObject.
            // We capture the header formatting in the scrap sheet because
            // it's the most accurate way to make sure the columns widths
            // are untouched. Setting column widths is just a guessing game
            // because the width we set could sometimes cause the text
            // to wrap and change the row height as a result (which is bad).
            // If the header is not formatted
            // correctly, messages like, "Shipment Late Days" will show
            // up with "..." instead of the full text in the header cell.
            List<object> sourceHeaders = GetListObjectHeaders(copyingObject);
            List<object> targetHeaders = GetListObjectHeaders(listObject);

            // Header formats are copied from the scratch table, which keeps its widths, overriding
            // what ApplyStyle did to the header.
            if (copyingObject.HeaderRowRange != null)
            {
                copyingObject.HeaderRowRange.Copy();
                if (listObject.HeaderRowRange != null)
                {
                    listObject.HeaderRowRange.PasteSpecial(
                        Excel.XlPasteType.xlPasteFormats);
                }
            }

            // a map of source index to target index
            List<object> targetMap = new List<object>();
            // Stored now so ApplyTotalFormat can reuse the same column mapping for total rows
            // added later.
            SourceTargetColumnMap = targetMap;

            // The number of columns will match the number of
            // listed query outputs (not visible query outputs), so va
            // the "TargetIndex" property will correspond to the real index
            // in the Excel table. That way, we can just offset by one so
            // 1 -> 2 (skipping the drilldown column at 0)
            // Also, if a header matches, we will match that as well
            // (particularlly in the case of "compact" tables)
            for (int i = 0; i < targetHeaders.Count; i++)
            {
                if (IsCompact && i == 0) continue;
                object t = targetHeaders[i];
                int sourceMatchIndex = -1;
                // Identity matching is used only when every header has a query output column at
                // the same index; otherwise the header text decides.
                if (targetColumns.Count == targetHeaders.Count)
                {
                    ReportOutputColumnInfo targetColumn = targetColumns[i];
                    sourceMatchIndex = sourceColumns.FindIndex(source =>
                        source.IsEqual(targetColumn));
                }
                if (sourceMatchIndex < 0)
                {
                    // Fallback by header value: a target header "Amount" at index 3 found at
                    // scratch index 1 gives TargetIndex 3 and SourceIndex 1; IndexOf returns the
                    // first equal header, so duplicate names all map to that one.
                    sourceMatchIndex = sourceHeaders.IndexOf(t);
                }
                if (sourceMatchIndex >= 0)
                {
                    targetMap.Add(new
                    {
                        TargetIndex=i, SourceIndex=sourceMatchIndex
                    });
                }
            }

            // All data formats are cleared, so target columns with no match keep only the date
            // format set below.
            if (listObject.DataBodyRange != null)
            {
                listObject.DataBodyRange.ClearFormats();
            }

            // Get the type info and see what we should be applying
            // when a date appears (mainly that the numeric type has
            // ot be changed to a date type)
            if (targetColumns.Count == targetHeaders.Count)
            {
            // Both "Date" and "DateTime" get the standard date format here, while
            // ApplyDefaultFormat checks only "Date".
            for (int i = 0; i < targetColumns.Count; i++)
            {
                ReportOutputColumnInfo c = targetColumns[i];
                // i is 0-based over the query outputs while ListColumns is 1-based, hence i + 1.
                Excel.ListColumn tColumn = listObject.ListColumns[(i+1)];
                if (c != null)
                {
                    var type = c.Column.Column.GetComputedType();
                    if (type == "Date" || type == "DateTime")
                    {
                        var dColumn = tColumn.DataBodyRange;
                        if (dColumn != null)
                        {
                            dColumn.NumberFormat = STANDARD_DATE_FORMAT;
                        }
                    }
                }
            }
            }

            // The map holds anonymous objects, so its members are read through dynamic.
            foreach (dynamic targetMapItem in targetMap)
            {
                if (targetMapItem.TargetIndex <=
                    listObject.ListColumns.Count)
                {
                    // TargetIndex is 0-based, so + 1 gives the 1-based Excel column.
                    var targetColumn =
                        listObject.ListColumns[
                            targetMapItem.TargetIndex + 1];

                    Excel.Range targetRange = targetColumn.DataBodyRange;
                    if (targetRange != null)
                    {
                        var sourceIndex = targetMapItem.SourceIndex + 1;
                        if (sourceIndex <=
                            copyingObject.ListColumns.Count)
                        {
                            Excel.ListColumn sourceColumn =
                                copyingObject.ListColumns[sourceIndex];
                            sourceColumn.DataBodyRange.Copy();
                            targetRange.PasteSpecial(
                                Excel.XlPasteType.xlPasteFormats);
                            // The width comes from the scratch column, which CreateFormat copied
                            // from the original table.
                            targetRange.ColumnWidth =
                                sourceColumn.Range.ColumnWidth;
                        }
                    }

                    if (listObject.ShowTotals && listObject.TotalsRowRange != null)
                    {
                        // Offset from the totals row's first cell picks the cell for this column,
                        // so TargetIndex 2 gives the third cell.
                        Excel.Range totalRange = listObject.TotalsRowRange
                            .Offset[0, targetMapItem.TargetIndex].Resize[1, 1];
                        if (totalRange != null)
                        {
                            var totalSourceIndex = targetMapItem.SourceIndex + 1;
                            if (totalSourceIndex <=
                                copyingObject.ListColumns.Count)
                            {
                                Excel.ListColumn totalColumn =
                                    copyingObject.ListColumns[totalSourceIndex];
                                // Only the number format of the total cell is copied, not its
                                // formula or other formatting.
                                if (totalColumn.Total != null)
                                {
                                    totalRange.NumberFormat =
                                            totalColumn.Total.NumberFormat;
                                }
                            }
                        }
                    }
                }
            }

            SelectAddress(Application, selection);
        }

        /// <summary>
        /// Sets number formats on a newly added total row from the scratch table's Total cells,
        /// using the map that ApplyFormat built; ranges that are not ExcelRange are ignored.
        /// </summary>
        public override void ApplyTotalFormat(
            ClientQuery currentQuery,
            IReportRange inRange)
        {
            if (!(inRange is ExcelRange)) return;
            Excel.Range newTotalRow =
                    ((ExcelRange) inRange).Range;

            if (SourceTargetColumnMap != null)
            {
                foreach (dynamic targetMapItem in SourceTargetColumnMap)
                {
                    if (targetMapItem.TargetIndex <=
                        newTotalRow.Count)
                    {
                        // Resize to the first cell, then shift right by TargetIndex, so
                        // TargetIndex 0 is the row's first cell.
                        Excel.Range totalRange = newTotalRow.Resize[1, 1]
                            .Offset[0, targetMapItem.TargetIndex];
                        if (totalRange != null)
                        {
                            var sourceIndex = targetMapItem.SourceIndex + 1;
                            if (sourceIndex <= Source.ListColumns.Count)
                            {
                                Excel.ListColumn totalColumn =
                                    Source.ListColumns[sourceIndex];
                                if (totalColumn.Total != null)
                                {
                                    totalRange.NumberFormat =
                                            totalColumn.Total.NumberFormat;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Private Static Methods

        /// <summary>
        /// Returns the header values of listObject, or an empty list when it has no header row; a
        /// single-cell header gives a scalar Value2 and a wider one an object[,], which is turned
        /// into a list.
        /// </summary>
        public static List<object> GetListObjectHeaders(
            Excel.ListObject listObject)
        {
            List<object> targetHeaders = new List<object>();
            if (listObject.HeaderRowRange != null)
            {
                if (listObject.HeaderRowRange.Count == 1)
                {
                    var list = new List<object>();
                    list.Add(listObject.HeaderRowRange.Value2);
                    targetHeaders = list;
                }
                else
                {
                    var val = (object[,]) listObject.HeaderRowRange.Value2;
                    targetHeaders = val.AsEnumerable().ToList();
                }
            }
            return targetHeaders;
        }

        /// <summary>
        /// The address of the current selection, for SelectAddress to restore; empty when nothing
        /// is selected.
        /// </summary>
        private static string GetSelectionAddress(Excel.Application application)
        {
            var selection = ExcelCore.GetSelection(application);
            return selection != null ? ExcelCore.ExcelAddressToString(selection) : string.Empty;
        }

        /// <summary>
        /// Resolves the address saved by GetSelectionAddress and selects it again; an empty address
        /// does nothing and any failure is swallowed.
        /// </summary>
        private static void SelectAddress(Excel.Application application, string selection)
        {
            try
            {
                if (string.IsNullOrEmpty(selection))
                    return;
                Excel.Range range =
                    ExcelCore.GetRange(selection,
                        application);
                if (range != null)
                {
                    // The sheet is selected first because Excel cannot select a range on a sheet
                    // that is not active.
                    range.Worksheet.Select();
                    range.Select();
                }
            }
            catch (Exception)
            {
                // There's nothing really to do about this, 
                // may be stray string set in autorestore 
            }
        }

        /// <summary>
        /// Fallback with no captured formatting: only sets the standard date format on columns
        /// whose computed type is exactly "Date", and only when the output column count equals the
        /// header count.
        /// </summary>
        public static void ApplyDefaultFormat(
            ClientQuery currentQuery,
            Excel.ListObject target)
        {
            Excel.ListObject listObject = target;

            if (listObject == null) return;

            List<ReportOutputColumnInfo> targetColumns =
                    ReportOutputColumnInfo.GenerateOutputColumns(
                        currentQuery,
                        listObject.ListColumns.Count, true);

            List<object> targetHeaders = GetListObjectHeaders(listObject);

            // We don't need the source columns since we are just using
            // the date specification
            if (targetColumns.Count == targetHeaders.Count)
            {
                for (int i = 0; i < targetColumns.Count; i++)
                {
                    ReportOutputColumnInfo c = targetColumns[i];
                    Excel.ListColumn tColumn = listObject.ListColumns[(i + 1)];
                    if (c != null && 
                        c.Column.Column.GetComputedType() == "Date")
                    {
                        var dColumn = tColumn.DataBodyRange;
                        if (dColumn != null)
                        {
                            dColumn.NumberFormat = STANDARD_DATE_FORMAT;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
