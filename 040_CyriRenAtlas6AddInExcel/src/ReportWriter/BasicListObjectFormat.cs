/*
 * Captures how an existing Excel table is formatted and reapplies that formatting after the table
 * is regenerated from a new query. The constructor records the current selection, the table style,
 * and one style each per column from the header row, the first data row and the totals row.
 * ApplyFormat matches each new output column to an old one and applies the recorded header, body
 * and totals styles to it. It then restores the selection. ApplyTotalFormat applies only the
 * totals styles to a given range. Per-column styles are recorded only when the previous query's
 * column count equals the table's column count.
 */
using AtlasFormulas;
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.AddIn.Excel.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;
using CyriRen.Atlas6.Controls.MVM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace CyriRen.Atlas6.AddIn.Excel.ReportWriter
{
    public class BasicListObjectFormat : ListObjectFormatBase
    {
        /// <summary>
        /// Position k in this list matches position k in HeaderStyles, ColumnStyles and
        /// TotalStyles. Each style list is either empty or holds one entry per table column, in
        /// table order.
        /// </summary>
        private List<ReportOutputColumnInfo> SourceColumns { get; set; }
        private List<BasicListColumnFormat> ColumnStyles { get; set; }
        private List<BasicListColumnFormat> HeaderStyles { get; set; }
        private List<BasicListColumnFormat> TotalStyles { get; set; }
        private TableFormatStyle TableFormat { get; set; }

        public bool IsCompactReport { get; set; }

        public BasicListObjectFormat(ClientQuery previousQuery, Microsoft.Office.Interop.Excel.ListObject listObject, Microsoft.Office.Interop.Excel.Application application)
        {
            // Records the user's selection so that ApplyFormat can restore it once the table has
            // been reformatted.
            Selection = GetSelectionAddress(application);
            SourceColumns = new List<ReportOutputColumnInfo>();
            if (previousQuery != null)
            {
                // With no previous query this list stays empty, so for any table with columns the
                // count checks below fail and no per-column styles are recorded.
                SourceColumns = ReportOutputColumnInfo.GenerateOutputColumns(previousQuery, listObject.ListColumns.Count, true);
            }

            HeaderStyles = new List<BasicListColumnFormat>();
            // The count check keeps the style indexes aligned with the SourceColumns indexes. For
            // example, 5 query columns against a 6-column table record no header styles.
            if (SourceColumns.Count == listObject.ListColumns.Count && listObject.HeaderRowRange != null) //HeaderRowRange == null means that headers are disabled
            {
                foreach (var headerCell in listObject.HeaderRowRange)
                {
                    var style = BasicListColumnFormat.Create(CyriRen.Atlas6.AddIn.Excel.Common.ExcelRange.Create((Microsoft.Office.Interop.Excel.Range)headerCell));
                    HeaderStyles.Add(style);
                }
            }

            ColumnStyles = new List<BasicListColumnFormat>();
            if (SourceColumns.Count == listObject.ListColumns.Count && listObject.DataBodyRange != null) //DataBodyRange == null when ListObject is empty and does not have any row
            {
                foreach (Microsoft.Office.Interop.Excel.ListColumn listColumn in listObject.ListColumns)
                {
                    // Only the first data cell of each column is sampled. ApplyFormat later
                    // spreads that one style over the whole body of the matching column.
                    var style = BasicListColumnFormat.Create(CyriRen.Atlas6.AddIn.Excel.Common.ExcelRange.Create(listColumn.DataBodyRange.Resize[1, 1]));
                    ColumnStyles.Add(style);
                }
            }

            TotalStyles = new List<BasicListColumnFormat>();
            if (SourceColumns.Count == listObject.ListColumns.Count && listObject.ShowTotals && listObject.TotalsRowRange != null)
            {
                foreach (var totalsCell in listObject.TotalsRowRange)
                {
                    var style = BasicListColumnFormat.Create(CyriRen.Atlas6.AddIn.Excel.Common.ExcelRange.Create((Microsoft.Office.Interop.Excel.Range)totalsCell));
                    TotalStyles.Add(style);
                }
            }

            TableFormat = TableFormatStyle.Create(listObject);
        }

        private string Selection { get; set; }

        protected override void ApplyFormat(ClientQuery currentQuery, Microsoft.Office.Interop.Excel.ListObject target)
        {
            var targetSourceColumns = ReportOutputColumnInfo.GenerateOutputColumns(currentQuery, target.ListColumns.Count, true); //current list columns
            TableFormat.ApplyStyle(target);
            // When the new query's column count differs from the table's, only the table style is
            // applied and the selection is not restored.
            if (target.ListColumns.Count == targetSourceColumns.Count)
            {
                var headerShown = target.ShowHeaders;
                for (int i = 0; i < targetSourceColumns.Count; i++)
                {
                    // In a compact report the first column is never restyled.
                    if (!IsCompactReport || i != 0)
                    {
                        var targetColumn = targetSourceColumns[i];
                        var listColumn = target.ListColumns[i + 1];
                        // Columns are matched with IsEqual rather than by position, so a column
                        // that moves keeps its look. For example, a column recorded at index 2
                        // that is now table column 4 (i = 3) gets HeaderStyles[2]. A new column
                        // gets -1 and is left unformatted.
                        var sourceIndex = SourceColumns.IndexOf(s => s.IsEqual(targetColumn)); ;

                        if (sourceIndex >= 0) //this mean this column previously exists
                        {
                            // The bounds check covers style lists left empty because the capture
                            // conditions in the constructor were not met.
                            if (headerShown && HeaderStyles != null && sourceIndex < HeaderStyles.Count)
                            {
                                // With headers shown, the column's Range starts at the header row,
                                // so its top-left cell is the header cell.
                                var headerCell = listColumn.Range;
                                if (headerCell != null && headerCell.Count > 0)
                                {
                                    HeaderStyles[sourceIndex].ApplyFormat(CyriRen.Atlas6.AddIn.Excel.Common.ExcelRange.Create(headerCell.Resize[1, 1]));
                                }
                            }

                            var bodyRange = listColumn.DataBodyRange;
                            if (bodyRange != null && sourceIndex < ColumnStyles.Count)
                            {
                                ColumnStyles[sourceIndex].ApplyFormat(CyriRen.Atlas6.AddIn.Excel.Common.ExcelRange.Create(bodyRange));
                            }

                            var totalRange = target.ShowTotals ? target.TotalsRowRange : null;
                            if (totalRange != null && sourceIndex < TotalStyles.Count)
                            {
                                // Moving i columns from the first totals cell reaches the totals
                                // cell of table column i + 1. For example, i = 2 gives the third
                                // column's totals cell.
                                var totalCell = totalRange.Resize[1, 1].Offset[0, i];
                                TotalStyles[sourceIndex].ApplyTotalFormat(CyriRen.Atlas6.AddIn.Excel.Common.ExcelRange.Create(totalCell));
                            }
                        }
                    }
                }

                SelectAddress(target.Application, Selection);
            }
        }

        public override void ApplyTotalFormat(ClientQuery currentQuery, IReportRange inRange)
        {
            if (inRange is ExcelRange)
            {
                // The first row of the range is taken as the totals row, with one column per
                // output column. Ranges that are not ExcelRange are ignored.
                var r = ((ExcelRange)inRange).Range;
                var columnCount = r.Columns.Count;
                var targetSourceColumns = ReportOutputColumnInfo.GenerateOutputColumns(currentQuery, columnCount, true); //current list columns
                if (columnCount == targetSourceColumns.Count)
                {
                    for (int i = 0; i < targetSourceColumns.Count; i++)
                    {
                        if (!IsCompactReport || i != 0)
                        {
                            var targetColumn = targetSourceColumns[i];
                            // Offset followed by Resize narrows the range to the single cell in
                            // column i of its first row.
                            var totalCell = r.Offset[0, i].Resize[1, 1];
                            var sourceIndex = SourceColumns.IndexOf(s => s.IsEqual(targetColumn));

                            if (sourceIndex >= 0 && sourceIndex < TotalStyles.Count)
                            {
                                TotalStyles[sourceIndex].ApplyTotalFormat(CyriRen.Atlas6.AddIn.Excel.Common.ExcelRange.Create(totalCell));
                            }
                        }
                    }
                }
            }
        }

        public override void Dispose()
        {
        }

        private static string GetSelectionAddress(Microsoft.Office.Interop.Excel.Application application)
        {
            var selection = ExcelCore.GetSelection(application);
            if (selection != null)
            {
                return ExcelCore.ExcelAddressToString(selection);
            }

            // An empty string stands for no selection, and SelectAddress then does nothing.
            return string.Empty;
        }

        private static void SelectAddress(Microsoft.Office.Interop.Excel.Application application, string selection)
        {
            if (!string.IsNullOrEmpty(selection))
            {
                var range = application.Range[selection, Type.Missing];
                // The worksheet is selected first because Excel refuses Range.Select on a sheet
                // that is not active.
                range.Worksheet.Select(Type.Missing);
                range.Select();
            }
        }
    }

}
