/*
 * Turns a built report tree into cross-tab (pivot) output: a list of output column definitions,
 * the data rows sent to the writer, and the columns used when an error is reported.
 * BuildOutputColumns takes one of two layouts. When top columns are being built, visible side
 * columns come first, followed by headers made by crossing the top column tree with the value
 * columns. Otherwise it makes one flat column each for the side, top and value fields.
 * BuildFromNodeDataRows then places each node's values into the output position whose field
 * matches, so it depends on the walker's OutputColumns matching the definitions built here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.Report.Presentation
{
    public class CrossTabReportType : ReportType
    {
        public override void BuildOutputColumns(ReportTreeWalker walker, out List<ColumnDefinition> columnDefinitions, out List<ColumnGroup> columnGroups)
        {
            var topColumnParent = walker.Builder.ColumnRoot;
            columnDefinitions = new List<ColumnDefinition>();

            // First column will always be the Side Columns first (these have no subtotal)
            if(walker.IsBuildTopColumns)
            {
                // Build top side columns
                var sides = walker.Builder.SideColumns
                    .Where(column => walker.IsShowAllColumns || column.Field.IsVisible)
                    .Select(columnGroup => new ReportColumnDefinition(columnGroup.Field,
                                                              walker.Builder.DataColumns.FindIndex(item => item.ReportColumn == columnGroup.Field)));
                columnDefinitions.AddRange(sides);

                if(topColumnParent.Children.Any())
                {
                    // Top column nodes exist, so the headers come from a depth-first walk of the
                    // top column tree, starting at group level 0.
                    columnDefinitions.AddRange(BuildTopColumnHeaders(walker, topColumnParent, walker.Builder.TopColumns, 0));
                }
                else
                {
                    // No children in the top columns, so that means were building only value columns under each side column
                    var valueCols = walker.Builder.ValueColumns.Select(v => new ReportColumnDefinition(v.Field, v.DataIndex));
                    columnDefinitions.AddRange(valueCols);
                }

                // Only the side columns act as row groups in this layout, because the top columns
                // have become header columns.
                columnGroups = walker.Builder.SideColumns.ToList();
            }
            else
            {
                // Each field's data index is its position in DataColumns, matched by field
                // reference. FindIndex yields -1 when the field is not there.
                Func<ColumnGroup, ReportColumnDefinition> buildColumnDefinition = (side) => 
                    {
                        return new ReportColumnDefinition(side.Field, 
                            walker.Builder.DataColumns.FindIndex(item => item.ReportColumn == side.Field));
                    };

                // In this flat layout no visibility filter is applied. Side, top and value fields
                // each become one plain column, in that order.
                var columns = walker.Builder.SideColumns
                                .Concat(walker.Builder.TopColumns)
                                .Concat(walker.Builder.ValueColumns)
                                .Select(buildColumnDefinition);
                
                foreach(var column in columns)
                    columnDefinitions.Add(column);


                columnGroups = walker.Builder.SideColumns.Concat(walker.Builder.TopColumns).ToList();
            }
         }

        public override void BuildFromNodeDataRows(ReportTreeWalker walker, Node parentNode, object[] row)
        {
            // LINQ ToArray makes a new array, so the cells written below do not change the
            // caller's row.
            var rn = row.ToArray();

            // Insert values

            foreach (var value in parentNode.Values)
            {
                // Finds the output column whose field is this value's field, and writes the
                // value's computed result into that slot.
                var index = walker.OutputColumns.FindIndex(item => item.OutputColumn == value.Key.Field);
                rn[index] = value.Key.GetValue(value.Value);                   
            }

            walker.Writer.WriteDataRow(rn);
        }

        public override List<ColumnDefinition> BuildErrorOutputColumns(PresentationLayer.Query.ClientQuery query)
        {
            // The cast requires the query's report to be a PivotPresentation. Top columns are left
            // out because no tree exists to supply their values.
            var report = (PivotPresentation)GetReport(query);
            var columns = new List<ColumnDefinition>();

            foreach (var column in report.SideColumns.Concat(report.ValueColumns))
            {
                if(column.IsVisible)
                    columns.Add(new ReportColumnDefinition(column, -1));
            }

            return columns;
        }

        // Enumerates all top side columns header definitions
        IEnumerable<ColumnDefinition> BuildTopColumnHeaders(ReportTreeWalker walker, Node topColumnParent, ColumnGroup[] topColumns, int depth = 0)
        {
            // Recursion stops once every top column group level has been used.
            if (depth >= topColumns.Length)
                yield break;

            var column = topColumns[depth];
            // Children are visited in the order the current group defines. Each child becomes a
            // header prefix for everything produced beneath it.
            foreach (var node in column.Order(topColumnParent.Children))
            {
                var data = node.Data;
                if (depth == topColumns.Length - 1)
                {
                    // Last column group, create entry for each value column
                    // need to add to matrix def
                    foreach (var value in node.Values)
                    {
                        // At the deepest level there is one header per value on the node. Each is
                        // tagged with this level's group and the node's data.
                        var matrix = new MatrixCrossColumnDefinition(node, value.Key);
                        matrix.Push(column, data);
                        yield return matrix;
                    }
                }
                else
                {
                    // Recurse into next level
                    // Need to add to matrix def
                    var colDefs = BuildTopColumnHeaders(walker, node, topColumns, depth + 1);
                    foreach(var def in colDefs)
                    {
                        if (def is MatrixCrossColumnDefinition)
                            ((MatrixCrossColumnDefinition)def).Push(column, data);

                        yield return def;
                    }
                }
            }

            // Insert any matrix total values
            foreach (var value in walker.Builder.ValueColumns)
            {
                if (value.Field.ShowMatrixTotalColumn) 
                {
                    var dataIndex = walker.Builder.DataColumns.FindIndex(item => item.ReportColumn == value.Field);
                    yield return new MatrixTotalColumnDefinition(value.Field)
                            {
                                ColumnDataIndex = dataIndex
                            };
                }
            }
        }


    }
}
