/*
 * Renders a report by walking the builder's node tree depth first and sending each piece, in
 * order, to a ReportWriterBase. WalkTree, or either WriteError overload, must run first. It stores
 * the writer, builder, query and ReportType strategy, and fixes OutputColumns, which every later
 * step indexes by position. With group-by columns, nested groups are written with headers, their
 * own tables and optional group and grand totals; without them, a single table is written. Row
 * cells are filled recursively: column-node subtrees are handled for cross tabs, and leaf rows are
 * handed back to the ReportType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.Report.Presentation
{

    public class ReportTreeWalker
    {
        public ReportTreeWalker()
        {
            IsShowAllColumns = false;
        }
        /// <summary>
        /// Reads through ReportType and Query, so it works only after WalkTree or WriteError has
        /// set both.
        /// </summary>
        public bool ShowReportTitle
        {
            get { return this.ReportType.GetReport(this.Query).Style.ShowReportTitle; }
        }

        public ReportBuilder Builder { get; private set; }

        /// <summary>
        /// Fetched anew from the report on each access. BuildGroupHeader relies on its order, one
        /// entry per nesting level.
        /// </summary>
        public List<ReportGroup> ReportGroups
        {
            get { return this.ReportType.GetReport(this.Query).Groups; }
        }

        /// <summary>
        /// This is the list of output columns that are rendered in the table/cross tab 
        /// An output column can represent a single column 
        /// but can also represent a group of two or more columns (top column group)
        /// </summary>
        public List<ColumnDefinition> OutputColumns { get; private set; }

        /// <summary>
        /// When true, ListReportType also includes columns whose IsVisible is false. The error
        /// output paths ignore this flag.
        /// </summary>
        public bool IsShowAllColumns { get; set; }

        private bool _isBuildTopColumns = true;
        public bool IsBuildTopColumns
        {
            get { return _isBuildTopColumns; }
            set { _isBuildTopColumns = value; }
        }

        public int GetNumOutputColumns()
        {
            return OutputColumns.Count;
        }

        public ReportWriterBase Writer { get; set; }

        /// <summary>
        /// Starts the process of building the report
        /// Builds the rows and groups by walking down the tree depth first
        /// </summary>

        public void WalkTree(ReportBuilder builder, ReportWriterBase writer)
        {
            // Query must be set before BuildOutputColumns runs and before ShowReportTitle or
            // ReportGroups are read, because all of them resolve the report through it.
            Writer = writer;
            Builder = builder;
            Query = Builder.ClientQuery;
            OutputColumns = new List<ColumnDefinition>();
            // The strategy is chosen again on each walk from the query's presentation type.
            ReportType = ReportType.Create(Builder.ClientQuery);
            List<ColumnDefinition> outputColumns;
            List<ColumnGroup> columnGroupHeaders;
            ReportType.BuildOutputColumns(this, out outputColumns, out columnGroupHeaders);
            // BuildOutputColumns fills a local list, which is copied into the fresh OutputColumns
            // so that nothing from an earlier walk remains.
            OutputColumns.AddRange(outputColumns);
            ColumnGroupHeaders = columnGroupHeaders;
            BuildReport();
        }

        public ClientQuery Query {get; set;}

        private void BuildReport()
        {
            Writer.WriteStartReport(OutputColumns);
            ClientQuery query = Builder.ClientQuery;
            if (ShowReportTitle)
            {
                Writer.WriteReportTitle(query.Title); 
            }
            // An empty tree still writes a table with its column headers, so the output keeps the
            // same shape, and then marks it as having no data.
            if (Builder.RowRoot.Children.Count == 0 && (Builder.RowRoot.DataRows == null || Builder.RowRoot.DataRows.Count == 0))
            {
                Writer.WriteStartTable();
                Writer.WriteTableColumnHeaders(OutputColumns);
                Writer.WriteNoData();
                Writer.WriteEndTable();
            }
            else
            {
                // Uses the grouped layout when the builder has group-by columns; otherwise writes
                // one flat table over the whole tree.
                if (Builder.GroupByColumns.Any())
                {
                    //Build the first group layer
                    BuildReportGroup(Builder.RowRoot, 0, 0, 0);
                    // Grand totals are decided against the outermost group's totals. First throws
                    // if the report lists no groups while GroupByColumns has entries.
                    var topGroup = ReportGroups.First();
                    Dictionary<ReportColumn, GroupColumnTotal> groupTotalColumnLookup = topGroup.ColumnTotals
                        .ToDictionary(total => total.Column);
                    
                    //Build grand total 
                    if (OutputColumns.Any(outputColumnItem => IsShowGrandTotalForColumn(outputColumnItem, groupTotalColumnLookup)))
                    {
                        // The grand total aggregates every leaf under the root and is written
                        // after all groups.
                        var grandTotals = BuildGrandTotal(topGroup, Builder.RowRoot);
                        Writer.WriteGrandTotal(topGroup, grandTotals);
                    }
                }
                else
                {
                    BuildDataTable(Builder.RowRoot);
                }
            }
            Writer.WriteEndReport();
        }

        /// <summary>
        /// A column gets a grand total only if its ShowGrandTotal is set and the top group has a
        /// matching total that is switched on. With one grouping level, "on" means the column's
        /// TotalAggregation is not None; with more levels, it means IsShowTotal. Example:
        /// ShowGrandTotal is true, there are two groups, and the matching total has IsShowTotal
        /// false, so the result is false.
        /// </summary>
        private bool IsShowGrandTotalForColumn(ColumnDefinition outputColumnItem, Dictionary<ReportColumn, GroupColumnTotal> groupTotalColumnLookup)
        {
            ReportColumn outputColumn = outputColumnItem.OutputColumn;
            bool grandTotalEnabledForOutputColumn = outputColumn.ShowGrandTotal;
            bool totalEnabledForOutputColumn = false;
            if (grandTotalEnabledForOutputColumn)
            {
                GroupColumnTotal groupColumnTotal;
                // A column missing from the lookup leaves groupColumnTotal null, which yields
                // false.
                groupTotalColumnLookup.TryGetValue(outputColumn, out groupColumnTotal);
                if (groupColumnTotal != null)
                {
                    if (IsSingleLevelGrouping)
                    {
                        totalEnabledForOutputColumn = groupColumnTotal.Column.TotalAggregation != Aggregation.None; //single level tablix totals type must be not be null
                    }
                    else
                    {
                        totalEnabledForOutputColumn = groupColumnTotal.IsShowTotal; //multi level tablix total type is a boolean radio button sum/none
                    }
                }
            }
            return grandTotalEnabledForOutputColumn && totalEnabledForOutputColumn;
        }

        private bool IsSingleLevelGrouping
        {
            get
            {
                return ReportGroups.Count == 1;
            }
        }


        /// <summary>
        /// Builds the grand-total row over all leaves under root, deciding each column with
        /// IsShowGrandTotalForColumn.
        /// </summary>
        private object[] BuildGrandTotal(ReportGroup topGroup, Node root)
        {
            var columnTotalToColumnLookup = topGroup.ColumnTotals
               .ToDictionary(total => total.Column);

            var showTotals = new bool[GetNumOutputColumns()];

            for (var outputColumnIndex = 0; outputColumnIndex < GetNumOutputColumns(); outputColumnIndex++)
            {
                var outputColumn = OutputColumns[outputColumnIndex];
                showTotals[outputColumnIndex] = IsShowGrandTotalForColumn(outputColumn, columnTotalToColumnLookup);
            }
            return BuildColumnTotals(root, showTotals);
        }

        /// <summary>
        /// Writes a one-table report whose only data row holds the error text. It uses the visible
        /// columns only and no side-column grouping.
        /// </summary>
        public void WriteError(ClientQuery query, string error, ReportWriterBase writer)
        {
            Writer = writer;
            Query = query;
            OutputColumns = new List<ColumnDefinition>();
            ReportType = ReportType.Create(query);
            List<ColumnDefinition> columnDefinitions = ReportType.BuildErrorOutputColumns(query);
            OutputColumns.AddRange(columnDefinitions);
            // Replaces any side columns left from an earlier walk.
            ColumnGroupHeaders = new ColumnGroup[0];
            BuildReportError(query, error);
        }

        /// <summary>
        /// Same setup as the other overload, but it writes only the headers and an empty totals
        /// row, with no data row.
        /// </summary>
        public void WriteError(ClientQuery query, ReportWriterBase writer)
        {
            Writer = writer;
            Query = query;
            OutputColumns = new List<ColumnDefinition>();
            ReportType = ReportType.Create(query);
            List<ColumnDefinition> columnDefinitions = ReportType.BuildErrorOutputColumns(query);
            OutputColumns.AddRange(columnDefinitions);
            ColumnGroupHeaders = new ColumnGroup[0];
            Writer.WriteStartReport(OutputColumns);
            if (ShowReportTitle)
            {
                Writer.WriteReportTitle(query.Title);
            }
            Writer.WriteStartTable();
            Writer.WriteTableColumnHeaders(OutputColumns);
            Writer.WriteTableTotals(new object[0]);
            Writer.WriteEndTable();
            Writer.WriteEndReport();
        }

        private void BuildReportError(ClientQuery query, string error)
        {
            Writer.WriteStartReport(OutputColumns);
            if (ShowReportTitle)
            {
                Writer.WriteReportTitle(query.Title);
            }
            Writer.WriteStartTable();
            Writer.WriteTableColumnHeaders(OutputColumns);
            // The error fills only the first cell; the row is not padded to the column count.
            Writer.WriteDataRow(new object[] { error });
            Writer.WriteTableTotals(new object[0]);
            Writer.WriteEndTable();
            Writer.WriteEndReport();
        }

        /// <summary>
        /// This is the recursive function that builds the group levels by walking down the tree
        /// </summary>
        private void BuildReportGroup(Node parent, int nodeDepth, int groupIndex, int headerIndex)
        {
            // Past the last group nothing is written, which ends the recursion.
            if (groupIndex < ReportGroups.Count)
            {
                ReportGroup reportGroup = ReportGroups[groupIndex];
                // A fresh header buffer sized to this group's header count. headerIndex indexes
                // into it.
                var headerRow = new object[reportGroup.HeaderColumns.Count];
                BuildGroupHeader(parent, reportGroup, headerRow, nodeDepth, groupIndex, headerIndex);
            }
        }

        /// <summary>
        /// This function builds a single group.
        /// A group consists of one or more header rows and zero or more data rows
        /// The data rows are built at the last header level: when we get to the leaf node and it has no children
        /// </summary>
        private void BuildGroupHeader(Node parent, ReportGroup reportGroup, object[] headerRow, int nodeDepth, int groupIndex, int headerIndex)
        {
            // A node without children writes nothing for this group.
            if (parent.Children.Any())
            {
                // nodeDepth picks the group-by column for this tree level, so each header of each
                // group uses one level. With groups [Region, City] and [Year], Region is depth 0,
                // City is depth 1 and Year is depth 2.
                IEnumerable<Node> childNodes = Builder.GroupByColumns[nodeDepth].Order(parent.Children);
                foreach (Node child in childNodes)
                {
                    // Overwritten for each sibling. Earlier slots keep the values set by the
                    // ancestors.
                    headerRow[headerIndex] = child.Data;
                    bool lastHeader = headerIndex == reportGroup.HeaderColumns.Count - 1;
                    bool lastGroup = groupIndex == ReportGroups.Count - 1;

                    if (lastHeader)
                    {
                        Writer.WriteStartGroup(reportGroup);
                        // A copy is passed so that later overwrites of the shared buffer do not
                        // change what the writer received.
                        Writer.WriteGroupHeader(reportGroup, headerRow.ToArray(), groupIndex);
                        if (lastGroup)
                        {
                            //this is the last group .. so build the data rows
                            BuildDataTable(child);
                        }
                        else
                        {
                            // headerIndex restarts at 0; the next group gets a fresh buffer
                            // sized to its own header count.
                            BuildReportGroup(child, nodeDepth + 1, groupIndex + 1, 0);
                            //build the group totals
                            if (reportGroup.ColumnTotals.Any(total => total.IsShowTotal))
                            {
                                //show totals 
                                object[] totals = BuildGroupColumnTotals(reportGroup, child);
                                // Nested groups use their own buffers, so headerRow still holds
                                // this child's values at this point.
                                Writer.WriteGroupTotal(reportGroup, headerRow, totals, groupIndex);
                            }
                        }
                        Writer.WriteEndGroup(reportGroup);
                    }
                    else
                    {
                        // Not the last header yet: descend one level and fill the next header slot
                        // within the same group.
                        BuildGroupHeader(child, reportGroup, headerRow, nodeDepth + 1, groupIndex, headerIndex + 1);
                    }
                }  
            }
        }

        /// <summary>
        /// Marks a column for totals only when this group has a total for it with IsShowTotal set;
        /// ShowGrandTotal plays no part here. The totals cover the leaves under node.
        /// </summary>
        private object[] BuildGroupColumnTotals(ReportGroup reportGroup, Node node)
        {
            var groupTotals = reportGroup.ColumnTotals;

            var columnTotalToColumnLookup = groupTotals
                .ToDictionary(total => total.Column);

            var showTotals = new bool[GetNumOutputColumns()];

            //look up the column total for each output column
            //and if it has a total and the total is true then show the total 

            for (var outputColumnIndex = 0; outputColumnIndex < GetNumOutputColumns(); outputColumnIndex++)
            {
                var outputColumn = OutputColumns[outputColumnIndex].OutputColumn;
                GroupColumnTotal columnTotal;
                if (columnTotalToColumnLookup.TryGetValue(outputColumn, out columnTotal) && columnTotal.IsShowTotal)
                {
                    showTotals[outputColumnIndex] = true;
                }
                else
                {
                    showTotals[outputColumnIndex] = false;
                }
            }
            
            return BuildColumnTotals(node, showTotals);
        }

        private IList<ColumnGroup> ColumnGroupHeaders { get; set; }
        public ReportType ReportType { get; set; }

        /// <summary>
        /// Writes one table for node: the headers, the rows via BuildDataRows, then a totals row
        /// when any column has a TotalAggregation other than None.
        /// </summary>
        private void BuildDataTable(Node node)
        {
            Writer.WriteStartTable();
            Writer.WriteTableColumnHeaders(OutputColumns);
            var row = new object[GetNumOutputColumns()];
            BuildDataRows(node, row, ColumnGroupHeaders);
            var showTotals = new bool[GetNumOutputColumns()];
            for (var i = 0; i < OutputColumns.Count; i++)
            {
                ReportColumn outputColumn = OutputColumns[i].OutputColumn;
                // For a flat table only TotalAggregation decides; the group flags are not used.
                showTotals[i] = outputColumn.TotalAggregation != Aggregation.None; //single level tablix totals type must be not be null
            }
            if (showTotals.Any(item => item))
            {
                object[] totals = BuildColumnTotals(node, showTotals);
                Writer.WriteTableTotals(totals);
            }
            Writer.WriteEndTable();
        }

        /// <summary>
        /// Returns one cell per output column. A cell stays null where showTotals is null or false,
        /// or where no value applies. Cross-tab cells fold the ValueResult of each leaf under node
        /// that belongs to their top column; other cells aggregate the raw data rows of those
        /// leaves.
        /// </summary>
        private object[] BuildColumnTotals(Node node, bool[] showTotals = null)
        {
            var columns = OutputColumns;
            var totals = new object[GetNumOutputColumns()];
            var leafNodes = new List<Node>();
            // Leaves are gathered once and reused for every column.
            GetLeafNodes(node, leafNodes);
            for (var i = 0; i < columns.Count; i++)
            {
                if (showTotals != null && showTotals[i])
                {
                    var column = columns[i];
                    var matrixColumn = column as MatrixCrossColumnDefinition;
                    if (matrixColumn != null && matrixColumn.TopColumnNode != null)
                    {
                        Node[] topNodes = leafNodes.Where(item => item.ColumnNode == matrixColumn.TopColumnNode).ToArray();
                        if (!topNodes.Any())
                        {
                            // No leaf under this node belongs to that top column, so its total
                            // stays null.
                            continue;
                        }
                        var valueColumn = matrixColumn.ValueColumn;
                        var value = topNodes.First().Values[valueColumn];
                        // Folds the remaining leaves' results into the first one with
                        // ValueResult.Aggregate. For example, three leaves give
                        // first.Aggregate(second).Aggregate(third).
                        value = topNodes.Skip(1).Aggregate(
                            value, (current, nodeItem) => current.Aggregate(nodeItem.Values[valueColumn])
                            );
                        // The field's TotalAggregation picks the statistic. None leaves the cell
                        // null, and an unknown value throws.
                        switch (valueColumn.Field.TotalAggregation)
                        {
                            case Aggregation.Average:
                                totals[i] = value.Average;
                                break;
                            case Aggregation.Sum:
                                totals[i] = value.Sum;
                                break;
                            case Aggregation.Minimum:
                                totals[i] = value.Min;
                                break;
                            case Aggregation.Maximum:
                                totals[i] = value.Max;
                                break;
                            case Aggregation.Count:
                                totals[i] = value.Count;
                                break;
                            case Aggregation.None:
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(string.Format("Unsupported total aggregation type: {0}", valueColumn.Field.TotalAggregation));
                        }       
                    }
                    else
                    {
                        object dataResult = null;
                        // Leaves with null DataRows add nothing. The query is lazy and only runs
                        // inside the switch below.
                        var dataRowsForLeaves = leafNodes.Where(leaf => leaf.DataRows != null).SelectMany(leaf => leaf.DataRows);

                        var outputColumn = column.OutputColumn;
                        var aggregation = outputColumn.TotalAggregation;
                        var isNumericColumnOrStringCount = false;
                        // Average, Sum, Minimum and Maximum need a numeric column, otherwise the
                        // total stays null. Count and any other value pass; None matches no case
                        // below, so its total is also null.
                        switch (aggregation)
                        {
                            case Aggregation.Average:
                            case Aggregation.Sum:
                            case Aggregation.Minimum:
                            case Aggregation.Maximum:
                                isNumericColumnOrStringCount = outputColumn.Column.IsNumeric;
                                break;
                            default:
                                isNumericColumnOrStringCount = true;
                                break;
                        }
                        if (isNumericColumnOrStringCount)
                        {
                            switch (aggregation)
                            {
                                case Aggregation.Average:
                                    // Each cell goes through ToDecimal. LINQ's Sum of zero rows is
                                    // 0, while Average, Min and Max of zero rows throw.
                                    dataResult = dataRowsForLeaves.Average(s => ToDecimal(s, column.ColumnDataIndex));
                                    break;
                                case Aggregation.Sum:
                                    dataResult = dataRowsForLeaves.Sum(s => ToDecimal(s, column.ColumnDataIndex));
                                    break;
                                case Aggregation.Minimum:
                                    dataResult = dataRowsForLeaves.Min(s => ToDecimal(s, column.ColumnDataIndex));
                                    break;
                                case Aggregation.Maximum:
                                    dataResult = dataRowsForLeaves.Max(s => ToDecimal(s, column.ColumnDataIndex));
                                    break;
                                case Aggregation.Count:
                                    // Counts rows whatever their cell values, nulls included.
                                    dataResult = dataRowsForLeaves.Count();
                                    break;
                            }
                            totals[i] = dataResult;
                        }
                    }          
                }
            }
            return totals;
        }

        /// <summary>
        /// Convert.ToDecimal turns null into 0 and parses strings using the current culture. A
        /// failure is rethrown as InvalidCastException naming the value, with the original
        /// exception as the inner one.
        /// </summary>
        private static decimal ToDecimal(IList<object> row, int columnIndex)
        {
            var obj = row[columnIndex];
            try
            {
                return Convert.ToDecimal(obj);
            }
            catch (Exception e)
            {
                throw new InvalidCastException(string.Format("Cannot convert '{0}' to a decimal", obj), e);
            }
        }

        /// <summary>
        /// Collects leaves depth first in the stored child order, not the display order. A
        /// childless start node is itself the only leaf.
        /// </summary>
        private void GetLeafNodes(Node node, List<Node> result)
        {
            if (!node.Children.Any())
            {
                result.Add(node);
                return;
            }
            foreach (var child in node.Children)
            {
                GetLeafNodes(child, result);
            }
        }

        /// <summary>
        /// row is a shared buffer. At each row-group level the node's value is written into the
        /// column for that group's field, the method recurses, and the cell is then reset to null,
        /// so siblings and shallower rows never see stale values. Once all groups are used up, a
        /// node with children is treated as a column node and written as one cross-tab row; a
        /// childless node hands its raw results to the ReportType.
        /// </summary>
        private void BuildDataRows(Node parentNode, object[] row, IList<ColumnGroup> rowGroups, int groupDepth = 0)
        {
            if (groupDepth >= rowGroups.Count)
            {
                //this was the data row fill it in and end
                if (parentNode.Children.Any())
                {
                    //this was a column node
                    var dataRow = row.ToArray();
                    BuildTopColumnNodeRow(parentNode, dataRow, Builder.TopColumns);
                    Writer.WriteDataRow(dataRow);
                }
                else
                {
                    //This wasn't a column node
                    ReportType.BuildFromNodeDataRows(this, parentNode, row);
                }
                return;
            }
            //there are rows remaining
            ColumnGroup columnGroupHeader = rowGroups[groupDepth];
            // A root with no children is skipped, which leaves the table body empty.
            if (!(parentNode.Equals(Builder.RowRoot) && parentNode.Children.Count.Equals(0)))
            {
                //we are not at the root node or the root node had no data i.e. a no data result set
                //walk children
                int dataGridColumnIndex = OutputColumns.FindIndex(column => column.OutputColumn == columnGroupHeader.Field);
                //order is recursive
                foreach (Node node in columnGroupHeader.Order(parentNode.Children))
                {
                    if (dataGridColumnIndex >= 0)
                    {
                        row[dataGridColumnIndex] = node.Data;
                    }
                    BuildDataRows(node, row, rowGroups, groupDepth + 1);
                    if (dataGridColumnIndex >= 0)
                    {
                        row[dataGridColumnIndex] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Descends one tree level per top column. At the bottom, each value of a node with a
        /// ColumnNode goes into the MatrixCrossColumnDefinition for that column node and value
        /// column. At each level above, the level's values go into the MatrixTotalColumnDefinition
        /// whose OutputColumn is the value's field.
        /// </summary>
        private void BuildTopColumnNodeRow(Node parentNode, object[] dataRow, ColumnGroup[] topColumns, int topIndex = 0)
        {
            if (topIndex >= topColumns.Length)
            {
                if (parentNode.ColumnNode != null)
                {
                    foreach (var keyValuePair in parentNode.Values)
                    {
                        var valueColumnGroup = keyValuePair.Key;
                        var valueResult = keyValuePair.Value;
                    
                        int outputColumnIndex = OutputColumns.FindIndex(columnDefinition =>
                            {
                                var matrixColumn = columnDefinition as MatrixCrossColumnDefinition;
                                return matrixColumn != null && (
                                    matrixColumn.TopColumnNode == parentNode.ColumnNode && matrixColumn.ValueColumn == valueColumnGroup);
                            });

                        if (outputColumnIndex >= 0)
                        {
                            decimal value = GetColumnValue(valueColumnGroup, valueResult);
                            dataRow[outputColumnIndex] = value;
                        }
                    }
                }
            }
            else
            {
                foreach (var node in parentNode.Children)
                {
                    BuildTopColumnNodeRow(node, dataRow, topColumns, topIndex + 1);
                    // The parent's values do not depend on the child, so every pass writes the
                    // same cells with the same values.
                    foreach (var keyValuePair in parentNode.Values)
                    {
                        var valueColumnGroup = keyValuePair.Key;
                        var outputColumnIndex = OutputColumns.FindIndex(
                            item =>
                            {
                                var matrixTotalColumn = item as MatrixTotalColumnDefinition;
                                return matrixTotalColumn != null && matrixTotalColumn.OutputColumn == valueColumnGroup.Field;
                            }
                            );

                        if (outputColumnIndex >= 0)
                        {
                            var valueResult = keyValuePair.Value;
                            var value = GetColumnValue(valueColumnGroup, valueResult);
                            dataRow[outputColumnIndex] = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the statistic that matches the value column's aggregation. Count reads Sum, as
        /// does any unlisted aggregation.
        /// </summary>
        private static decimal GetColumnValue(ValueColumnGroup valueColumnGroup, ValueResult valueResult)
        {
            switch (valueColumnGroup.Aggregation)
            {
                case Aggregation.Average:
                    return valueResult.Average;
                case Aggregation.Sum:
                    return valueResult.Sum;
                case Aggregation.Minimum:
                    return valueResult.Min;
                case Aggregation.Maximum:
                    return valueResult.Max;
                case Aggregation.Count:
                    return valueResult.Sum;
                default:
                    return valueResult.Sum;
            }
        }
    }
}
