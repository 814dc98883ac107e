/*
 * Lays out a flat list report. It picks which report columns become output columns and links each
 * one to its position in the builder's data columns. It then copies every raw result row of a leaf
 * node into an output row. ReportTreeWalker calls BuildOutputColumns once before walking and
 * BuildFromNodeDataRows for each leaf it reaches.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.Report.Presentation
{
    public class ListReportType : ReportType
    {
        public override void BuildOutputColumns(ReportTreeWalker walker, out List<ColumnDefinition> columnDefinitions,
            out List<ColumnGroup> columnGroups)
        {
            var report = (ReportPresentation)GetReport(walker.Query);
            columnDefinitions = new List<ColumnDefinition>();
            foreach (ReportColumn reportColumn in report.OutputColumns)
            {
                if (walker.IsShowAllColumns || reportColumn.IsVisible)
                {
                    // FindIndex yields -1 when the column has no data column.
                    // BuildFromNodeDataRows skips such columns, so those cells keep whatever the
                    // prefix row held.
                    int dataIndex = walker.Builder.DataColumns.FindIndex(item => item.ReportColumn == reportColumn);
                    columnDefinitions.Add(new ReportColumnDefinition(reportColumn, dataIndex));
                }
            }
            // Side columns become the row groups that BuildDataRows walks before it reaches leaf
            // nodes.
            columnGroups = walker.Builder.SideColumns.ToList();  
        }
        public override void BuildFromNodeDataRows(ReportTreeWalker walker, Node parentNode, object[] row)
        {
            if (parentNode.DataRows != null)
            {
                var dataColumnIndexPairs = walker.OutputColumns
                    .Select(columnDefinition => new { ColumnDataIndex = columnDefinition.ColumnDataIndex, OutputColumnIndex = walker.OutputColumns.IndexOf(columnDefinition) })
                    .Where(pair => pair.ColumnDataIndex >= 0)
                    .ToArray();

                if (parentNode.DataRows.Any())
                {
                    foreach (var resultRow in parentNode.DataRows)
                    {
                        // Copies the prefix row so the group values filled in by the walker stay
                        // intact for the next result row.
                        var dataRow = row.ToArray();
                        foreach (var dataColumnIndexPair in dataColumnIndexPairs)
                        {
                            dataRow[dataColumnIndexPair.OutputColumnIndex] = resultRow[dataColumnIndexPair.ColumnDataIndex];
                        }
                        walker.Writer.WriteDataRow(dataRow);
                    }
                }
            }      
        }

        public override List<ColumnDefinition> BuildErrorOutputColumns(ClientQuery query)
        {
            var report = (ReportPresentation)GetReport(query);
            var columnDefinitions = new List<ColumnDefinition>();
            foreach (ReportColumn reportColumn in report.OutputColumns)
            {
                if (reportColumn.IsVisible)
                {
                    // Every visible column gets data index 0. IsShowAllColumns is not consulted
                    // here.
                    columnDefinitions.Add(new ReportColumnDefinition(reportColumn, 0));
                }
            }
            return columnDefinitions;
        }
    }
}
