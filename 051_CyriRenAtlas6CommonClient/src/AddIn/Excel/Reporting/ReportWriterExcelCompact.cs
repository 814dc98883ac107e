/*
 * Lays out a pivot report in a compact Excel form. It is the callback target of a
 * ReportTreeWalker, which WriteReport starts. All side columns are folded into one first column,
 * followed by one column per cross or value column and then the total columns. Every Write
 * callback appends an object array of that width to Rows, while GroupStack and GroupDataKeys track
 * the nesting and record row offsets into GroupOffset objects. WriteStartReport must run first
 * because it builds the column maps, formatters and hyperlink flags that later calls index into.
 * WriteEndReport pops the table start that it pushed, and GetData copies the rows into a
 * two-dimensional array.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Report;
using CyriRen.Atlas6.Common.PCL.Report.Presentation;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
    public class ReportWriterExcelCompact : ReportWriterExcelBase
    {
        private ReportTreeWalker _walker;
        /// <summary>
        /// Maps each output column definition to its position in OutputColumns. This lets each
        /// compact column find the values of its underlying columns in a row from the walker.
        /// </summary>
        private Dictionary<ColumnDefinition, int> _outputColumnIndexLookup;
        /// <summary>
        /// These flags follow OutputColumns index by index, as OutputColumnFormatters does.
        /// </summary>
        private readonly List<bool> OutputColumnHyperlinks = new List<bool>();
        private readonly List<CompactReportColumn> _compactOutputColumns = new List<CompactReportColumn>();
        private readonly List<object[]> _rows = new List<object[]>();
        public readonly List<int> TableTotalRowIndices = new List<int>();
        private readonly Stack<int> TableStartIndicesStack = new Stack<int>();
        private readonly List<Formatter> OutputColumnFormatters = new List<Formatter>();
        private readonly Stack<string> GroupDataKeys = new Stack<string>();
        /// <summary>
        /// The constructor pushes RootGroup, so top-level groups are attached to it as children.
        /// </summary>
        private readonly Stack<GroupOffset> GroupStack = new Stack<GroupOffset>();

        public ReportWriterExcelCompact()
        {
            RootGroup = new GroupOffset();
            GroupStack.Push(RootGroup);
        }

        protected override void WriteReport(ReportBuilder reportBuilder)
        {
            ReportBuilder = reportBuilder;

            _walker = new ReportTreeWalker();
            _walker.WalkTree(reportBuilder, this);
        }

        private List<object[]> Rows
        {
            get { return _rows; }
        }

        public override void WriteStartReport(List<ColumnDefinition> outputColumns)
        {
            Rows.Clear();
            OutputColumns = outputColumns;

            var reportColumns = new List<ReportColumnDefinition>();
            var matrixColumns = new List<CompactReportColumn>();
            var matrixTotalColumns = new List<CompactReportColumn>();

            var report = ClientQuery;
            var pivotPresentation = report.Presentation as PivotPresentation;
            if (pivotPresentation == null)
            {
                // Only pivot presentations are accepted. Any other presentation throws before any
                // header is written.
                throw new NotSupportedException("Compact report format only supports matrix reports. " + report.Presentation.GetType().Name);
            }
            var isMultipleValueColumns = pivotPresentation.ValueColumns.Count > 1;

            // Separate columns by type
            foreach (var column in OutputColumns)
            {
                if (column is ReportColumnDefinition)
                {
                    var reportColumn = column.OutputColumn;
                    // Value columns get their own compact column. Every other report column goes
                    // into the shared first column.
                    if (pivotPresentation.ValueColumns.Contains(reportColumn))
                    {
                        // When there is more than one value column, each compact header carries
                        // its value label.
                        matrixColumns.Add(new CompactReportColumn(new[] { column }) { IsIncludeValueColumnLabelInHeader = isMultipleValueColumns });
                    }
                    else
                    {
                        reportColumns.Add((ReportColumnDefinition)column);
                    }
                }
                else if (column is MatrixCrossColumnDefinition)
                {
                    matrixColumns.Add(new CompactReportColumn(new[] { column }) { IsIncludeValueColumnLabelInHeader = isMultipleValueColumns });
                }
                else if (column is MatrixTotalColumnDefinition)
                {
                    matrixTotalColumns.Add(new CompactReportColumn(new[] { column }) { IsIncludeValueColumnLabelInHeader = isMultipleValueColumns });
                }
                else
                {
                    throw new NotSupportedException("Unknown column type: " + column.GetType());
                }
            }

            // Create single column for all report columns
            var reportCompactOutputColumn = new CompactReportColumn(reportColumns) { IsIncludeValueColumnLabelInHeader = isMultipleValueColumns };

            // For example, outputs Region, Product, crossA, crossB and total give four compact
            // columns: Region plus Product, crossA, crossB and total. With no side column, nothing
            // can hold the labels, so this throws.
            if (!reportCompactOutputColumn.Columns.Any())
            {
                throw new Exception("Must have at least 1 side column");
            }

            // Report columns, then matrix columns, then matrix total columns
            CompactOutputColumns.Clear();
            CompactOutputColumns.AddRange(new[] { reportCompactOutputColumn }.Concat(matrixColumns).Concat(matrixTotalColumns));

            // ToDictionary throws on a duplicate key, so OutputColumns must not contain the same
            // definition twice.
            _outputColumnIndexLookup = OutputColumns.ToDictionary(col => col, col => OutputColumns.IndexOf(col));

            OutputColumnFormatters.Clear();
            OutputColumnHyperlinks.Clear();
            foreach (ColumnDefinition col in OutputColumns)
            {
                Formatter formatter = GetColumnFormatter(col.OutputColumn);
                OutputColumnFormatters.Add(formatter);
                OutputColumnHyperlinks.Add(FormulaConstants.IsHyperlinkFormatColumn(col.OutputColumn.Column));
            }

            foreach (var outputColumn in CompactOutputColumns)
            {
                outputColumn.OutputColumnIndices = new List<int>();
                foreach (var reportMatrixColumnDefinition in outputColumn.Columns)
                {
                    int index = _outputColumnIndexLookup[reportMatrixColumnDefinition];
                    outputColumn.OutputColumnIndices.Add(index);
                    outputColumn.HyperlinkOutputColumnIndex = OutputColumnHyperlinks[index] ? index : -1;
                }
            }

            // Header
            TableStartIndicesStack.Push(Rows.Count);
            // The header row goes at the row index pushed just above, which becomes the table's
            // StartRow in WriteEndReport.
            var headers = ReportWriterHelper.EnsureUniqueHeaders(CompactOutputColumns.Select(col => col.GetHeaderLabel()));
            NewRow(headers.Cast<object>().ToArray());
        }

        private static Formatter GetColumnFormatter(ReportColumn reportColumn)
        {
            return ExcelDefaultFormats.FormatDataCompactReport(reportColumn);
        }

        public override void WriteEndReport()
        {
            // The table spans from the header row to the last row written. It has one
            // Aggregation.None entry per output column, so no Excel totals row is added.
            var offset = new ListObjectOffset
                {
                    StartRow = TableStartIndicesStack.Pop(),
                    EndRow = (Rows.Count - 1),
                    Totals = OutputColumns.Select(_ => Aggregation.None).ToList(),
                    TotalLabel = string.Empty,
                    IsShowHeaders = ClientQuery.Report.Style.IsShowColumnHeadings
                };
            ListObjectOffsets.Add(offset);
        }

        private void NewRow(params object[] item)
        {
            // Pad the right with empty cells
            var compactItem = new object[CompactOutputColumns.Count];
            for (int i = 0; i < item.Length; i++)
            {
                compactItem[i] = item[i];
            }
            Rows.Add(compactItem);
        }

        public override void WriteReportTitle(string title)
        {
            NewRow(title);
        }

        private ReportBuilder ReportBuilder { get; set; }

        private List<CompactReportColumn> CompactOutputColumns
        {
            get { return _compactOutputColumns; }
        }

        public override void WriteStartGroup(ReportGroup reportGroup)
        {
            var group = new GroupOffset();

            // Child groups
            if (GroupStack.Any())
            {
                var parentGroup = GroupStack.Peek();
                parentGroup.Groups.Add(group);
                group.ParentGroup = parentGroup;
            }

            GroupStack.Push(group);
        }

        public override void WriteGroupHeader(ReportGroup reportGroup, object[] headerRow, int groupIndex)
        {
            // Parse the value of the row into the settings of the header column
            var formattedHeaderValues = new object[headerRow.Length];
            for (int i = 0; i < reportGroup.HeaderColumns.Count; i++)
            {
                ReportColumn headerColumn = reportGroup.HeaderColumns[i];

                object value = headerRow[i];
                formattedHeaderValues[i] = FormatHeaderValue(headerColumn, value);
            }

            GroupOffset group = GroupStack.Peek();
            // The header offset is the index of the row about to be added.
            group.HeaderOffset = Rows.Count;

            var groupHeaderLabels = string.Join(GroupHeadersJoinSeparator, formattedHeaderValues);
            group.Label = groupHeaderLabels;

            // A leading apostrophe makes Excel keep the label as text. It is added only when one
            // is not already there.
            var headerValue = (groupHeaderLabels.StartsWith("'") ? groupHeaderLabels : "'" + groupHeaderLabels);

            NewRow(headerValue);
            // The key joins the non-null header values with underscores, so East, null, Retail
            // gives East_Retail. WriteEndGroup pops it again, so every group needs a header before
            // it ends.
            GroupDataKeys.Push(BuildGroupKey(headerRow));
        }

        private object FormatValue(Formatter formatter, Object value)
        {
            return formatter.GetValue(value);
        }

        private string BuildGroupKey(object[] headerRow)
        {
            return string.Join("_", headerRow.Where(item => item != null));
        }


        public override void WriteGroupTotal(ReportGroup reportGroup, object[] headerRow, object[] grouptotal, int groupNestedIndex)
        {
            if (IsWritingError)
                return;

            GroupOffset group = GroupStack.Peek();
            group.TotalOffset = Rows.Count;

            string groupLabel = group.Label;
            // Set labels
            if (grouptotal.Length > 0)
                grouptotal[0] = string.Format(GroupTotalLabelTotalValueFormat, groupLabel, grouptotal[0]);

            // Re-assemble the row
            var data = new object[CompactOutputColumns.Count];
            for (int i = 0; i < CompactOutputColumns.Count; i++)
            {
                var column = CompactOutputColumns[i];
                data[i] = column.GetCellValue(grouptotal);
            }

            NewRow(data);
        }

        public override void WriteEndGroup(ReportGroup reportGroup)
        {
            GroupDataKeys.Pop();
            // The end offset is the index of the blank spacer row added next.
            GroupStack.Pop().GroupEndOffset = Rows.Count;

            // Empty space
            NewRow();
        }

        public override void WriteStartTable()
        {
            // Ignore, only want to generate once
        }

        public override void WriteTableColumnHeaders(List<ColumnDefinition> columnHeaders)
        {
            // Ignore, only want to generate once
        }

        public override void WriteEndTable()
        {
            // Ignore, only want to generate once
        }

        public override void WriteDataRow(object[] row)
        {
            // While an error is being written, the row is added raw and skips formatting and
            // compaction.
            if (!IsWritingError)
            {
                var rowHyperlinks = new List<string>();
                var rowWithoutHyperlinks = new object[row.Length];
                // Scan data for hyperlinks
                for (int colIndex = 0; colIndex < row.Length; colIndex++)
                {
                    var hyperlink = string.Empty;
                    object cell = row[colIndex];
                    // Hyperlink columns are split into URL and label, and only the label reaches
                    // the cell. Other columns go through their formatter instead.
                    if (OutputColumnHyperlinks[colIndex])
                    {
                        var data = FormulaConstants.MatchHyperlink((cell ?? "").ToString());
                        if (!data.IsEmpty)
                        {
                            hyperlink = data.Url;
                            cell = data.Label;
                        }
                    }
                    else
                    {
                        var formatter = OutputColumnFormatters[colIndex];
                        cell = FormatValue(formatter, row[colIndex]);
                    }
                    rowHyperlinks.Add(hyperlink);
                    rowWithoutHyperlinks[colIndex] = cell;
                }

                // Re-assemble the row
                var compactRow = new object[CompactOutputColumns.Count];
                for (int i = 0; i < CompactOutputColumns.Count; i++)
                {
                    var column = CompactOutputColumns[i];
                    var cell = column.GetCellValue(rowWithoutHyperlinks);
                    // The URL comes from the output column the compact column records. It is
                    // reattached only when that column held a link in this row.
                    if (column.HasHyperlink)
                    {
                        var hyperlink = rowHyperlinks[column.HyperlinkOutputColumnIndex];
                        if (!string.IsNullOrEmpty(hyperlink))
                        {
                            cell = FormulaConstants.GenerateHyperlinkData(cell, hyperlink);
                        }
                    }
                    compactRow[i] = cell;
                }

                NewRow(compactRow);
            }
            else
                NewRow(row);
        }

        public override void WriteTableTotals(object[] totals)
        {
            if (IsWritingError)
                return;

            // When a group is on the stack, the total label is built from the top group's label.
            // Otherwise the plain table total label is used.
            var parentGroup = GroupStack.Any() ? GroupStack.Peek() : null;
            var totalLabel = parentGroup != null
                // In grouping situation, append group label to the total label
                ? string.Format(GroupTotalLabelFormat, parentGroup.Label)
                : TableTotalLabel;

            // Re-assemble the row
            var data = new object[CompactOutputColumns.Count];
            for (int i = 0; i < CompactOutputColumns.Count; i++)
            {
                var column = CompactOutputColumns[i];
                data[i] = column.GetCellValue(totals);
            }

            // Set label (do this after the values are assembled)
            data[0] = totalLabel;

            // The row index is recorded before the row is added, so it points at this totals row.
            TableTotalRowIndices.Add(Rows.Count);
            NewRow(data);
        }

        public override void WriteGrandTotal(ReportGroup reportGroup, object[] totals)
        {
            if (IsWritingError)
                return;

            // Label
            if (totals.Any())
                totals[0] = string.Format(GrandTotalLabelFormat, totals[0]);

            // The grand total offset is the index of the row added below.
            RootGroup.TotalOffset = Rows.Count;
            // Re-assemble the row
            var data = new object[CompactOutputColumns.Count];
            for (int i = 0; i < CompactOutputColumns.Count; i++)
            {
                var column = CompactOutputColumns[i];
                data[i] = column.GetCellValue(totals);
            }

            NewRow(data);
        }

        public override void WriteNoData()
        {
            // Empty strings fill the row rather than nulls, and the first cell carries the no-data
            // label.
            var row = Enumerable.Repeat(string.Empty, CompactOutputColumns.Count).ToArray();
            row[0] = NoDataLabel;
            NewRow(row);
        }

        public override object[,] GetData()
        {
            try
            {
                var rowCount = Rows.Count;
                var data = new object[rowCount, CompactOutputColumns.Count];
                // Process each row/column
                for (int r = 0; r < rowCount; r++)
                {
                    var row = Rows[r];
                    // A row shorter than the column count leaves nulls in the remaining cells.
                    for (int c = 0; c < row.Length; c++)
                    {
                        data[r, c] = row[c];
                    }
                }

                return data;
            }
            catch (OutOfMemoryException outOfMemoryException)
            {
                var allocationSize = string.Format("{0}, {1}", Rows.Count, CompactOutputColumns.Count);
                // This rethrows with the block size, rows then columns, so for example "(120000,
                // 15)".
                throw new OutOfMemoryException(string.Format("Failed to allocate report block ({0}). Out of memory.", allocationSize), outOfMemoryException);
            }
        }

        public List<bool> GetHyperlinkForCompactColumns()
        {
            return CompactOutputColumns.Select(c => c.HasHyperlink).ToList();
        }

        public static object FormatHeaderValue(ReportColumn reportColumn, object data)
        {
            // Null and empty header values get visible placeholders. Hyperlink columns show only
            // their label, and other columns use the same formatter as data cells.
            if (data == null)
                return "(null)";
            if (object.Equals(data, string.Empty))
                return "(blank)";

            if (FormulaConstants.IsHyperlinkFormatColumn(reportColumn.Column))
            {
                return FormulaConstants.GetHyperlinkLabel(data.ToString());
            }
            else
            {
                var formatter = GetColumnFormatter(reportColumn);
                return formatter.GetValue(data);
            }
        }
    }
}
