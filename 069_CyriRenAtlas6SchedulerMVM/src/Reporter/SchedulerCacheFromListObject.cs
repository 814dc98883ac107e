/*
 * Provides local-table schema and data to the cache layer from a named table in a workbook. A
 * table name is resolved to a range and then to the table (list object) on it. From there, an
 * entity is inferred from the table's columns, or the data rows are read as object arrays typed by
 * an entity's fields. Type inference samples a few non-empty cells per column and leaves naming
 * and type rules to LocalTableCacheOperations. Data is read as one block of values and converted
 * column by column: serial numbers become DateTime for date fields, several forms become Time for
 * time fields, and everything else goes through Convert.ChangeType. Interactive creation throws
 * NotSupportedException.
 */
using CyriRen.Atlas6.CommonClient.AddIn;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.AtlasType;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Scheduler.MVM.Reporter.API;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter
{
    public class SchedulerCacheFromListObject : ICacheFromLocalTable
    {
        public SchedulerCacheFromListObject(AsposeWorkbook workbook)
        {
            Workbook = workbook;
        }

        private AsposeWorkbook Workbook { get; }
        public ClientQuery CreateCacheQueryFromLocalTable()
        {
            throw new NotSupportedException("Does not support interactive create ");
        }

        public LocalTableData GetLocalTableData(string tableName, Entity entity)
        {
            // A missing range and a range with no table both produce the same message.
            var asposeRange = this.Workbook.GetRange(tableName);
            var noTableErrorMessage = $"Local table '{tableName}' does not exist.";

            if (asposeRange == null)
            {
                throw new NullReferenceException(noTableErrorMessage);
            }

            var asposeListObject = asposeRange.GetListObject();
            if (asposeListObject == null)
            {
                throw new NullReferenceException(noTableErrorMessage);
            }

            // Any conversion failure is rethrown with the table name in the message and the
            // original exception as inner.
            try
            {
                var rows = GetTableData(entity, asposeListObject);
                return new LocalTableData()
                {
                    Data = rows,
                };
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to extract data from local table '{tableName}'", ex);
            }
        }

        public Entity GetLocalTableEntity(string tableName)
        {
            var range = GetRange(tableName);
            if (range != null)
            {
                var asposeListObject = range.GetListObject();
                return CreateEntityFromListObject(tableName, asposeListObject);
            }

            return null;
        }

        private AsposeRange GetRange(string address)
        {
            return this.Workbook.GetRange(address);
        }

        /// <summary>
        /// The field index doubles as the column index, so the entity's field order has to follow
        /// the table's column order.
        /// </summary>
        private List<object[]> GetTableData(Entity entity, AsposeListObject asposeListObject)
        {
            var rows = new List<object[]>();
            var range = asposeListObject.ListObject.DataRange;
            var rowCount = range.RowCount;
            var fields = entity.Fields.Values.ToList();
            var numFields = fields.Count;

            // Rows are allocated up front so they can be filled column by column. If the values
            // are not a 2D array, every cell stays null.
            for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                var row = new object[numFields];
                rows.Add(row);
            }

            // The whole data range is read in one call and indexed [row, column] from 0. "as"
            // yields null for any value that is not a 2D array.
            var rangeValues = range.Value as object[,];

            for (var index = 0; index < fields.Count; index++)
            {
                var field = fields[index];
                var fieldType = field.GetFieldType();
                var dataType = TypeUtil.DataType(fieldType);

                if (rangeValues != null)
                {
                    if (fieldType == "Date" || fieldType == "DateTime")
                    {
                        for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
                        {
                            var value = rangeValues[rowIndex, index];
                            // Date cells arrive as serial numbers; for example, 0.5 becomes 30 Dec
                            // 1899 at 12:00. Values of other types pass through unchanged.
                            if (value is double)
                            {
                                value = DateTime.FromOADate((double)value);
                            }

                            rows[rowIndex][index] = value;
                        }
                    }
                    else if (fieldType == "Time")
                    {
                        for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
                        {
                            var value = rangeValues[rowIndex, index];
                            // The checks run in sequence on the value as converted so far. A
                            // string or DateTime becomes a Time and then fails the later checks. A
                            // double becomes a DateTime and then, at the last check, a Time; for
                            // example, 0.75 gives 18:00.
                            if (value is string)
                            {
                                value = new Time((string)value);
                            }
                            if (value is double)
                            {
                                value = new Time(DateTime.FromOADate((double)value));
                            }
                            if (value is DateTime)
                            {
                                value = new Time((DateTime)value);
                            }

                            rows[rowIndex][index] = value;
                        }
                    }
                    else
                    {
                        for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
                        {
                            var value = rangeValues[rowIndex, index];
                            // Nulls stay null. Other values are converted to the type from
                            // TypeUtil.DataType, and a value that cannot convert throws;
                            // GetLocalTableData wraps that exception.
                            if (value != null)
                            {
                                value = Convert.ChangeType(value, dataType);
                            }

                            rows[rowIndex][index] = value;
                        }
                    }
                }
            }

            return rows;
        }

        private Entity CreateEntityFromListObject(string entityName, AsposeListObject listObject)
        {
            // The caller's name becomes the entity name, while the table's own name is kept as the
            // table reference.
            var tableReference = listObject.Name;
            var columns = GetListObjectColumns(listObject);

            return LocalTableCacheOperations.CreateEntityFromListObject(entityName, tableReference, columns);
        }

        private static List<LocalTableColumn> GetListObjectColumns(AsposeListObject listObject)
        {
            List<LocalTableColumn> columns = new List<LocalTableColumn>();
            for (var columnIndex = 0; columnIndex < listObject.ColumnCount; columnIndex++)
            {
                var listColumn = listObject.GetColumnByIndex(columnIndex);
                // The header is cleaned into a usable column name, and the raw header is kept as
                // the description.
                var name = LocalTableCacheOperations.GetValidColumnName(listColumn.Name);
                var dataType = GetColumnDataType(listColumn);
                var description = listColumn.Name;
                columns.Add(new LocalTableColumn(name, description, dataType));
            }

            return columns;
        }

        private static string GetColumnDataType(AsposeListColumn column)
        {
            string dataType = null;
            // Null cells are skipped without counting, so a mostly empty column may be walked to
            // its end.
            var cells = column.DataBodyRange.EnumerateCells();
            const int maximumCellsToCheck = 5;
            bool allZeros = false;
            bool allOnesOrZeros = false;
            var index = 0;

            foreach (var cell in cells)
            {
                var value = cell.Value;

                if (value != null)
                {
                    // A DateTime value sets the type before CheckCellValueType sees it. The loop
                    // stops as soon as that call returns true.
                    if (IsDateColumn(value))
                    {
                        dataType = "DateTime";
                    }

                    if (LocalTableCacheOperations.CheckCellValueType(value, ref dataType, ref allZeros, ref allOnesOrZeros))
                    {
                        break;
                    }
                    index++;
                }

                // The index rises after each non-null cell, so the loop stops once six non-null
                // cells have been checked.
                if (index > maximumCellsToCheck)
                {
                    break;
                }
            }

            // The final type comes from the sampled type plus the two flags that
            // CheckCellValueType updated.
            dataType = LocalTableCacheOperations.FallbackColumnDataType(dataType, allZeros, allOnesOrZeros);

            return dataType;
        }

        private static bool IsDateColumn(object cell)
        {
            return cell is DateTime;
        }
    }
}
