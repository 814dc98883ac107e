/*
 * Predicts the columns a report or pivot query should produce in its output table, so they can be
 * compared with the real table. Each entry wraps a ReportColumn plus a flag marking a pivot
 * matrix-total column, and IsEqual and ToString look only at the column name and that flag.
 * GenerateOutputColumns lists the visible output columns of a flat report. For a pivot it fits
 * side columns, repeated blocks of value columns and trailing total columns to the actual table
 * width. When the width cannot be explained that way, or the query has no report presentation, the
 * result is an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.Hosts.Reporting
{
    #region Output formats

    /// <summary>
    /// Contains column info about a report output
    /// </summary>
    public class ReportOutputColumnInfo
    {
        /// <summary>
        /// Private, so instances come only from GenerateOutputColumns.
        /// </summary>
        private ReportOutputColumnInfo(ReportColumn reportColumn)
        {
            Column = reportColumn;
        }

        private string Name
        {
            get { return Column.Name; }
        }

        public ReportColumn Column { get; set; }

        /// <summary>
        /// Set only through the object initializer used for pivot total columns.
        /// </summary>
        private bool IsMatrixTotal { get; set; }

        public override string ToString()
        {
            return Name + (IsMatrixTotal ? "(Total)" : "");
        }

        /// <summary>
        /// The argument must be non-null; names are compared ordinally and the wrapped ReportColumn
        /// objects themselves are not compared.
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
        /// Generate the columns that are to be expected as output columns from the report.
        /// This depends upon the table and also the total columns.
        /// </summary>
        /// <param name="query">The query in context</param>
        /// <param name="tableColumnsCount"></param>
        /// <param name="isSupportCompactStyle"></param>
        /// <returns></returns>
        public static List<ReportOutputColumnInfo> GenerateOutputColumns(ClientQuery query, int tableColumnsCount, bool isSupportCompactStyle = false)
        {
            List<ReportOutputColumnInfo> outputColumns = new List<ReportOutputColumnInfo>();

            if (query != null)
            {
                var presentation = query.Presentation as ReportPresentationBase;
                if (presentation != null)
                {
                    var report = presentation as ReportPresentation;
                    var pivot = presentation as PivotPresentation;
                    if (report != null)
                    {
                        outputColumns.AddRange(report.OutputColumns
                            .Where(c => c.IsVisible)
                            .Select(c => new ReportOutputColumnInfo(c)));
                    }
                    else if (pivot != null)
                    {
                        // Compact layout collapses all side columns into one, and only when the
                        // caller says it can handle that.
                        bool isCompact = isSupportCompactStyle && pivot.Style.Layout == ReportLayout.Compact;

                        var sideColumns = pivot.SideColumns.Where(c => c.IsVisible).ToList();
                        // Unlike side columns, value columns are not filtered by visibility.
                        var valueColumns = pivot.ValueColumns;
                        var valueMatrixColumns = valueColumns.Where(c => c.ShowMatrixTotalColumn).ToList();

                        int sideColumnCount = isCompact ? 1 : sideColumns.Count;
                        int valueColumnCount = valueColumns.Count;
                        int valueMatrixColumnCount = valueMatrixColumns.Count;

                        if (valueColumnCount > 0)
                        {
                            // The width left after side and total columns must be split into whole
                            // blocks of value columns; e.g. 2 side, 3 value (1 with a total) and a
                            // 9-wide table gives 9-(2+1)=6, 6%3==0, so 2 blocks. An 8-wide table
                            // leaves 5, which does not divide, and the list stays empty.
                            int matrixColumnCount = tableColumnsCount - (sideColumnCount + valueMatrixColumnCount);
                            if (matrixColumnCount >= 0 && matrixColumnCount % valueColumnCount == 0)
                            {
                                int repetitions = matrixColumnCount / valueColumnCount;
                                // Each repetition yields the value columns in their original
                                // order, one block per matrix group.
                                var matrixColumns = Enumerable.Repeat(valueColumns, repetitions).SelectMany(repeat => repeat.Select(column => column));

                                if (isCompact)
                                {
                                    // The first visible side column stands for the single compact
                                    // side column.
                                    outputColumns.AddRange(sideColumns.Take(1).Select(c => new ReportOutputColumnInfo(c))
                                        .Concat(matrixColumns.Select(c => new ReportOutputColumnInfo(c))
                                        .Concat(valueMatrixColumns.Select(c => new ReportOutputColumnInfo(c) {IsMatrixTotal = true}))));
                                }
                                else
                                {
                                    outputColumns.AddRange(sideColumns.Select(c => new ReportOutputColumnInfo(c))
                                        .Concat(matrixColumns.Select(c => new ReportOutputColumnInfo(c))
                                        .Concat(valueMatrixColumns.Select(c => new ReportOutputColumnInfo(c) {IsMatrixTotal = true}))));
                                }
                            }
                        }
                        else
                        {
                            // With no value columns the table width is not checked and the result
                            // is just the visible side columns, all of them even in compact
                            // layout.
                            outputColumns.AddRange(sideColumns.Select(c => new ReportOutputColumnInfo(c))
                                .Concat(valueColumns.Select(c => new ReportOutputColumnInfo(c))));
                        }
                    }
                }
            }

            return outputColumns;
        }
    }

    #endregion
}
