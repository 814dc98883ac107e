/*
 * Sorts a pivot presentation's columns into side, top and value groups, and takes each group's row
 * index from the supplied lookup. The report returned for the query must be a PivotPresentation,
 * or the cast throws. Every column that is kept must be a key in the lookup, or the indexer throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.PCL.Report
{
    public class CrossTabReportType : ReportType
    {
        public override void GetColumnGroups(
            ClientQuery query,
            Dictionary<Column, int> reportColumnToRowIndexLookup,
            out ColumnGroup[] sideColumns,
            out ColumnGroup[] topColumns,
            out ValueColumnGroup[] valueColumns)
        {
            var r = (PivotPresentation)GetReport(query);

            // Hidden side columns are dropped here, but top and value columns are all kept.
            sideColumns = r.SideColumns.Where(c => c.IsVisible).Select((c, i) => new ColumnGroup(c, reportColumnToRowIndexLookup[c.Column])).ToArray();
            valueColumns = r.ValueColumns.Select((column, i) =>
            {
                // Columns that are not a FieldColumn fall back to summing, and a FieldColumn takes
                // its field's own aggregation.
                var aggregation = Aggregation.Sum;
                var c = column.Column;

                if (c is FieldColumn)
                    aggregation = (c as FieldColumn).Field.Aggregation;

                return new ValueColumnGroup(column, aggregation, reportColumnToRowIndexLookup[c]);
            }).ToArray();
            topColumns = r.TopColumns.Select((c, i) => new ColumnGroup(c, reportColumnToRowIndexLookup[c.Column])).ToArray();
        }
    }
}
