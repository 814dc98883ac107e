/*
 * Carries managed-column formulas across a table refresh. Backup reads them from the table built
 * for the previous query and appends them to this list. Restore later matches them by column name
 * against the new query's layout and writes them into every data cell of each given table.
 * Formulas are stored in R1C1 form so one copy fits every row. Column positions are trusted only
 * when the generated output column count equals the table's column count; otherwise nothing is
 * backed up or restored.
 */
using Aspose.Cells;
using Aspose.Cells.Tables;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.Hosts.Reporting
{
    public class ManagedColumnsBackup : List<ManagedColumnIndex>, IReportManagedColumnsBackup
    {
        /// <summary>
        /// Samples one cell per managed column: the first data row, which is one below the header
        /// when headers are shown. A formula there is converted to R1C1 relative to that cell,
        /// while a cell without a formula keeps its raw Formula value. A null list object or query
        /// gives an empty list; a list object of another type throws on the cast.
        /// </summary>
        private static List<ManagedColumnIndex> BackupManagedColumns(IReportListObject inListObject, ClientQuery previousQuery)
        {
            API.AsposeListObject listObject = (API.AsposeListObject)inListObject;
            List<ManagedColumnIndex> managedColumns = new List<ManagedColumnIndex>();
            if (previousQuery != null && listObject != null)
            {
                int numOutputColumns = listObject.ListObject.ListColumns.Count;

                List<ReportOutputColumnInfo> outputColumns = ReportOutputColumnInfo.GenerateOutputColumns(previousQuery, numOutputColumns, true);
                // Output columns are paired with table columns by index, so any count mismatch
                // skips the whole backup.
                if (outputColumns.Count() == numOutputColumns)
                {
                    for (int x = 0; x < outputColumns.Count; x++)
                    {
                        ReportColumn column = outputColumns[x].Column;

                        if (column.Column is ManagedColumn)
                        {
                            Range range = listObject.ListObject.ListColumns[x].Range;
                            if (range.RowCount > 0)
                            {
                                int dataRow = range.FirstRow;
                                if (listObject.ShowHeaders)
                                {
                                    dataRow++;
                                }
                                Cell dataCell = range.Worksheet.Cells[dataRow, range.FirstColumn];
                                string formula = dataCell.Formula;

                                if (dataCell.IsFormula)
                                {
                                    formula = CellsHelper.ConvertA1FormulaToR1C1(dataCell.Formula, dataCell.Row, dataCell.Column);
                                }
                                managedColumns.Add(new ManagedColumnIndex() { Column = column, ColumnIndex = x, Formula = formula });
                            }
                        }
                    }
                }
            }
            return managedColumns;
        }

        /// <summary>
        /// Appends rather than replaces, so repeated calls accumulate records and Restore's name
        /// lookup takes the first one stored.
        /// </summary>
        public void Backup(ClientQuery previousQuery, IReportListObject listObject)
        {
            List<ManagedColumnIndex> managedColumns = BackupManagedColumns(listObject, previousQuery);
            this.AddRange(managedColumns);
        }

        /// <summary>
        /// Only the first table maps the new query's columns to indexes. Each recovered formula is
        /// then written at that same index in every table passed in. An empty list does nothing.
        /// </summary>
        public void Restore(ClientQuery query, List<IReportListObject> listObjects)
        {
            if (listObjects.Count > 0)
            {
                //Work out columns in new query & find associated indexes
                IReportListObject listObject = listObjects[0];

                API.AsposeListObject _listObject = (API.AsposeListObject)listObject;

                int numColumnsInTable = _listObject.ListObject.ListColumns.Count;

                List<ReportOutputColumnInfo> columns = ReportOutputColumnInfo.GenerateOutputColumns(query, numColumnsInTable, true);


                List<ManagedColumnIndex> newManagedColumns = new List<ManagedColumnIndex>();
                if (columns.Count == numColumnsInTable)
                {
                    for (int colIndex = 0; colIndex < columns.Count; colIndex++)
                    {
                        ReportColumn column = columns[colIndex].Column;

                        if (column.Column is ManagedColumn)
                        {
                            // Matches by name, so a managed column that moved to another position
                            // still gets its formula. Managed columns missing from the backup are
                            // left untouched.
                            ManagedColumnIndex existingRecord = this.Find(delegate (ManagedColumnIndex item)
                            {
                                return item.Column.Name.Equals(((ManagedColumn)column.Column).Name);
                            });

                            if (existingRecord != null)
                            {
                                newManagedColumns.Add(new ManagedColumnIndex() { Column = column, ColumnIndex = colIndex, Formula = existingRecord.Formula });
                            }
                        }
                    }
                }


                foreach (ManagedColumnIndex columnInfo in newManagedColumns)
                {
                    foreach (IReportListObject listObj in listObjects)
                    {
                        int columnIndex = columnInfo.ColumnIndex;

                        ListObject listObject1 = ((API.AsposeListObject)listObj).ListObject;
                        ListColumn managedListColumn = listObject1.ListColumns[columnIndex];

                        if (!string.IsNullOrEmpty(columnInfo.Formula))
                        {
                            // Row indexes are relative to the column range. With headers and
                            // totals shown and a RowCount of 12, rows 1 to 10 receive the formula,
                            // skipping the header at 0 and the totals row at 11.
                            int dataStart = 0;
                            if (listObj.ShowHeaders)
                            {
                                dataStart++;
                            }
                            int dataEnd = managedListColumn.Range.RowCount;
                            if (listObject1.ShowTotals)
                            {
                                dataEnd--;
                            }
                            for (int row = dataStart; row < dataEnd; row++)
                            {
                                //Add the formula to all of the cells
                                Cell cell = managedListColumn.Range[row, 0];

                                // If Aspose rejects the formula, its text is written as a plain
                                // value prefixed with "#". Only when that also fails does the
                                // restore throw, with an exception that carries the formula.
                                try
                                {
                                    cell.R1C1Formula = columnInfo.Formula;
                                }
                                catch (Exception)
                                {
                                    try
                                    {
                                        cell.Value = "#" + columnInfo.Formula;
                                    }
                                    catch (Exception x)
                                    {
                                        throw new Exception(string.Format("Failed to insert managed column's formula: '{0}'", columnInfo.Formula), x);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
