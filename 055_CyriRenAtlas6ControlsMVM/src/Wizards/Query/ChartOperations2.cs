/*
 * Translates between the three chart-type enumerations the query wizard uses: series types on a
 * chart's series, presentation types on a query, and snippet presentation types for the snippets
 * library. The query helpers classify a series type by its x axis, and each converter maps one
 * enum to another with a single switch. Bar, Line, Area, Pie and Scatter map one-to-one in every
 * direction. Any other value throws, except in the two query helpers, which return false, and in
 * SupportedSeriesTypeConversion, which also accepts Column and Pareto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class ChartOperations2
    {
        #region Queries

        /// <summary>
        /// Returns true if the series type uses an x axis with strings.
        /// </summary>
        public static bool IsCategoricalSeries(SeriesType seriesType)
        {
            // Column, Pareto and any other unlisted value reach the default and count as not
            // categorical, and IsXYSeries also rejects them, so such a type is neither.
            switch (seriesType)
            {
                case SeriesType.Bar:
                case SeriesType.Line:
                case SeriesType.Area:
                case SeriesType.Pie:
                    return true;
                case SeriesType.Scatter:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true if the series type uses a numerical x axis.
        /// </summary>
        public static bool IsXYSeries(SeriesType seriesType)
        {
            // Only Scatter counts, so for the five basic types this is exactly the opposite of
            // IsCategoricalSeries.
            if (seriesType == SeriesType.Scatter)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Converters
        /// <summary>
        /// Maps a query's chart presentation to the series type drawn for it; a presentation type
        /// that is not one of the five charts throws a plain Exception naming the value.
        /// </summary>
        public static SeriesType GetSeriesType(QueryPresentationType queryType)
        {
            switch (queryType)
            {
                case QueryPresentationType.ChartArea:
                    return SeriesType.Area;
                case QueryPresentationType.ChartLine:
                    return SeriesType.Line;
                case QueryPresentationType.ChartBar:
                    return SeriesType.Bar;
                case QueryPresentationType.ChartScatter:
                    return SeriesType.Scatter;
                case QueryPresentationType.ChartPie:
                    return SeriesType.Pie;
                default:
                    throw new Exception("Unsupported chart type: " + queryType);
            }
        }

        /// <summary>
        /// Lists the series types a series may switch to, itself included. Bar, line and area may
        /// switch only among each other; pie, scatter, column and Pareto keep their own type. Bar
        /// gives [Bar, Line, Area].
        /// </summary>
        public static List<SeriesType> SupportedSeriesTypeConversion(SeriesType seriesType)
        {
            // The list starts with all five basic types and the switch then narrows it; for Line
            // it removes Scatter and Pie, leaving [Bar, Line, Area] in that order.
            var result = new List<SeriesType>();
            result.Add(SeriesType.Bar);
            result.Add(SeriesType.Line);
            result.Add(SeriesType.Area);
            result.Add(SeriesType.Pie);
            result.Add(SeriesType.Scatter);
            switch (seriesType)
            {
                case SeriesType.Bar:
                case SeriesType.Line:
                case SeriesType.Area:
                    result.Remove(SeriesType.Scatter);
                    result.Remove(SeriesType.Pie);
                    break;
                case SeriesType.Pie:
                    result.Clear();
                    result.Add(SeriesType.Pie);
                    break;
                case SeriesType.Scatter:
                    result.Clear();
                    result.Add(SeriesType.Scatter);
                    break;
                // Column and Pareto return a one-item list of themselves, although
                // GetQueryPresentationType and GetChartSnippetType have no case for them and
                // throw.
                case SeriesType.Column:
                case SeriesType.Pareto:
                    result.Clear();
                    result.Add(seriesType);
                    break;
                default:
                    // Any series type outside the seven named cases throws here rather than
                    // returning an empty list.
                    throw new ArgumentOutOfRangeException();
            }
            return result;
        }

        /// <summary>
        /// Inverse of GetSeriesType for the five basic types; Column, Pareto and anything else
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public static QueryPresentationType GetQueryPresentationType(SeriesType seriesType)
        {
            switch (seriesType)
            {
                case SeriesType.Bar:
                    return QueryPresentationType.ChartBar;
                case SeriesType.Line:
                    return QueryPresentationType.ChartLine;
                case SeriesType.Area:
                    return QueryPresentationType.ChartArea;
                case SeriesType.Pie:
                    return QueryPresentationType.ChartPie;
                case SeriesType.Scatter:
                    return QueryPresentationType.ChartScatter;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static QueryPresentationType GetQueryPresentationType(ClientQuery query)
        {
            // Only the first series decides the presentation, so a chart with a Line series
            // followed by a Bar series gives ChartLine; with no series it falls back to Bar and
            // returns ChartBar. query.Chart and its Series must be non-null, since both are
            // dereferenced.
            var chartType = query.Chart.Series.Any() ? query.Chart.Series.First().Type : SeriesType.Bar;
            switch (chartType)
            {
                case SeriesType.Bar:
                    return QueryPresentationType.ChartBar;
                case SeriesType.Line:
                    return QueryPresentationType.ChartLine;
                case SeriesType.Area:
                    return QueryPresentationType.ChartArea;
                case SeriesType.Pie:
                    return QueryPresentationType.ChartPie;
                case SeriesType.Scatter:
                    return QueryPresentationType.ChartScatter;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Maps a query presentation to the snippets library's presentation type for the five
        /// charts; other values throw a plain Exception with a "Not a chart" message.
        /// </summary>
        public static SnippetPresentationType GetChartSnippetType(QueryPresentationType type)
        {
            switch (type)
            {
                case QueryPresentationType.ChartBar:
                    return SnippetPresentationType.ChartBar;
                case QueryPresentationType.ChartLine:
                    return SnippetPresentationType.ChartLine;
                case QueryPresentationType.ChartArea:
                    return SnippetPresentationType.ChartArea;
                case QueryPresentationType.ChartPie:
                    return SnippetPresentationType.ChartPie;
                case QueryPresentationType.ChartScatter:
                    return SnippetPresentationType.ChartScatter;
                default:
                    throw new Exception("Not a chart: " + type);
            }
        }

        /// <summary>
        /// Same mapping keyed by series type, so GetChartSnippetType(GetSeriesType(t)) equals
        /// GetChartSnippetType(t) for each of the five chart presentations.
        /// </summary>
        public static SnippetPresentationType GetChartSnippetType(SeriesType type)
        {
            switch (type)
            {
                case SeriesType.Bar:
                    return SnippetPresentationType.ChartBar;
                case SeriesType.Line:
                    return SnippetPresentationType.ChartLine;
                case SeriesType.Area:
                    return SnippetPresentationType.ChartArea;
                case SeriesType.Pie:
                    return SnippetPresentationType.ChartPie;
                case SeriesType.Scatter:
                    return SnippetPresentationType.ChartScatter;
                default:
                    throw new Exception("Not a chart: " + type);
            }
        }
        #endregion

    }
}
