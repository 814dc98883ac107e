/*
 * Writes query results into a worksheet through IReportRunnerHost. WriteChart turns a flat result,
 * or an error message, into a header-plus-rows array. WriteReport has a compact or tabular writer
 * build the array, table offsets and group tree. Both pick a start range from the refreshed
 * report's named range, the report under the selection, or the active selection. InsertReportData
 * then checks for collisions, and either updates the existing table in place or deletes and
 * rewrites the range as new tables. Group totals, styles and outlining follow.
 * IsBuildingCompactReport is set by each public entry point and read by the later steps. On
 * success the range is named after the report id and the query is saved in the document.
 */
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
    public class Reporting
    {
        #region Constructors

        public Reporting(IReportRunnerHost host)
        {
            Host = host;
        }

        #endregion

        #region Properties

        private IReportRunnerHost Host { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates named range data visualization given query and result
        /// </summary>
        /// <param name="query">Query</param>
        /// <param name="result">Result of query</param>
        /// <param name="isRefreshing">Whether refreshing or not</param>
        public void WriteChart(ClientQuery query, IQueryResult result, bool isRefreshing, string error)
        {
            // The content control title is the report id. It names the Excel range and is used to
            // find that range again on refresh.
            string reportId = query.ContentControlTitle;

            // The header holds one label per query column, and its length also sets the width of
            // the error row.
            object[] header = query.UnionQuery.Columns.Select(column => (object)column.Label).ToArray();
            object[,] data;

            IEnumerable<object[]> rows;

            if (result != null)
            {
                rows = result.AsEnumerable();
            }
            else
            {
                // Without a result, a single row as wide as the header carries the error text in
                // its first cell and nulls elsewhere. With zero columns this assignment throws.
                var errorRow = new object[header.Length];
                errorRow[0] = error;
                rows = new object[][] { errorRow };
            }

            // The header becomes row 0, so 3 columns and 10 result rows give an 11 x 3 array.
            data = To2DArray(Prepend(rows, header).ToArray());
           
            // A chart is one table over the whole array. In that example it covers rows 0 to 10,
            // with the header shown.
            var listObjectOffset = new ListObjectOffset
            {
                StartRow = 0,
                EndRow = data.GetLength(0) - 1,
                IsShowHeaders = true,
            };

            var listObjectOffsets = new ListObjectOffset[] { listObjectOffset };

            IReportRange reportRange = null;

            // Charts are never compact. The flag is reset because it survives from an earlier
            // WriteReport on this instance, and the insert and post-processing steps read it.
            IsBuildingCompactReport = false;

            // A refresh writes nothing, names nothing and saves nothing when the report's named
            // range can no longer be found.
            if (isRefreshing)
            {
                IReportRange startRange = Host.GetExcelRange(reportId);

                if (startRange != null)
                {
                    reportRange = InsertReportData(startRange, reportId, query, data, listObjectOffsets, null, null, null, true);
                }
            }
            else
            {
                // When the selection is on a report with the same id, its table is reused. When it
                // is on a different report, the chart is written at that report's range, or at the
                // selection if the range is gone, without reuse. Unlike InsertReport, the other
                // report's saved query is not deleted here.
                var previousQuery = Host.GetReportQueryAtSelection();

                if (previousQuery != null)
                {
                    string previousReportId = previousQuery.ContentControlTitle;
                    IReportRange startRange = Host.GetExcelRange(previousReportId) ?? Host.GetActiveSelectionRange();

                    if (previousQuery.ContentControlTitle.Equals(query.ContentControlTitle))
                    {
                        reportRange = InsertReportData(startRange, reportId, query, data, listObjectOffsets, null, null, null, true);
                    }
                    else
                    {
                        reportRange = InsertReportData(startRange, reportId, query, data, listObjectOffsets, null, null, null, false);
                    }
                }
                else
                {
                    reportRange = InsertReportData(Host.GetActiveSelectionRange(), reportId, query, data, listObjectOffsets, null, null, null, false);
                }
            }

            // Naming and saving happen only when something was written.
            if (reportRange != null)
            {
                reportRange.CreateName(reportId);
                Host.SaveQueryInDocument(query);
            }
        }

        /// <summary>
        /// Creates named range data visualization given query and result
        /// </summary>
        /// <param name="query">Query</param>
        /// <param name="queryResult">Result of query</param>
        /// <param name="isRefreshing">Whether refreshing or not</param>
        public void WriteReport(ClientQuery query, IQueryResult queryResult, bool isRefreshing, string error)
        {
            // Only a pivot presentation with compact layout selects the compact writer. Every
            // other presentation uses the tabular writer.
            var pivot = query.Presentation as PivotPresentation;
            IsBuildingCompactReport = false;
            if (pivot != null)
            {
                IsBuildingCompactReport = pivot.Style.Layout == ReportLayout.Compact;
            }

            ReportWriterExcelBase writer = IsBuildingCompactReport ? new ReportWriterExcelCompact() : (ReportWriterExcelBase)new ReportWriterExcel();

            // Only the tabular writer receives the host's formatter provider.
            if (writer is ReportWriterExcel)
            {
                ((ReportWriterExcel)writer).FormatterProvider = Host.GetFormatterProvider();
            }

            // A non-empty error makes the writer render the error instead of the result, so
            // queryResult is not read in that case.
            if (!string.IsNullOrEmpty(error))
            {
                writer.WriteError(query, error);
            }
            else
            {
                writer.Write(query, queryResult);
            }

            // The writer is passed on as well, because InsertReport reads its table offsets, root
            // group, hyperlink flags and total row indices.
            object[,] data = writer.GetData();
            IReportRange startRange = null;
            ClientQuery previousQuery = null;

            // On refresh, previousQuery is the first report query found at the refreshed range. If
            // the named range is missing, startRange stays null and InsertReport writes nothing.
            if (isRefreshing)
            {
                string reportId = query.ContentControlTitle; // should be the same as what we are querying on Host.GetQueriesAtSelection called below
                startRange = Host.GetExcelRange(reportId);

                if (startRange != null)
                {
                    previousQuery = Host.GetQueriesAtSelection(startRange).FirstOrDefault(queryItem => queryItem.Presentation is ReportPresentationBase);
                }
            }
            else
            {
                // no existing range selected, setup starting range
                previousQuery = Host.GetReportQueryAtSelection();

                // A report under the selection is replaced starting at its named range. With none,
                // this is a first insert, and OnInsertingNewQuery sets the query's interactive
                // default before writing.
                if (previousQuery != null)
                {
                    string previousReportId = previousQuery.ContentControlTitle;
                    startRange = Host.GetExcelRange(previousReportId);
                }
                else
                {
                    // insert query for the first time into the worksheet
                    OnInsertingNewQuery(query);
                }

                // were we looking for an existing report and found nothing?
                if (startRange == null)
                {
                    // default start range just comes from the active selection
                    startRange = Host.GetActiveSelectionRange();
                }
            }

            InsertReport(query, data, writer, previousQuery, startRange);
        }

        /// <summary>
        /// This is shared state between the entry points and InsertReportData, which passes it to
        /// GetFormat, as well as ApplyCompactTotalRows and PostProcessGroup. It must be set before
        /// insertion starts.
        /// </summary>
        private bool IsBuildingCompactReport { get; set; }

        /// <summary>
        /// Nothing happens when startRange is null.
        /// </summary>
        private void InsertReport(ClientQuery reportQuery, object[,] data, ReportWriterExcelBase writer, ClientQuery previousQuery, IReportRange startRange)
        {
            if (startRange != null)
            {
                // These are per-column hyperlink flags. The tabular writer exposes them directly,
                // the compact writer computes them, and any other writer leaves them null.
                List<bool> columnHyperlinkBitFlags = null;

                var writerExcel = writer as ReportWriterExcel;
                var writerExcelCompact = writer as ReportWriterExcelCompact;

                if (writerExcel != null)
                {
                    columnHyperlinkBitFlags = writerExcel.ColumnHyperLinkBitFlags;
                }
                else if (writerExcelCompact != null)
                {
                    columnHyperlinkBitFlags = writerExcelCompact.GetHyperlinkForCompactColumns();
                }

                IReportRange reportRange;

                IList<ListObjectOffset> listObjectOffsets = writer.ListObjectOffsets;
                string reportId = reportQuery.ContentControlTitle;

                // The table is rebuilt rather than reused when the new report has groups, when
                // there is no previous query, or when the previous query is a grouped report. Only
                // two ungrouped reports request reuse, and InsertReportData can still cancel it.
                // Compact total row indices are passed only on the rebuild path.
                if (reportQuery.Report.Groups.Any() || previousQuery == null || ((previousQuery.Presentation is ReportPresentationBase && previousQuery.Report.Groups.Any())))
                {
                    List<int> tableTotalRowIndices = null;
                    if (writerExcelCompact != null)
                    {
                        tableTotalRowIndices = writerExcelCompact.TableTotalRowIndices;
                    }
                    reportRange = this.InsertReportData(startRange, reportId, reportQuery, data, listObjectOffsets, writer.RootGroup, tableTotalRowIndices, columnHyperlinkBitFlags, false);
                }
                else
                {
                    reportRange = this.InsertReportData(startRange, reportId, reportQuery, data, listObjectOffsets, writer.RootGroup, null, columnHyperlinkBitFlags, true);
                }

                if (reportRange != null)
                {
                    reportRange.CreateName(reportId);

                    Host.SaveQueryInDocument(reportQuery);

                    // When the selection was on a different report, that report's saved query is
                    // deleted after the new one is saved. A query with the same id was just
                    // overwritten by the save, so it is kept.
                    if (previousQuery != null && !previousQuery.ContentControlTitle.Equals(reportId))
                    {
                        Host.DeleteReportQuery(previousQuery);
                    }
                }
            }
        }

        /// <summary>
        /// There are two paths. Reuse resizes the existing table and replaces its data. Rebuild
        /// deletes the old range, writes the array and converts each offset into its own table.
        /// Both paths then set totals, format and headers, write the sheet positions back into the
        /// offsets, restore backups, and post-process hyperlinks and groups. The captured format is
        /// disposed in the finally block even when a step throws.
        /// </summary>
        private IReportRange InsertReportData(IReportRange startRange, string reportId, ClientQuery query, object[,] data, IList<ListObjectOffset> listObjectOffsets, GroupOffset rootGroup, List<int> tableTotalRowIndices, List<bool> columnHyperlinkBitFlags, bool isReuseListObject)
        {
            IListObjectFormat format = null;

            try
            {
                IReportRange reportRange = null;

                // Backups are taken before anything is deleted, so that managed columns and the
                // named range tied to the old table can be restored onto the new tables further
                // down.
                var backupManagedColumns = Host.CreateManagedColumnsBackup();
                var backupNamedRange = Host.CreateNamedRangeBackup();

                var existingQuery = Host.GetQueryByName(reportId);

                // With no table at the start range there is nothing to reuse, so reuse is forced
                // off.
                IReportListObject listObject = startRange.GetListObject();

                var newListObjects = new List<IReportListObject>();

                if (listObject != null)
                {
                    backupManagedColumns.Backup(existingQuery, listObject);

                    // The format is read from the old table while it still exists, and is later
                    // applied to every new table.
                    format = listObject.GetFormat(existingQuery, query, this.IsBuildingCompactReport);

                    backupNamedRange.Backup(listObject);
                }
                else
                {
                    isReuseListObject = false;
                }

                var worksheet = Host.GetSheet(startRange);

                // determine how to insert based on collision and other constraints
                var insertMethod = GetReportInsertMethod(reportId, query, startRange, data, worksheet, isReuseListObject);

                // Only the first offset is used. The report's named range is deleted so the caller
                // can create it again over the new extent.
                if (insertMethod.ReuseExisting && listObject != null)
                {
                    Host.DeleteNamedRange(reportId);

                    listObject.ClearColumnFilters();
                    newListObjects.Add(listObject);
                    if (!listObject.ShowHeaders)
                    {
                        listObject.ShowHeaders = true;
                    }

                    // With StartRow 0 and EndRow 10 (a header plus 10 rows), takeCount is 10 and
                    // skipCount is 11, the full row count. Transform sizes the table to 11 rows by
                    // the array width. UpdateData receives row 0 as the header and rows 1 to 10 as
                    // the body.
                    var listObjectOffset = listObjectOffsets[0];

                    int startRow = listObjectOffset.StartRow;
                    int takeCount = listObjectOffset.EndRow - startRow;
                    int skipCount = takeCount + 1;

                    int columnCount = data.GetLength(1);

                    listObject.Transform(startRange, skipCount, columnCount, startRow);

                    listObject.UpdateData(TakeRows(data, 1), SkipRows(data, 1, takeCount));
                }
                else
                {
                    // Rebuild path.
                    int rowCount = data.GetLength(0);
                    int columnCount = data.GetLength(1);

                    // delete the range before creating it to provide a clean event stream and clear the desired range to prepare to overwrite it
                    // For compact reports, the caller hasn't figured out the number of rows actually needed, so we won't perform the delete until after resizing.
                    // We can't hang onto a reference to the existing range when deleting either, because Excel may destroy it.
                    if (startRange.GetListObject() != null)
                    {
                        // The Delete action chosen by GetReportInsertMethod removes entire rows or
                        // entire columns. The range it returns replaces startRange.
                        startRange = startRange.DeleteRange(reportId, insertMethod.Delete);
                    }

                    // we must resize the range after deleting it
                    reportRange = startRange.ResizeRange(rowCount, columnCount, insertMethod.Insert);

                    // overwrite the data
                    reportRange.SetData(data);

                    // Group header, body and total ranges are resolved against the freshly written
                    // range, for use by PostProcessGroup.
                    if (rootGroup != null)
                    {
                        CollectGroupCellReferences(reportRange, rootGroup);
                    }

                    // create any list objects if necessary
                    for (int i = 0; i < listObjectOffsets.Count; i++)
                    {
                        // Each offset becomes a separate table over its rows, named
                        // reportId_Table_n.
                        ListObjectOffset listObjectOffset = listObjectOffsets[i];
                        int startRow = listObjectOffset.StartRow;
                        int endRow = listObjectOffset.EndRow;
                        string name = GetListObjectName(reportId, i);

                        IReportListObject newListObject = reportRange.ConvertToListObject(name, startRow, endRow);
                        newListObjects.Add(newListObject);
                    }
                }

                // Index i pairs each table with its offset. The reuse path has one table, so only
                // offset 0 is touched. There must be at least as many offsets as tables.
                for (int i = 0; i < newListObjects.Count; i++)
                {
                    IReportListObject newListObject = newListObjects[i];

                    var listObjectOffset = listObjectOffsets[i];

                    newListObject.SetTotals(listObjectOffset.TotalLabel, listObjectOffset.Totals);
                    newListObject.ApplyFormat(format, query, GetIsInteractiveTable(query)); // must Resize before apply format, since format starts backing up each cells...
                    // collect headers
                    var headers = newListObject.GetListObjectHeaders();
                    // Headers are read back from the sheet, with nulls turned into empty strings.
                    // InsertGroupTotals later uses them by column index to build structured
                    // references.
                    listObjectOffset.Headers = headers.AsEnumerable().Select((label) => (label ?? string.Empty).ToString()).ToList();
                    newListObject.ShowHeaders = listObjectOffset.IsShowHeaders;

                    // The offsets are rewritten with the real table name and position. A table
                    // whose range starts at row 5 and spans 11 rows gets StartRow 4 and EndRow 15.
                    var rangeRect = newListObject.GetRangeRect();

                    listObjectOffset.ListObjectName = newListObject.Name;
                    listObjectOffset.StartRow = rangeRect.Row - 1;
                    listObjectOffset.EndRow = rangeRect.Row + rangeRect.RowCount - 1;
                }

                backupManagedColumns.Restore(query, newListObjects);

                // First() throws when no table was created, for example when there are no offsets.
                backupNamedRange.Restore(newListObjects.First());

                PostProcessHyperlinks(columnHyperlinkBitFlags, newListObjects, worksheet);

                // Group post-processing runs only after the tables exist, because total formulas
                // refer to table names.
                PostProcessGroup(rootGroup, GetIsInteractiveTable(query), format, query);

                // The reuse path has no reportRange yet, so it is rebuilt from the old start row
                // down to the updated table's bottom. Start row 5 and bottom 20 give 16 rows, as
                // wide as the table.
                if (insertMethod.ReuseExisting)
                {
                    RangeRect newExtent = newListObjects.First().GetRangeRect();
                    int newBottom = newExtent.Bottom;

                    RangeRect oldStart = startRange.GetRangeRect();
                    int newRowCount = newBottom - oldStart.Row + 1;

                    int newColumnCount = newExtent.ColumnCount;

                    reportRange = startRange.OffsetResize(null, null, newRowCount, newColumnCount);
                }

                this.ApplyCompactTotalRows(tableTotalRowIndices, reportRange);

                return reportRange;
            }
            finally
            {
                if (format != null)
                {
                    format.Dispose();
                }
            }
        }

        /// <summary>
        /// This applies only to compact reports. Each index is a row offset from the top of
        /// reportRange, so index 12 styles the 13th row across its full width with the grand total
        /// style.
        /// </summary>
        private void ApplyCompactTotalRows(List<int> tableTotalRowIndices, IReportRange reportRange)
        {
            if (reportRange != null && this.IsBuildingCompactReport && tableTotalRowIndices != null)
            {
                foreach (int rowIndex in tableTotalRowIndices)
                {
                    IReportRange rangeRow = reportRange.OffsetResize(rowIndex, 0, 1, null);
                    rangeRow.Style = Host.GetGrandTotalStyle();
                }
            }
        }

        /// <summary>
        /// The style from the report is narrowed to ShiftTableDown or ShiftCellsRight. A report
        /// with no style, or with any other value, shifts the table down.
        /// </summary>
        private InsertMethod GetReportInsertMethod(string reportId, ClientQuery query, IReportRange startRange, object[,] data, IReportWorksheet worksheet, bool isReuseExistingListObject)
        {
            var insertMethod = new InsertMethod();
            ReportInsertType insertMethodStyle = ReportInsertType.ShiftTableDown;

            if (query.Report != null && query.Report.Style != null)
            {
                insertMethodStyle = query.Report.Style.GetReportInsertMethod();

                // only support down/right and down insert
                if (insertMethodStyle != ReportInsertType.ShiftTableDown && insertMethodStyle != ReportInsertType.ShiftCellsRight)
                {
                    insertMethodStyle = ReportInsertType.ShiftTableDown;
                }
            }

            // ignoreRects holds every saved report range on this sheet. checkRects holds the same
            // ranges minus this report's own, which is about to be replaced.
            var ignoreRects = new List<RangeRect>();
            var checkRects = new List<RangeRect>();

            foreach (var queryItem in Host.GetSavedQueries())
            {
                if (queryItem.Presentation is ReportPresentationBase)
                {
                    string queryId = queryItem.ContentControlTitle;

                    RangeRect? rect = worksheet.GetRangeRect(queryId);

                    if (rect.HasValue)
                    {
                        ignoreRects.Add(rect.Value);

                        if (!queryId.Equals(reportId))
                        {
                            checkRects.Add(rect.Value);
                        }
                    }
                }
            }

            // Tables outside every report range belong to no report and count as obstacles. Tables
            // inside a report are covered by that report's range in checkRects.
            var ignoreCollisionRects = new List<RangeRect>();

            foreach (var listObjectRect in worksheet.GetListObjectRects())
            {
                if (ignoreRects.All(range => !range.IntersectsWith(listObjectRect)))
                {
                    ignoreCollisionRects.Add(listObjectRect);
                }
            }

            var rectsToCheck = checkRects.Concat(ignoreCollisionRects).ToList();

            RangeRect startRect = startRange.GetRangeRect();
            // newRect is the area the data will take from the start range, sized to the array's
            // rows and columns.
            RangeRect newRect = startRange.OffsetResize(rowCount: data.GetLength(0), columnCount: data.GetLength(1)).GetRangeRect();

            var checkCollisionForDelete = new CheckCollisionForDelete();
            var collisionResult = checkCollisionForDelete.Check(startRect, newRect, rectsToCheck, insertMethodStyle);

            var checkCollisionForInsert = new CheckCollisionForInsert();
            var collisionInsertResult = checkCollisionForInsert.Check(startRect, newRect, rectsToCheck, insertMethodStyle);

            // Both checks run before anything is deleted. On collision, the colliding items are
            // selected for the user and an exception aborts the insert.
            if (collisionResult.IsCollide)
            {
                Host.SelectRange(worksheet, collisionResult.CollidingItems);
                throw new Exception("Cannot remove report without collision");
            }
            if (collisionInsertResult.IsCollide)
            {
                Host.SelectRange(worksheet, collisionInsertResult.CollidingItems);
                throw new Exception("Cannot insert report without collision");
            }

            var newCommand = insertMethodStyle;

            // Right shifts insert and delete entire columns and turn reuse off. Down shifts use
            // entire rows. newCommand equals insertMethodStyle, so the insert and delete actions
            // always agree.
            if (insertMethodStyle == ReportInsertType.ShiftTableRight || insertMethodStyle == ReportInsertType.ShiftCellsRight)
            {
                isReuseExistingListObject = false;
                insertMethod.Insert = rn => rn.InsertEntireColumn();
            }
            else
            {
                insertMethod.Insert = rn => rn.InsertEntireRow();
            }

            if (newCommand == ReportInsertType.ShiftTableRight || newCommand == ReportInsertType.ShiftCellsRight)
            {
                isReuseExistingListObject = false;
                insertMethod.Delete = rn => rn.DeleteEntireColumn();
            }
            else
            {
                insertMethod.Delete = rn => rn.DeleteEntireRow();
            }

            insertMethod.ReuseExisting = isReuseExistingListObject;

            return insertMethod;
        }

        private void PostProcessHyperlinks(List<bool> columnHyperlinkBitFlags, List<IReportListObject> listObjects, IReportWorksheet worksheet)
        {
            this.Host.PostProcessHyperlinks(columnHyperlinkBitFlags, listObjects, worksheet);
        }

        /// <summary>
        /// This runs only on a first insert. A new report is interactive unless it has groups.
        /// GetIsInteractiveTable reads this value, and it decides whether PostProcessGroup outlines
        /// rows.
        /// </summary>
        private void OnInsertingNewQuery(ClientQuery query)
        {
            if (query.Presentation is ReportPresentationBase)
            {
                bool isInteractive = true;

                // unless someone went and turned on grouping, implying we want spreadsheet style subtotal
                if (query.Report is ReportPresentation && ((ReportPresentation)query.Report).Groups.Any())
                {
                    isInteractive = false;
                }
                query.Report.Style.IsInteractive = isInteractive;
            }
        }

        /// <summary>
        /// writes a total formula into the group's total row for each aggregated column in group.TotalAggregations
        /// </summary>
        /// <param name="groupOffset">Group to total</param>
        private void InsertGroupTotals(GroupOffset groupOffset)
        {
            IReportRange reportRange = groupOffset.TotalRange;

            // A group without a total row or aggregations gets no formulas.
            if (reportRange != null && groupOffset.TotalAggregations.Any())
            {
                var rangeRect = reportRange.GetRangeRect();
                int columnCount = rangeRect.ColumnCount;

                // There must be exactly one aggregation per cell of the total row, because column
                // index i addresses both.
                if (groupOffset.TotalAggregations.Count != columnCount)
                {
                    throw new Exception(string.Format("Expects stored total aggregations in group to match the number of cells in the row ({0}, {1})", groupOffset.TotalAggregations, columnCount));
                }

                int totalColumnCount = groupOffset.TotalAggregations.Count;
                for (int i = 0; i < totalColumnCount; i++)
                {
                    Aggregation aggregation = groupOffset.TotalAggregations[i];

                    if (aggregation != Aggregation.None)
                    {
                        IReportRange totalCell = reportRange.GetOffsetCell(columnIndex: i);

                        List<string> addresses = new List<string>();
                        // A child with subgroups contributes its own total cell's address. A leaf
                        // child contributes a structured reference to its table's totals row for
                        // the same column, such as Sales_Table_2[[#Totals],[Q'[1']]].
                        foreach (var childOffset in groupOffset.Groups)
                        {
                            if (childOffset.Groups.Any())
                            {
                                if (childOffset.TotalRange != null)
                                {
                                    IReportRange totalChildCell = childOffset.TotalRange.GetOffsetCell(columnIndex: i);
                                    addresses.Add(totalChildCell.GetAddress());
                                }
                            }
                            else
                            {
                                ListObjectOffset listObject = childOffset.ListObject;

                                if (listObject != null)
                                {
                                    // Apostrophes, hashes and brackets in a column name must be escaped with an apostrophe
                                    // inside a structured reference, so "Q[1]" becomes "Q'[1']".
                                    var label = listObject.Headers[i];

                                    // transform ' # [ ] to '' '# '[ ']
                                    label = label.Replace("'", "''").Replace("#", "'#").Replace("[", "'[").Replace("]", "']");

                                    addresses.Add(string.Format("{0}[[#Totals],[{1}]]", listObject.ListObjectName, label));
                                }
                            }
                        }

                        if (addresses.Any())
                        {
                            string formula;
                            // Values and Sum both become Sum. Any other member's name is used as
                            // the function, so two children give
                            // =Sum(C12,Sales_Table_3[[#Totals],[Amount]]).
                            if (aggregation == Aggregation.Values || aggregation == Aggregation.Sum)
                            {
                                formula = "Sum";
                            }
                            else
                            {
                                formula = aggregation.ToString();
                            }

                            totalCell.Formula = string.Format("={0}({1})", formula, string.Join(",", addresses));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts group totals, apply group formatting, and call GroupRows if required
        /// </summary>
        /// <param name="groupOffset">Group to process</param>
        /// <param name="isGroupRows">Whether to perform excel grouping</param>
        private void PostProcessGroup(GroupOffset groupOffset, bool isGroupRows, IListObjectFormat format, ClientQuery query, int level = -1)
        {
            // A null root does nothing. The root runs at level -1 and its children at 0, and so
            // on. The compact flag picks the layout's styling rules.
            if (groupOffset != null)
            {
                if (IsBuildingCompactReport)
                {
                    this.PostProcessGroupCompactReport(groupOffset, isGroupRows, level, format, query);
                }
                else
                {
                    this.PostProcessGroupTabularReport(groupOffset, isGroupRows, level, format, query);
                }
            }
        }

        /// <summary>
        /// Inserts group totals, apply group formatting, and call GroupRows if required
        /// </summary>
        /// <param name="groupOffset">Group to process</param>
        /// <param name="isGroupRows">Whether to perform excel grouping</param>
        private void PostProcessGroupCompactReport(GroupOffset groupOffset, bool isGroupRows, int level, IListObjectFormat format, ClientQuery query)
        {
            // In compact layout, formulas are written before styling. Only the header's first cell
            // gets the header style, and the body's first column is indented by 2 before optional
            // outlining.
            this.InsertGroupTotals(groupOffset);

            // apply group header style
            if (groupOffset.HeaderRange != null)
            {
                try
                {
                    groupOffset.HeaderRange.GetOffsetCell(0, 0).Style = Host.GetCompactGroupHeaderStyle();
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Unexpected exception while applying group header style '{0}'", groupOffset), e);
                }
            }

            // apply group total style
            if (groupOffset.TotalRange != null)
            {
                try
                {
                    var style = Host.GetGroupTotalStyle(level);

                    if (style != null)
                    {
                        groupOffset.TotalRange.Style = style;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Unexpected exception while applying group total style '{0}'", groupOffset), e);
                }
            }

            // apply indent
            if (groupOffset.GroupBody != null)
            {
                groupOffset.GroupBody.IndentFirstColumn(2);

                if (isGroupRows)
                {
                    groupOffset.GroupBody.GroupRows();
                }
            }

            foreach (var childGroupOffset in groupOffset.Groups)
            {
                this.PostProcessGroup(childGroupOffset, isGroupRows, format, query, level + 1);
            }
        }

        /// <summary>
        /// Inserts group totals, apply group formatting, and call GroupRows if required
        /// </summary>
        /// <param name="groupOffset">Group to process</param>
        /// <param name="isGroupRows">Whether to perform excel grouping</param>
        private void PostProcessGroupTabularReport(GroupOffset groupOffset, bool isGroupRows, int level, IListObjectFormat format, ClientQuery query)
        {
            // The style variable is shared by both blocks, so an error message shows the style
            // fetched last.
            object style = null;

            // apply group header style
            if (groupOffset.HeaderRange != null)
            {
                try
                {
                    style = Host.GetGroupHeaderStyle(level);

                    if (style != null)
                    {
                        groupOffset.HeaderRange.Style = style;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Unexpected exception while applying group header style '{0}' ({1})", groupOffset, style), e);
                }
            }

            // apply group total style
            if (groupOffset.TotalRange != null)
            {
                try
                {
                    style = Host.GetGroupTotalStyle(level);

                    if (style != null)
                    {
                        // The total format is applied only when a total style exists and a format
                        // was captured from an old table.
                        groupOffset.TotalRange.Style = style;
                        
                        if (format != null)
                        {
                            format.ApplyTotalFormat(query, groupOffset.TotalRange);
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Unexpected exception while applying group total style '{0}' ({1})", groupOffset, style), e);
                }
            }

            // In tabular layout, formulas are written after the styles.
            this.InsertGroupTotals(groupOffset);

            if (isGroupRows && groupOffset.GroupBody != null)
            {
                groupOffset.GroupBody.GroupRows();
            }

            foreach (var childGroupOffset in groupOffset.Groups)
            {
                this.PostProcessGroup(childGroupOffset, isGroupRows, format, query, level + 1);
            }
        }

        /// <summary>
        /// Collects references to group cells in row for group context
        /// </summary>
        /// <param name="groupOffset">Group to collect</param>
        private void CollectGroupCellReferences(IReportRange reportRange, GroupOffset groupOffset)
        {
            // Offsets are row indices relative to reportRange, and a negative value means the part
            // is absent.
            if (groupOffset.HeaderOffset >= 0)
            {
                try
                {
                    IReportRange groupHeaderRange = reportRange.OffsetResize(rowIndex: groupOffset.HeaderOffset, rowCount: 1);
                    groupOffset.HeaderRange = groupHeaderRange;
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Unexpected exception while collecting header range for group '{0}' ", groupOffset), e);
                }
            }

            if (groupOffset.GroupEndOffset >= 0)
            {
                try
                {
                    // The body starts after the header and runs to GroupEndOffset inclusive.
                    // Header 4 and end 9 give 5 rows starting at row 5. A group with no header
                    // (offset -1) starts at row 0 with GroupEndOffset + 1 rows.
                    IReportRange groupBodyRange = reportRange.OffsetResize(groupOffset.HeaderOffset + 1, null, groupOffset.GroupEndOffset - groupOffset.HeaderOffset, null);
                    groupOffset.GroupBody = groupBodyRange;
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Unexpected exception while collecting group range '{0}' ", groupOffset), e);
                }
            }

            if (groupOffset.TotalOffset >= 0)
            {
                try
                {
                    IReportRange groupTotalRange = reportRange.OffsetResize(rowIndex: groupOffset.TotalOffset, rowCount: 1);
                    groupOffset.TotalRange = groupTotalRange;
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Unexpected exception while collecting total range for group '{0}' ", groupOffset), e);
                }
            }

            foreach (var childGroupOffset in groupOffset.Groups)
            {
                this.CollectGroupCellReferences(reportRange, childGroupOffset);
            }
        }

        /// <summary>
        /// Any presentation that is not a report, such as a chart, always counts as interactive.
        /// </summary>
        private static bool GetIsInteractiveTable(ClientQuery query)
        {
            return !(query.Presentation is ReportPresentationBase) || query.Report.Style.IsInteractive;
        }

        private static string GetListObjectName(string reportId, int i)
        {
            // The suffix is 1-based, so index 0 of report "Sales" gives "Sales_Table_1".
            return string.Format("{0}_Table_{1}", reportId, i + 1);
        }

        /// <summary>
        /// This copies takeCount rows starting at row skipCount, at full width. A request past the
        /// last row throws.
        /// </summary>
        public static object[,] SkipRows(object[,] list, int skipCount, int takeCount)
        {
            object[,] first = new object[takeCount, list.GetLength(1)];

            for (int r = 0; r < takeCount; r++)
                for (int c = 0; c < list.GetLength(1); c++)
                {
                    int row = skipCount + r;
                    first[r, c] = list[row, c];
                }

            return first;
        }

        /// <summary>
        /// This copies the first count rows at full width.
        /// </summary>
        public static object[,] TakeRows(object[,] list, int count)
        {
            object[,] first = new object[count, list.GetLength(1)];

            for (int r = 0; r < count; r++)
                for (int c = 0; c < list.GetLength(1); c++)
                    first[r, c] = list[r, c];

            return first;
        }

        /// <summary>
        /// The item is yielded first, and the list is enumerated lazily only after it.
        /// </summary>
        public static IEnumerable<object[]> Prepend(IEnumerable<object[]> list, object[] item)
        {
            yield return item;
            foreach (var row in list) yield return row;
        }

        /// <summary>
        /// The width is that of the longest row. Every row must be that long, since a shorter one
        /// throws, and an empty list makes Max throw.
        /// </summary>
        public static object[,] To2DArray(IList<object[]> list)
        {
            // determine the dimension of our inner array
            int columnCount = list.Max(c => c.Length);

            // create an array of with an outer dimension of list.Count and inner being our jagged amount.
            var box = new object[list.Count, columnCount];

            int i;

            for (i = 0; i < list.Count; i++)
            {
                for (int j = 0; j < columnCount; j++)
                {
                    box[i, j] = list[i][j];
                }
            }

            return box;
        }        
        #endregion
    }
}
