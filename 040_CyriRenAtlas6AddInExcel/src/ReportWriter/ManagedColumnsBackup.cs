/*
 * Saves the R1C1 formula from the first data cell of each managed column in a report table, then
 * writes those formulas back into the rebuilt tables. Backup lines up the previous query's
 * generated output columns with the Excel table's columns by position and appends entries to the
 * list that this class itself is. Restore then finds each of the new query's managed columns among
 * those entries by name. Both steps skip the linking entirely when the number of generated columns
 * differs from the table's column count. Restore writes each formula into every given table at the
 * column's new position. Formulas the native parser recognises are refreshed through the formula
 * runner; all other formulas are autofilled down the column, with a '#'-prefixed text value as a
 * fallback. Backup only appends, so entries build up across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.AddIn.Excel.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.AddIn.Excel.ReportWriter
{
    using CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula;
    using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;
    using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;
    using CyriRen.Atlas6.Common.PCL.Query;

    /// <summary>
    /// Encapsulates the back-up procedure for managed columns.
    /// </summary>
    public class ManagedColumnsBackup : List<ManagedColumnIndex>, IReportManagedColumnsBackup
    {
        /// <summary>
        /// Creates an instance of <see cref="ManagedColumnsBackup"/>
        /// </summary>
        /// <param name="formulaHost">The formula runner host used when restoring formulas.</param>
        public ManagedColumnsBackup(IFormulaRunnerHost formulaHost)
        {
            // Kept only so that Restore can build a SingleCellFormulaRunner for refreshing native
            // formulas.
            this.FormulaHost = formulaHost;
        }

        private IFormulaRunnerHost FormulaHost { get; set; }

        /// <summary>
        /// Returns an empty list when there is no previous query or the table is not an
        /// ExcelListObject, so Backup then adds nothing.
        /// </summary>
        private static List<ManagedColumnIndex> BackupManagedColumns(IReportListObject listObject, ClientQuery previousQuery)
        {
            var managedColumnsInfo = new List<ManagedColumnIndex>();
            ExcelListObject excelListObject = listObject as ExcelListObject;
            if (previousQuery != null && excelListObject != null)
            {
                // The table's current column count is passed to GenerateOutputColumns and also
                // compared against its result, so the old query's layout must match the table's
                // width.
                int outputColumnCount = excelListObject.ListObject.ListColumns.Count;
                List<ReportOutputColumnInfo> outputColumns =
                    ReportOutputColumnInfo.GenerateOutputColumns(
                        previousQuery,
                        outputColumnCount,
                        true);

                // If the columns don't line up well then don't attempt to link the picked formulas.
                if (outputColumns.Count == outputColumnCount)
                {
                    // c is a zero-based index into outputColumns, while Excel's ListColumns
                    // collection is one-based. For example, c = 0 reads ListColumns[1].
                    for (int c = 0; c < outputColumns.Count; c++)
                    {
                        ReportColumn column = outputColumns[c].Column;
                        var managedColumn = column.Column as ManagedColumn;
                        if (managedColumn != null)
                        {
                            var listColumn = excelListObject.ListObject.ListColumns[c + 1];

                            // Only store the formula if the table has data
                            if (listColumn.DataBodyRange != null && listColumn.DataBodyRange.Count > 0)
                            {
                                // Resize[1, 1] narrows the body to its top-left cell, so only the
                                // first row's formula is stored; Restore later fills down from
                                // that one cell.
                                var formulaObj = listColumn.DataBodyRange.Resize[1, 1].FormulaR1C1;
                                // ColumnIndex records the position under the old query; Restore
                                // does not use it and recomputes each position against the new
                                // query.
                                managedColumnsInfo.Add(new ManagedColumnIndex() { Column = column, ColumnIndex = c, Formula = formulaObj });
                            }
                        }
                    }
                }
            }

            return managedColumnsInfo;
        }

        /// <inheritdoc/>
        public void Backup(ClientQuery previousQuery, IReportListObject listObject)
        {
            // The list is built separately and then appended, so entries from earlier Backup calls
            // on other tables are kept.
            var managedColumnsInfo = BackupManagedColumns(listObject, previousQuery);
            this.AddRange(managedColumnsInfo);
        }

        /// <inheritdoc/>
        public void Restore(ClientQuery query, List<IReportListObject> listObjects)
        {
            // With no tables, Restore does nothing. The first table alone decides the expected
            // column count for all of them.
            if (listObjects.Count > 0)
            {
                int excelOutputColumnCount = ((ExcelListObject)listObjects[0]).ListObject.ListColumns.Count;
                List<ReportOutputColumnInfo> outputColumns =
                    ReportOutputColumnInfo.GenerateOutputColumns(
                        query,
                        excelOutputColumnCount,
                        true);

                // Pairs each backed-up formula with its column's position in the new query, so a
                // column that has moved still gets its own formula.
                var calulcatedManagedColumns = new List<ManagedColumnIndex>();
                if (outputColumns.Count == excelOutputColumnCount)
                {
                    for (int c = 0; c < outputColumns.Count; c++)
                    {
                        ReportColumn column = outputColumns[c].Column;
                        ManagedColumn managedColumn = column.Column as ManagedColumn;
                        if (managedColumn != null)
                        {
                            // Matches by exact, case-sensitive name, and Find returns the first
                            // match. If "Margin" was backed up at position 1 and is now at
                            // position 3, the new entry gets ColumnIndex 3 and the old formula.
                            var formulaInfo = Find(item => item.Column.Name.Equals(managedColumn.Name));
                            if (formulaInfo != null)
                            {
                                calulcatedManagedColumns.Add(new ManagedColumnIndex() { Column = outputColumns[c].Column, ColumnIndex = c, Formula = formulaInfo.Formula });
                            }
                        }
                    }
                }

                // One parser and one runner are shared across all formulas and tables.
                var parser = new ExcelFormulaParser();
                var runner = new SingleCellFormulaRunner(this.FormulaHost);

                // Each formula goes into the same column position of every table, which assumes
                // all the tables share the first table's layout.
                foreach (ManagedColumnIndex formula in calulcatedManagedColumns)
                {
                    foreach (var listObject in listObjects)
                    {
                        int listColumnIndex = formula.ColumnIndex + 1; /* Per ListColumn (indexed by 1) is array (indexed by 0) offsetted.*/
                        Microsoft.Office.Interop.Excel.ListColumn listColumn = ((ExcelListObject)listObject).ListObject.ListColumns[listColumnIndex];
                        // Tables with no data rows have no body range to write into, so they are
                        // skipped.
                        if (listColumn.DataBodyRange == null)
                        {
                            continue;
                        }

                        Microsoft.Office.Interop.Excel.Range dataBodyRange = listColumn.DataBodyRange.Resize[1, 1];
                        // An empty stored formula leaves the column untouched.
                        if (!string.IsNullOrEmpty(formula.Formula))
                        {
                            // A formula is treated as native when the parser finds any native
                            // function in it. In that case it is written to the first cell and the
                            // whole body range is refreshed through the runner, with no autofill.
                            if (parser.ParseNativeFormula(formula.Formula).Any())
                            {
                                dataBodyRange.FormulaR1C1 = formula.Formula;
                                runner.RefreshNativeFormulasInRange((IFormulaRange)ExcelRange.Create(listColumn.DataBodyRange));
                            }
                            else
                            {
                                // Attempt to insert formula into the table. If there is an error prefix the formula with '#'.
                                // If inserting the formula still fails then throw an exception.
                                try
                                {
                                    dataBodyRange.FormulaR1C1 = formula.Formula;
                                }
                                catch (Exception)
                                {
                                    try
                                    {
                                        dataBodyRange.Value2 = $"#{formula.Formula}";
                                    }
                                    catch (Exception ex)
                                    {
                                        // The Excel error is kept as the inner exception. The
                                        // throw stops Restore for all remaining formulas and
                                        // tables.
                                        throw new Exception($"Failed to insert managed column's formula: '{formula.Formula}'", ex);
                                    }
                                }

                                // Autofill table if there are at least 2 rows of data.
                                try
                                {
                                    // The column's body is one column wide, so Count is its row
                                    // count; with 5 rows, the first cell fills down over all 5.
                                    // This also runs after the '#' text fallback, so that text
                                    // gets copied down as well.
                                    if (listColumn.DataBodyRange.Count > 1)
                                    {
                                        dataBodyRange.AutoFill(listColumn.DataBodyRange, Microsoft.Office.Interop.Excel.XlAutoFillType.xlFillDefault);
                                    }
                                }
                                catch (Exception)
                                {
                                    throw new Exception($"Failed to autofill table: {listObject.Name}");
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
