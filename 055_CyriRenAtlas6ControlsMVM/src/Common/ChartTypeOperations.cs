/*
 * Turns a query result into data points for one chart series. BuildSeriesData first maps each
 * query column to its position in a result row, then picks a path by series type. Bar, Line, Pie
 * and Column rows are grouped by the X column's value, and their Y values are summed into one
 * category point per group. Scatter rows become one X/Y point per row. Category keys are formatted
 * with the horizontal axis label format, and any other series type throws.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

#endregion

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public static class ChartTypeOperations
    {
        #region Public

        /// <summary>
        /// Scatter, and any type not named here, is not categorical.
        /// </summary>
        public static bool IsCategoricalSeries(SeriesType seriesType)
        {
            switch (seriesType)
            {
                case SeriesType.Bar:
                case SeriesType.Line:
                case SeriesType.Pie:
                case SeriesType.Column:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Scatter is the only type that takes the X/Y path in BuildSeriesData.
        /// </summary>
        public static bool IsXYSeries(SeriesType seriesType)
        {
            if (seriesType == SeriesType.Scatter) return true;
            return false;
        }

        /// <summary>
        /// Both series columns must appear in query.Columns, or the dictionary lookup throws
        /// KeyNotFoundException. ToDictionary also throws if query.Columns holds two equal columns.
        /// </summary>
        public static SeriesData BuildSeriesData(ChartPresentation chart, Series series, IUnionQuery query,
                                                 IQueryResult result)
        {
            //NOTE:only xaxis needs formatting
            string categoryFormat = chart.Style.HorizontalAxis.LabelFormat;
            //INFO: find column index in the row
            var columnList = query.Columns.Select((column, index) => new {Column = column, Index = index})
                .ToDictionary(pair => pair.Column, pair => pair.Index);
            SeriesType seriesType = series.Type;
            if (IsCategoricalSeries(seriesType))
            {
                var dataPoints = new List<DataPoint>();
                // If either axis column is null, the result has an empty Data list instead of an
                // error.
                if ((series.XAxisColumn != null) && (series.YAxisColumn != null))
                {
                    int category = columnList[series.XAxisColumn];
                    var isHyperlinkCategory = FormulaConstants.IsHyperlinkFormatColumn(series.XAxisColumn);
                    int value = columnList[series.YAxisColumn];
                    //INFO: handled data query result grouping to support duplicate items for category.
                    dataPoints = result.AsEnumerable().Select(row =>
                        {
                            // A hyperlink category is replaced by
                            // FormulaConstants.GetHyperlinkLabel of its text before grouping, so
                            // grouping works on that label rather than on the raw cell.
                            var key = row.GetValue(category);
                            if (key != null && isHyperlinkCategory)
                            {
                                key = FormulaConstants.GetHyperlinkLabel(key.ToString());
                            }
                            return new {Key = key, Item = Convert.ToDouble(row.GetValue(value))};
                        })
                        .GroupBy(pair => pair.Key)
                        .Select(groupedPair =>
                            {
                                // Groups are formed on the unformatted key, so two keys that
                                // format to the same text still give two points. Example: rows
                                // (A,2), (A,3), (B,1) give A=5 and B=1.
                                var groupKey = FormatCategoryData(groupedPair.Key, categoryFormat);
                                var groupValue = groupedPair.Sum(item => item.Item);
                                if (seriesType == SeriesType.Pie)
                                {
                                    // The absolute value is taken of the group sum, not of each
                                    // row. Values -3 and 1 give -2, and the pie shows 2.
                                    groupValue = Math.Abs(groupValue);
                                }

                                return new DataPoint {Category = groupKey, Value = groupValue};
                            }).ToList();
                }
                return new SeriesData {Label = series.Label, Series = series, Data = dataPoints};
            }
            if (IsXYSeries(seriesType))
            {
                var dataPoints = new List<DataPoint>();
                if ((series.XAxisColumn != null) && (series.YAxisColumn != null))
                {
                    int valueX = columnList[series.XAxisColumn];
                    int valueY = columnList[series.YAxisColumn];
                    // Each row gives its own point, with no grouping and duplicates kept.
                    dataPoints = result.AsEnumerable().Select(row => new DataPoint
                        {
                            ValueX = Convert.ToDouble(row.GetValue(valueX)),
                            ValueY = Convert.ToDouble(row.GetValue(valueY))
                        }).ToList();
                }
                return new SeriesData {Label = series.Label, Series = series, Data = dataPoints};
            }
            // Reached by any type that is neither categorical nor Scatter.
            throw new ArgumentOutOfRangeException();
        }

        #endregion

        #region Private 

        /// <summary>
        /// With no format, a DateTime key gets the current culture's short date pattern, and any
        /// other key, null included, is returned unchanged.
        /// </summary>
        private static object FormatCategoryData(object category, string format = "")
        {
            if (string.IsNullOrEmpty(format))
            {
                if (category is DateTime)
                {
                    return ((DateTime) category).ToString("d");
                }
                return category;
            }
            // A bare format is wrapped as a composite item, so "N2" becomes "{0:N2}". Text that
            // already holds a brace is used as the whole composite format.
            if (!format.Contains("{")) format = string.Format("{{0:{0}}}", format);
            try
            {
                return string.Format(format, category);
            }
            catch
            {
                // If string.Format throws, for example on unbalanced braces, the raw key is shown
                // unformatted.
                return category;
            }
        }

        #endregion
    }
}
