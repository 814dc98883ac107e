/*
 * Builds the ordered list of columns that a query's report output shows, one entry per table
 * column. Plain report presentations yield their visible output columns. Pivot presentations yield
 * the side columns, then the value columns repeated once per column group, then one total column
 * for each value column that shows a matrix total. ToString and IsEqual identify an entry by its
 * column name plus whether it is a total.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.AddIn.Base
{
    public class ReportOutputColumnInfo
    {
        private ReportOutputColumnInfo(ReportColumn reportColumn)
        {
            Column = reportColumn;
        }

        string Name
        {
            get { return Column.Name; }
        }

        public ReportColumn Column { get; set; }

        bool IsMatrixTotal { get; set; }

        public override string ToString()
        {
            return Name + (IsMatrixTotal ? "(Total)" : "");
        }

        /// <summary>
        /// column must not be null; two entries are equal when their names match and both or
        /// neither are totals.
        /// </summary>
        public bool IsEqual(ReportOutputColumnInfo column)
        {
            if (column.Name.Equals(Name))
            {
                return column.IsMatrixTotal.Equals(IsMatrixTotal);
            }
            return false;
        }

        /// <summary>
        /// tableColumnsCount is the column count of the output table; an empty list is returned for
        /// a null query or a presentation that is neither kind.
        /// </summary>
        public static List<ReportOutputColumnInfo> GenerateOutputColumns(ClientQuery query, int tableColumnsCount, bool isSupportCompactStyle = false)
        {
            List<ReportOutputColumnInfo> retVal = new List<ReportOutputColumnInfo>();
            if (query != null)
            {
                ReportPresentationBase reportPresentationBase = query.Presentation as ReportPresentationBase;
                if (reportPresentationBase != null)
                {
                    ReportPresentation reportPresentation = reportPresentationBase as ReportPresentation;
                    PivotPresentation matrixPresentation = reportPresentationBase as PivotPresentation;
                    if (reportPresentation != null)
                    {
                        retVal.AddRange(reportPresentation.OutputColumns.Where(c => c.IsVisible).Select(c => new ReportOutputColumnInfo(c)));
                    }
                    else if (matrixPresentation != null)
                    {
                        var isMatrixCompactStyle = false;
                        if (isSupportCompactStyle)
                        {
                            // In the compact layout only one side column is counted and only the
                            // first visible one is emitted.
                            isMatrixCompactStyle = matrixPresentation.Style.Layout == ReportLayout.LinearWithFilter;
                        }

                        var sideColumns = matrixPresentation.SideColumns.Where(c => c.IsVisible).ToList();
                        var valueColumns = matrixPresentation.ValueColumns;
                        var matrixTotalColumns = matrixPresentation.ValueColumns.Where(c => c.ShowMatrixTotalColumn).ToList();

                        int sideColumnsCount = isMatrixCompactStyle ? 1 : sideColumns.Count;
                        int valueColumnsCount = valueColumns.Count;
                        int matrixTotalCount = matrixTotalColumns.Count;

                        if (valueColumnsCount > 0)
                        {
                            // Example: 10 table columns, 2 side, 2 total and 3 value columns give
                            // 10 - 2 - 2 = 6, which divides by 3 into 2 repeats. A negative or
                            // non-multiple remainder adds nothing, leaving the list empty.
                            int repeatCount = tableColumnsCount - sideColumnsCount - matrixTotalCount;
                            if (repeatCount >= 0 && repeatCount % valueColumnsCount == 0)
                            {
                                repeatCount = repeatCount / valueColumnsCount;
                            // All value columns, hidden ones included, laid out repeatCount times
                            // in order; columns A, B, C with 2 repeats give A, B, C, A, B, C.
                            var repeatableValueColumns =
                                Enumerable.Repeat(valueColumns, repeatCount).SelectMany(repeat => repeat.Select(column => column));
                            if (isMatrixCompactStyle)
                            {
                                // Total columns come last and are the only entries flagged
                                // IsMatrixTotal.
                                retVal.AddRange(sideColumns.Take(1).Select(c => new ReportOutputColumnInfo(c)).Concat(
                                    repeatableValueColumns.Select(c => new ReportOutputColumnInfo(c)).Concat(matrixTotalColumns.Select(c => new ReportOutputColumnInfo(c){
                                IsMatrixTotal = true
                                     }))));
                            }
                            else
                            {
                                retVal.AddRange(sideColumns.Select(c => new ReportOutputColumnInfo(c)).Concat(
                                    repeatableValueColumns.Select(c => new ReportOutputColumnInfo(c)).Concat(matrixTotalColumns.Select(c => new ReportOutputColumnInfo(c){
                                IsMatrixTotal = true
                                     }))));
                            }
                            }
                        }
                        else
                        {
                            // With no value columns, tableColumnsCount is not checked and the
                            // visible side columns are returned.
                            retVal.AddRange(sideColumns.Select(c => new ReportOutputColumnInfo(c)).Concat(
                                    valueColumns.Select(c => new ReportOutputColumnInfo(c))));
                        }
                    }
                }
            }
            return retVal;
        }
    }
}
