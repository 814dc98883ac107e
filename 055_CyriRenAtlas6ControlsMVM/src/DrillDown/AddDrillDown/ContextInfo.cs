/*
 * Describes one place a drill-down can hang from: a whole query, one report column, one chart
 * series, a named context, or nothing. Level picks which object's list of context dataviews the
 * private ContextQueries property reads. Every drill-down operation (get, update, remove) goes
 * through that list, as does saving at the Name level. Build derives the level from a
 * DrillDownContext by where a drill-down already exists, and IsEqual compares contexts by level,
 * query and attached project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown
{
    public class ContextInfo
    {
        public bool HasQuery
        {
            get { return Query != null; }
        }

        public ClientQuery Query { get; set; }
        public ReportColumn Column { get; set; }
        public Series Series { get; set; }
        public ContextLevel Level { get; set; }

        public string Title { get; set; }

        private List<NameContext> _names = new List<NameContext>();

        public ContextInfo()
        {
            Level = ContextLevel.None;
        }

        /// <summary>
        /// A query without a content-control title falls back to "Query" as its title.
        /// </summary>
        public ContextInfo(ClientQuery query)
        {
            string title = query.ContentControlTitle;
            if (string.IsNullOrEmpty(title))
                title = "Query";

            Query = query;
            Title = title;
            Level = ContextLevel.Query;
        }

        public ContextInfo(ClientQuery query, ReportColumn column)
        {
            Query = query;
            Column = column;
            Title = column.Label;
            Level = ContextLevel.Column;
        }

        public ContextInfo(ClientQuery query, Series series)
        {
            Query = query;
            Series = series;
            Title = series.Label;
            Level = ContextLevel.Series;
        }

        /// <summary>
        /// Each read re-resolves the list from Level; for None it is a new empty list every time.
        /// For other levels, the backing Query, Column, Series or Name must be non-null or the read
        /// throws.
        /// </summary>
        private List<Dataview> ContextQueries
        {
            get
            {
                switch (Level)
                {
                    case ContextLevel.None:
                        return new List<Dataview>();
                    case ContextLevel.Query:
                        return Query.ContextQueries;
                    case ContextLevel.Column:
                        return Column.ContextQueries;
                    case ContextLevel.Series:
                        return Series.ContextQueries;
                    case ContextLevel.Name:
                        return Name.ContextQueries;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public List<NameContext> Names
        {
            // Recreates an empty list if _names is null, so callers can add to Names without a
            // check.
            get { return _names ?? (_names = new List<NameContext>()); }
        }

        private bool IsDifferentQuery(ContextInfo context)
        {
            // True when exactly one of the two has a query; two query-less contexts count as the
            // same.
            var isDifferent = (!HasQuery && context.HasQuery) || (HasQuery && !context.HasQuery);

            if (context.HasQuery && HasQuery)
            {
                if (!QueryComparer.IsSameQuery(context.Query, Query))
                    isDifferent = true;
            }

            return isDifferent;
        }

        /// <summary>
        /// Column and series identity are not compared: two column-level contexts on the same query
        /// with the same drill-down project are equal even for different columns.
        /// </summary>
        public bool IsEqual(ContextInfo context)
        {
            if (context.Level != Level || IsDifferentQuery(context))
                return false;

            if (context.Level != ContextLevel.None && !ProjectComparer.IsSameProject(context.GetDrillDown(), GetDrillDown()))
                return false;

            return true;
        }

        /// <summary>
        /// Only the first dataview's project counts; an empty list, which the None level always
        /// gives, returns null.
        /// </summary>
        public Project GetDrillDown()
        {
            if (!ContextQueries.Any())
                return null;

            return ContextQueries[0].Project;
        }

        public void UpdateDrillDown(Project drillDown)
        {
            // At the None level each read returns a new list, so the added dataview is not kept
            // anywhere.
            if (ContextQueries != null)
            {
                ContextQueries.Clear();
                ContextQueries.Add(new Dataview(drillDown));
            }
        }

        /// <summary>
        /// Level comes from the first place that already has a drill-down, in the order column,
        /// series, query, then the first such name. For example, a column without one under a query
        /// with one gives Query level, while Column is still filled in. A null context gives an
        /// empty None-level info, and Title is never set here.
        /// </summary>
        public static ContextInfo Build(DrillDownContext context)
        {
            var info = new ContextInfo();
            if (context != null)
            {
                ContextLevel level;
                ReportColumn column = context.Column;
                Series series = context.Series;
                ClientQuery query = context.Query;
                var names = context.Names;

                NameContext name = null;
                if ((column != null) && HasDrillDown(column.ContextQueries))
                    level = ContextLevel.Column;
                else if ((series != null) && HasDrillDown(series.ContextQueries))
                    level = ContextLevel.Series;
                else if ((query != null) && HasDrillDown(query.ContextQueries))
                    level = ContextLevel.Query;
                else
                {
                    if (names != null && names.Count > 0)
                    {
                        name = names.FirstOrDefault(n => HasDrillDown(n.ContextQueries));
                        if (name != null)
                        {
                            level = ContextLevel.Name;
                        }
                        else
                        {
                            level = ContextLevel.None;
                        }
                    }
                    else
                    {
                        level = ContextLevel.None;
                    }

                }

                // Query, column and series are all copied whatever the level, and the full name
                // list is kept even when only one name carries the drill-down.
                info.Query = query;
                info.Column = column;
                info.Series = series;
                info.Level = level;
                info.Name = name;
                if (names != null)
                    info.Names.AddRange(names);
            }
            return info;
        }

        /// <summary>
        /// Read by ContextQueries at the Name level, so a Name-level context must have it set.
        /// </summary>
        public NameContext Name { get; set; }

        public bool HasDrillDown()
        {
            return HasDrillDown(ContextQueries);
        }

        private static bool HasDrillDown(List<Dataview> contextQueries)
        {
            return (contextQueries != null) && contextQueries.Any();
        }

        public void RemoveDrillDown()
        {
            if (ContextQueries != null)
                ContextQueries.Clear();
        }

        public void SaveContextDrillDown(IAtlasController atlas)
        {
            // Query, column and series levels are all saved by passing the whole Query to the
            // controller.
            switch (Level)
            {
                case ContextLevel.Query:
                case ContextLevel.Column:
                case ContextLevel.Series:
                    atlas.SaveDrillDown(Query);
                    break;
                case ContextLevel.Name:
                    // Takes the first non-null project among the name's dataviews; if there is
                    // none, null is passed on.
                    var project = ContextQueries.Select(d => d.Project).FirstOrDefault(project1 => project1 != null);
                    atlas.SaveDrillDownProject(Name.Name, project);
                    break;
                case ContextLevel.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public bool IsLookupQuery
        {
            get
            {
                return HasQuery && Query != null && Query.Presentation is LookupPresentation;
            }
        }
    }
}
