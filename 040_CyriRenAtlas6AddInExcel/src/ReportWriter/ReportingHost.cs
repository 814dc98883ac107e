/*
 * Serves as the report runner's host for the Excel add-in. It passes query lookup, saving and
 * deletion on to the add-in and its query managers, and it wraps Excel ranges, worksheets and
 * names in the report abstractions. It also creates the named-range and managed-column backup
 * objects and the formatter provider. After a report is written, it turns matching cell text into
 * real hyperlinks and selects the union of the requested rectangles. Group and total styles are
 * found by name among the active workbook's styles. Each style lookup returns the workbook's own
 * style name, or null when there is no match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.AddIn.Excel.Common;
using CyriRen.Atlas6.AddIn.Excel.FormulaRunner;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using Microsoft.Office.Interop.Excel;

namespace CyriRen.Atlas6.AddIn.Excel.ReportWriter
{
    using System.Diagnostics;
    using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;

    /// <summary>
    /// The reporting host that is passed to the report runner, backed by the Excel add-in.
    /// </summary>
    public class ReportingHost : IReportRunnerHost
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportingHost"/> class.
        /// </summary>
        /// <param name="addIn">The add-in.</param>
        public ReportingHost(ThisAddIn addIn)
        {
            this.AddIn = addIn;
        }

        private ThisAddIn AddIn { get; set; }

        /// <summary>
        /// The application is read through the add-in on every access rather than being cached
        /// here.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application Application
        {
            get
            {
                return this.AddIn.Application;
            }
        }

        /// <inheritdoc/>
        public List<ClientQuery> GetQueriesAtSelection(IReportRange range)
        {
            // The range must be an ExcelRange, because the cast is unchecked.
            return this.AddIn.GetQueriesAtSelection(((ExcelRange)range).Range);
        }

        /// <inheritdoc/>
        public List<ClientQuery> GetSavedQueries()
        {
            return this.AddIn.AddInQueryManager.GetSavedQueries();
        }

        /// <inheritdoc/>
        public void DeleteReportQuery(ClientQuery query)
        {
            // Deletion is keyed by the query's ContentControlTitle, while GetQueryByName looks up
            // by the name it is given.
            this.AddIn.DocumentQueryManager.DeleteQuery(query.ContentControlTitle);
        }

        /// <inheritdoc/>
        public ClientQuery GetQueryByName(string queryName)
        {
            return this.AddIn.DocumentQueryManager.GetQuery(queryName);
        }

        /// <inheritdoc/>
        public void SaveQueryInDocument(ClientQuery query)
        {
            this.AddIn.SaveQueryInDocument(query);
        }

        /// <inheritdoc/>
        public IReportRange GetActiveSelectionRange()
        {
            return ExcelRange.Create(this.Application.Selection);
        }
        /// <inheritdoc/>
        public ClientQuery GetReportQueryAtSelection()
        {
            // Returns the first query at the active selection whose presentation is a report, or
            // null when there is none.
            return this.AddIn.GetQueriesAtSelection(this.AddIn.GetActiveSelection()).FirstOrDefault(query => query.Presentation is CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.ReportPresentationBase);
        }

        /// <inheritdoc/>
        public IReportRange GetExcelRange(string address)
        {
            Microsoft.Office.Interop.Excel.Range range = AtlasFormulas.ExcelCore.GetRange(address, this.Application);
            return ExcelRange.Create(range);
        }

        /// <inheritdoc/>
        public void DeleteNamedRange(string name)
        {
            // The name is deleted only when ExcelName.Create yields an object for it.
            var excelName = ExcelName.Create(AtlasFormulas.ExcelCore.GetName(Application, name));
            if (excelName != null)
            {
                excelName.Delete();
            }
        }

        /// <inheritdoc/>
        public IReportWorksheet GetSheet(IReportRange range)
        {
            var worksheet = ((ExcelRange)range).Range.Worksheet;
            return ExcelWorksheet.Create(worksheet);
        }

        /// <summary>
        /// A range that is not an ExcelRange contributes a null Range to Excel's Union call.
        /// </summary>
        private IReportRange Union(IReportRange range1, IReportRange range2)
        {
            return ExcelRange.Create(this.Application.Union((range1 as ExcelRange)?.Range, (range2 as ExcelRange)?.Range));
        }

        /// <summary>
        /// Returns an empty list when no workbook is active, or after logging any failure to read
        /// the styles, so every style lookup then yields null.
        /// </summary>
        private List<string> GetWorkbookStyles()
        {
            try
            {
                if (this.Application.ActiveWorkbook != null)
                {
                    return this.Application.ActiveWorkbook.Styles.OfType<Microsoft.Office.Interop.Excel.Style>().Select(style => style.Name).ToList();
                }
                else
                {
                    return new List<string>();
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Exception while obtaining styles in workbook", e, EventLogEntryType.Error);
                return new List<string>();
            }
        }

        /// <inheritdoc/>
        public void PostProcessHyperlinks(List<bool> columnHyperlinkBitFlags, List<IReportListObject> listObjects, IReportWorksheet worksheet)
        {
            // Apply hyperlink label and links to those who satisfy the column hyperlink bit flags. No need to log. Will execute correctly - either flags were populated - or no link option are wanted by the user.
            try
            {
                if (columnHyperlinkBitFlags != null)
                {
                    // Turns the flags into the indices of the true ones. For example, [false,
                    // true, true] gives [1, 2].
                    List<int> columnIndices = columnHyperlinkBitFlags.Select((b, i) => b ? i : -1).Where(i => i >= 0).ToList();
                    // Each table is cast to ExcelListObject by the foreach.
                    foreach (ExcelListObject listObject in listObjects)
                    {
                        var lo = listObject.ListObject;
                        // Tables whose column count differs from the number of flags are left
                        // unlinked.
                        if (lo.ListColumns.Count == columnHyperlinkBitFlags.Count)
                        {
                            foreach (int columnIndex in columnIndices)
                            {
                                // Adds 1 because the flag indices are zero-based and ListColumns
                                // is one-based.
                                foreach (Range cellRange in lo.ListColumns[columnIndex + 1].DataBodyRange)
                                {
                                    // Only cells holding text are checked for hyperlink markup.
                                    if (cellRange.Value2 is string cell)
                                    {
                                        CyriRen.Atlas6.Common.PCL.HyperlinkData matchHyperlinkData = CyriRen.Atlas6.Common.PCL.FormulaConstants.MatchHyperlink(cell);

                                        if (!matchHyperlinkData.IsEmpty)
                                        {
                                            string link = matchHyperlinkData.Label;
                                            string url = matchHyperlinkData.Url;
                                            // The cell's text becomes the label. The URL is then
                                            // used as both the link address and the screen tip,
                                            // with the label as the displayed text.
                                            cellRange.Value2 = link;
                                            ((ExcelWorksheet)worksheet).Worksheet.Hyperlinks.Add(cellRange, url, System.Type.Missing, url, link);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Create an object to back up named ranges in a document.
        /// </summary>
        /// <returns>Named Range Backup</returns>
        public IReportNamedRangeBackup CreateNamedRangeBackup()
        {
            // Each call returns a new backup with its own empty lookup.
            return new NamedRangeBackup(this.AddIn.Application);
        }

        /// <summary>
        /// Create an object to back up managed columns in a document.
        /// </summary>
        /// <returns>Managed Columns Backup</returns>
        public IReportManagedColumnsBackup CreateManagedColumnsBackup()
        {
            // Gives the backup a formula runner host built on the add-in and its check of the
            // workbook's published state.
            return new ManagedColumnsBackup(new FormulaRunnerHost(this.AddIn, this.AddIn.CheckWorkbookPublishedState));
        }

        /// <inheritdoc/>
        public FormatterProvider GetFormatterProvider()
        {
            return new FormatterProvider(ExcelDefaultFormats.FormatDataVSTO, true);
        }

        /// <inheritdoc/>
        public void SelectRange(IReportWorksheet activeSheet, IList<RangeRect> rangeRects)
        {
            var excelSheet = (ExcelWorksheet)activeSheet;
            // Rectangles that give no range are dropped before the union is built.
            var ranges = rangeRects.Select(excelSheet.GetRangeFromRect).Where(range => range != null).ToList();

            if (ranges.Any())
            {
                // Folds the remaining ranges into a single union, starting from the first one.
                var union = ranges.First();
                foreach (var range in ranges.Skip(1))
                {
                    union = Union(union, range);
                }

                if (union != null)
                {
                    ((ExcelRange)union).Range.Select();
                }
            }
        }

        /// <inheritdoc/>
        public object GetGroupHeaderStyle(int groupLevel)
        {
            // Level 0 maps to "Heading 1" and level 2 maps to "Heading 3"; any negative level uses
            // "Title".
            if (groupLevel >= 0)
            {
                return this.FindWorkbookStyle(string.Format("Heading {0}", groupLevel + 1));
            }
            else
            {
                return this.FindWorkbookStyle("Title");
            }
        }

        /// <inheritdoc/>
        public object GetGroupTotalStyle(int groupLevel)
        {
            // The group level is ignored, so every group total uses the grand-total style.
            return this.GetGrandTotalStyle();
        }

        /// <inheritdoc/>
        public object GetGrandTotalStyle()
        {
            return this.FindWorkbookStyle("Total");
        }

        /// <inheritdoc/>
        public object GetCompactGroupHeaderStyle()
        {
            return this.FindWorkbookStyle("Heading 4");
        }

        private object FindWorkbookStyle(string styleName)
        {
            // Matches case-insensitively and returns the name with the workbook's own casing, or
            // null when the style is missing.
            return this.GetWorkbookStyles().FirstOrDefault(item => item.Equals(styleName, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
