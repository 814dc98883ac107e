/*
 * Buffers a report in memory as rows of cells for Excel, driven by a ReportTreeWalker that calls
 * the Write* overrides as it visits the report. WriteStartReport must run first: it fixes the
 * output columns and builds one formatter and one hyperlink flag per column, which every later row
 * relies on. Each row is an object array of the column count; alongside the rows the writer
 * records row indices by RowType, a tree of GroupOffset entries with header, total and end rows,
 * and a ListObjectOffset per table, using stacks to match start and end calls. GetData then copies
 * the rows into a two-dimensional array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.Report;
using CyriRen.Atlas6.Common.PCL.Report.Presentation;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
    public class ReportWriterExcel : ReportWriterExcelBase
    {
        private ReportTreeWalker _walker;
        private Dictionary<RowType, List<int>> _rowStyles = new Dictionary<RowType, List<int>>();
        private readonly List<object[]> _rows = new List<object[]>();
        /// <summary>
        /// Holds the row index at which each open table began, so nested tables pair their start
        /// and end calls.
        /// </summary>
        private readonly Stack<int> _tableStartIndicesStack = new Stack<int>();
        private List<Formatter> OutputColumnFormatters { get; } = new List<Formatter>();
        private readonly Stack<string> _groupDataKeys = new Stack<string>();

        public List<bool> ColumnHyperLinkBitFlags = new List<bool>();

        /// <summary>
        /// RootGroup stays at the bottom of this stack, so top-level groups become its children.
        /// </summary>
        private Stack<GroupOffset> GroupStack = new Stack<GroupOffset>();

        /// <summary>
        /// Defaults to the VSTO formats with header prefixing on; it can be replaced before the
        /// report is written.
        /// </summary>
        public FormatterProvider FormatterProvider { get; set; } = new FormatterProvider(ExcelDefaultFormats.FormatDataVSTO, mustPrefixHeaderText: true);

        public ReportWriterExcel()
        {
            RootGroup = new GroupOffset();
            // Seeds three row types; SetType adds any other type the first time it is used.
            RowStyles.Clear();
            RowStyles.Add(RowType.ReportTitle, new List<int>());
            RowStyles.Add(RowType.TableColumnHeader, new List<int>());
            RowStyles.Add(RowType.GrandTotal, new List<int>());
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
            // Clears rows and the formatter and hyperlink lists, so a second call on the same
            // instance starts them again at the column count.
            Rows.Clear();
            OutputColumnFormatters.Clear();
            ColumnHyperLinkBitFlags.Clear();
            OutputColumns = outputColumns;

            for (var i = 0; i < OutputColumns.Count; i++)
            {
                var reportColumn = OutputColumns[i].OutputColumn;
                // Formatter and hyperlink flag lists stay index-aligned with OutputColumns, and
                // WriteDataRow reads them by column position.
                var formatter = GetColumnFormatter(reportColumn, FormatterType.OutputColumn);
                OutputColumnFormatters.Add(formatter);
            
                var formatColumn = reportColumn.Column as FormatColumn;
                var isHyperlinkColumn = false;

                if (formatColumn != null)
                {
                    isHyperlinkColumn = FormulaConstants.IsHyperlink(formatColumn.Formula);
                }

                ColumnHyperLinkBitFlags.Add(isHyperlinkColumn);
            }
        }

        private Formatter GetColumnFormatter(ReportColumn reportColumn, FormatterType type)
        {
            return FormatterProvider.GetFormatter(reportColumn, type);
        }

        public override void WriteEndReport()
        {
           
        }

        private void NewRow(params object[] item)
        {
            // Rows always have the full column count; missing trailing cells stay null, and an
            // item longer than the column count throws IndexOutOfRangeException.
            var outcolumns = new object[OutputColumns.Count];
            for (var i = 0; i < item.Length; i++)
            {
                outcolumns[i] = item[i];
            }
            Rows.Add(outcolumns);
        }

        private void SetType(RowType type)
        {
            if (!RowStyles.ContainsKey(type))
                RowStyles.Add(type, new List<int>());

            // Records Rows.Count before the row is added, so SetType must be called just before
            // NewRow to tag the right row index.
            RowStyles[type].Add(Rows.Count);
        }

        public override void WriteReportTitle(string title)
        {
            SetType(RowType.ReportTitle);
            NewRow(title);
        }

        private ReportBuilder ReportBuilder { get; set; }

        public override void WriteStartGroup(ReportGroup reportGroup)
        {
            // New group, push a new offset tracker
            var groupOffset = new GroupOffset();

            // If the group stack already has groups on it, then that becomes this group's parent
            if (GroupStack.Any())
            {
                // Get the parent group offset
                var parentGroupOffset = GroupStack.Peek();

                // Add this group to the parent group offset
                parentGroupOffset.Groups.Add(groupOffset);

                // Set parent group on the new group offset
                groupOffset.ParentGroup = parentGroupOffset;
            }

            GroupStack.Push(groupOffset);
        }

        public override void WriteGroupHeader(ReportGroup reportGroup, object[] headerRow, int groupIndex)
        {
            // The loop runs over HeaderColumns, so headerRow must have at least that many entries;
            // extra slots stay null and join as empty text.
            var data = new object[headerRow.Length];

            for (var i = 0; i < reportGroup.HeaderColumns.Count; i++)
            {
                var column = reportGroup.HeaderColumns[i];
                var rowData = headerRow[i];
                data[i] = FormatHeaderValue(column, rowData, FormatterType.GroupHeader);
            }

            // Remember location of group header
            var currentGroupOffset = GroupStack.Peek();
            currentGroupOffset.HeaderOffset = this.Rows.Count;

            // Header values "EU" and "Bonds" join to the single label "EU - Bonds", which is
            // written into the first cell only.
            var groupLabel = string.Join(GroupHeadersJoinSeparator, data);
            currentGroupOffset.Label = groupLabel;

            NewRow(PrefixString(groupLabel));
            // Pushed here and popped in WriteEndGroup, so the top key always belongs to the
            // innermost open group.
            GroupDataKeys.Push(BuildGroupKey(headerRow));
        }

        private object PrefixString(object value)
        {
            // Prefix with ' otherwise strings such as "001 - Instrument" will become 01 - Instrument, with the overall value being a number in excel
            var stringValue = value as string;

            // Only strings are prefixed, only when the provider asks for it, and never twice.
            if (stringValue != null && FormatterProvider.MustPrefixHeaderText && !stringValue.StartsWith("'"))
            {
                value = "'" + stringValue;
            }

            return value;
        }

        private object FormatHeaderValue(ReportColumn column, object data, FormatterType formatterType)
        {
            if (data == null)
            {
                // Null and empty header values get visible placeholders so the group label is
                // never blank.
                return "(null)";
            }

            if (object.Equals(data, string.Empty))
            {
                return "(blank)";
            }

            // Hyperlink columns show their label text rather than the formula.
            if (FormulaConstants.IsHyperlinkFormatColumn(column.Column))
            {
                return FormulaConstants.GetHyperlinkLabel(data.ToString());
            }

            return GetColumnFormatter(column, formatterType).GetValue(data);
        }

        private object FormatTableColumnHeaderValue(ReportColumn column, object data)
        {
            // Table headers are formatted and then prefixed per cell, whereas group headers are
            // prefixed once after joining.
            return PrefixString(FormatHeaderValue(column, data, FormatterType.TableHeader));
        }

        private string BuildGroupKey(object[] headerRow)
        {
            // Null entries are dropped, so {"EU", null, 3} gives the key "EU_3".
            return string.Join("_", headerRow.Where(item => item != null));
        }

        public override void WriteGroupTotal(ReportGroup reportGroup, object[] headerRow, object[] grouptotal, int groupNestedIndex)
        {
            var groupOffset = GroupStack.Peek();
            // Taken before NewRow, so the offset is the index of the total row itself.
            groupOffset.TotalOffset = Rows.Count;

            var groupLabel = groupOffset.Label;
            var totalLabel = string.Format(GroupTotalLabelFormat, groupLabel);

            if (grouptotal.Length > 0)
            {
                // Overwrites the caller's array: with label "EU" and a first total of 100 the cell
                // becomes "EU Total 100".
                grouptotal[0] = string.Format(GroupTotalLabelTotalValueFormat, totalLabel, grouptotal[0]);
            }

            // Populate aggregations
            PopulateGroupTotalAggregations(reportGroup, groupOffset);

            NewRow(grouptotal);
        }

        private void PopulateGroupTotalAggregations(ReportGroup reportGroup, GroupOffset groupOffset)
        {
            // Get dictionary of column to column total for quick lookup
            var columnTotalDictionary = reportGroup.ColumnTotals.ToDictionary(column => column.Column);

            // Go through each output column and add the aggregation if the column is totalled
            foreach (var outputColumn in OutputColumns)
            {
                var columnTotal = columnTotalDictionary[outputColumn.OutputColumn];
                // -1 marks a column without a total; WriteEndTable tests for the same marker.
                var aggregation = (Aggregation)(-1);
                if (columnTotal.IsShowTotal)
                {
                    aggregation = outputColumn.OutputColumn.TotalAggregation;
                }
                // One entry per output column, in column order, so positions match the sheet
                // columns.
                groupOffset.TotalAggregations.Add(aggregation);
            }
        }

        public override void WriteEndGroup(ReportGroup reportGroup)
        {   
            // Each group must have written its header first, since popping an empty stack throws
            // InvalidOperationException.
            GroupDataKeys.Pop();

            var groupOffset = GroupStack.Pop();
            // The end offset is the index of the blank spacer row added next.
            groupOffset.GroupEndOffset = Rows.Count;
            
            // Add line space after group
            SetType(RowType.GroupTotal);
            // The spacer row after a group is the row tagged as GroupTotal.
            NewRow();
        }

        public override void WriteStartTable()
        {
            // The start index is the next row to be written, usually this table's column header
            // row.
            _tableStartIndicesStack.Push(Rows.Count);
        }

        public override void WriteTableColumnHeaders(List<ColumnDefinition> columnHeaders)
        {
            SetType(RowType.TableColumnHeader);
            var headers = ReportWriterHelper.EnsureUniqueHeaders(GenerateColumnHeaders(columnHeaders, ReportBuilder, FormatTableColumnHeaderValue));
            NewRow(headers.Cast<object>().ToArray());
        }

        public override void WriteEndTable()
        {
            // Falls back to "Total" only when no group is open; otherwise the innermost open
            // group's label gives "<label> Total".
            var totalLabel = TableTotalLabel;

            GroupOffset groupOffset = null;
            if (GroupStack.Any())
            {
                groupOffset = GroupStack.Peek();
                var groupLabel = groupOffset.Label;
                totalLabel = string.Format(GroupTotalLabelFormat, groupLabel);
            }

            // Create a new section object to signify the start and end of this block of data
            var listObjectOffset = new ListObjectOffset()
                                   {
                                       StartRow = _tableStartIndicesStack.Pop(),
                                       EndRow = Rows.Count - 1,
                                       Totals = OutputColumns.Select(c => c.OutputColumn.TotalAggregation).ToList(),
                                       TotalLabel = totalLabel,
                                       IsShowHeaders = ClientQuery.Report.Style.IsShowColumnHeadings,
                                   };
            // Push into list of sections
            ListObjectOffsets.Add(listObjectOffset);

            // Links the table to its group so later layout code can find the block from the group.
            if (groupOffset != null)
            {
                // Record this list object on the group
                groupOffset.ListObject = listObjectOffset;
            }

            // Add a spacer row if group has no parent (ie. not within another group).
            if (groupOffset?.ParentGroup == null)
            {
                // If there are any totals on the subtable
                if(listObjectOffset.Totals.Any(total => total != (Aggregation) (-1)))
                {
                    // Only tables outside any nested group get a spacer, and only when some column
                    // has an aggregation other than the -1 marker.
                    NewRow();
                }
            }
        }

        public override void WriteDataRow(object[] row)
        {
            var outcrow = new object[row.Length];
            for (var i = 0; i < row.Length; i++)
            {
                // Row length must not exceed the column count set in WriteStartReport, or these
                // list lookups throw.
                var isHyperLinkColumn = ColumnHyperLinkBitFlags[i];
                var formatter = OutputColumnFormatters[i];

                var obj = row[i];
                // Hyperlink cells skip formatting so their formula text reaches Excel unchanged.
                if (!isHyperLinkColumn)
                {
                    obj = formatter.GetValue(obj);
                }

                outcrow[i] = obj;
            }

            NewRow(outcrow);
        }

        /// <summary>
        /// Adds no row; total rows come only from WriteGroupTotal and WriteGrandTotal.
        /// </summary>
        public override void WriteTableTotals(object[] totals)
        {
        }

        public override void WriteGrandTotal(ReportGroup reportGroup, object[] totals)
        {
            SetType(RowType.GrandTotal);
            if (totals.Any())
            {
                // A first total of 500 becomes "Grand total 500"; an empty array is left as it is.
                totals[0] = string.Format(GrandTotalLabelFormat, totals[0]);
            }
            // Set before NewRow, so it is the grand total row's index.
            RootGroup.TotalOffset = Rows.Count;

            // Populate aggregations
            PopulateReportTotalAggregations(reportGroup, RootGroup);

            NewRow(totals);
        }
     
        private void PopulateReportTotalAggregations(ReportGroup reportGroup, GroupOffset groupOffset)
        {
            // Get dictionary of column to column total for quick lookup
            var columnTotalDictionary = reportGroup.ColumnTotals.ToDictionary(column => column.Column);

            // Go through each output column and add the aggregation if the column is totalled
            foreach (var outputColumn in OutputColumns)
            {
                var columnTotal = columnTotalDictionary[outputColumn.OutputColumn];
                var aggregation = (Aggregation)(-1);
                // The grand total uses the column's ShowGrandTotal flag instead of IsShowTotal,
                // and the entries go to RootGroup.
                if (columnTotal.Column.ShowGrandTotal)
                {
                    aggregation = outputColumn.OutputColumn.TotalAggregation;
                }
                RootGroup.TotalAggregations.Add(aggregation);
            }
        }

        public override void WriteNoData()
        {
            // All cells are empty strings except the first, so at least one output column is
            // needed.
            var noDataLabel = Enumerable.Repeat(string.Empty, OutputColumns.Count).ToArray();
            noDataLabel[0] = NoDataLabel;
            NewRow(noDataLabel);
        }

        public override object[,] GetData()
        {
            try
            {
                var rowCount = Rows.Count;
                var columnCount = OutputColumns.Count;

                // Rows made by NewRow hold exactly the column count, so each cell lands in the
                // matching sheet column.
                var data = new object[rowCount, columnCount];
                for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
                {
                    var row = Rows[rowIndex];
                    for (var columnIndex = 0; columnIndex < row.Length; columnIndex++)
                    {
                        var val = row[columnIndex];
                        data[rowIndex, columnIndex] = val;
                    }
                }

                return data;
            }
            catch (OutOfMemoryException e)
            {
                // Rethrows with the block size, e.g. "Failed to allocate report block (200000,
                // 50). Out of memory.", keeping the original as the inner exception.
                var dataSize = $"{Rows.Count}, {OutputColumns.Count}";
                throw new OutOfMemoryException(string.Format("Failed to allocate report block ({0}). Out of memory.", dataSize), e);
            }
        }
       
        /// <summary>
        /// Maps each row type to the indices of rows written with that type; the setter lets
        /// callers supply their own map.
        /// </summary>
        public Dictionary<RowType, List<int>> RowStyles
        {
            get
            {
                return _rowStyles;
            }
            set
            {
                _rowStyles = value;
            }
        }

        public Stack<string> GroupDataKeys
        {
            get { return _groupDataKeys; }
        }

    }
}
