/*
 * Turns a query or a list of named contexts into a flat sequence of drill-down targets, each
 * wrapping a ContextInfo. For a non-null query, the first item stands for the whole query. It is
 * followed by items for visible report columns, custom-layout pivot columns or chart series,
 * depending on the presentation type. Both builders are iterators, so nothing runs until the
 * caller enumerates the result.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown
{
    public class AddDrillDownContext
    {
        public ContextInfo Info { get; set; }

        private AddDrillDownContext(ContextInfo info)
        {
            Info = info;
        }

        /// <summary>
        /// True when the wrapped context's level already has at least one drill-down dataview
        /// attached.
        /// </summary>
        public bool HasDrillDown()
        {
            return Info.HasDrillDown();
        }

        /// <summary>
        /// A null query gives an empty sequence rather than an exception.
        /// </summary>
        public static IEnumerable<AddDrillDownContext> BuildQueryAddContexts(ClientQuery query)
        {
            if (query != null)
            {
                string label = "";

                var isReport = query.Presentation is ReportPresentation;
                var isPivot = query.Presentation is PivotPresentation;
                var isChart = query.Presentation is ChartPresentation;
                var isFormula = query.Presentation is FormulaPresentation;
                var isLookup = query.Presentation is LookupPresentation;

                if (isReport || isPivot)
                    label = "All report columns";
                else if (isChart)
                    label = "All chart series";
                else if (isFormula)
                    label = "Formula";
                else if (isLookup)
                    label = "Lookup";

                // The initializer runs after the constructor, so label overwrites the title taken
                // from the query; for a presentation type not matched above, the title is the
                // empty string.
                yield return new AddDrillDownContext(new ContextInfo(query) { Title = label});

                if (isReport)
                {
                    var report = (ReportPresentation)query.Report;
                    foreach (var reportColumn in report.OutputColumns.Where(column => column.IsVisible))
                    {
                        yield return new AddDrillDownContext(new ContextInfo(query, reportColumn));
                    }
                }
                else if (isPivot)
                {
                    var report = (PivotPresentation)query.Report;
                    // Pivot columns are offered only for the custom layout; any other layout
                    // yields just the query-level entry.
                    if (report.Style.Layout == ReportLayout.Custom)
                    {
                        // Side columns are filtered by visibility, but all value columns are
                        // included, after the side columns.
                        foreach (var reportColumn in report.SideColumns.Where(column => column.IsVisible).Concat(report.ValueColumns))
                        {
                            yield return new AddDrillDownContext(new ContextInfo(query, reportColumn));
                        }
                    }
                }
                else if (isChart)
                {
                    var chart = query.Chart;
                    foreach (var series in chart.Series)
                        yield return new AddDrillDownContext(new ContextInfo(query, series));
                }
            }
        }

        /// <summary>
        /// Each name becomes a Name-level context whose drill-down is read from that name's own
        /// context queries.
        /// </summary>
        public static IEnumerable<AddDrillDownContext> BuildNameContexts(List<NameContext> names)
        {
            foreach (var name in names)
            {
                // Names = { name } calls Add on the list the Names getter returns, so the context
                // holds exactly this one name.
                var addName = new AddDrillDownContext(new ContextInfo()
                {
                    Level = ContextLevel.Name,
                    Names = { name },
                    Title = name.Name,
                    Name = name
                });
                yield return addName;
            }
        }
    }
}
