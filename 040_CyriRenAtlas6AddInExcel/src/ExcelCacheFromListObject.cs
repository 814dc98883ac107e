/*
 * Builds local-cache queries and entities from Excel tables (ListObjects) and reads table rows out
 * as typed values. CreateCacheQueryFromLocalTable asks the user to pick a range, finds the table
 * there, and generates a cache query. The query is named after a report query at that range or,
 * failing that, after the table. GetLocalTableEntity describes a named table as an entity, and
 * GetLocalTableData reads the table body using that entity's fields. Column types are guessed by
 * sampling cells, and COM objects obtained along the way are handed to a ComManager that each
 * method disposes on exit.
 */
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.AddIn.Excel.Common;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.AtlasType;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;


namespace CyriRen.Atlas6.AddIn.Excel;

public class ExcelCacheFromListObject : ICacheFromLocalTable
{
    public ExcelCacheFromListObject(ThisAddIn addIn, Microsoft.Office.Interop.Excel.Application application)
    {
        AddIn = addIn;
        Application = application;
    }

    private ThisAddIn AddIn { get; set; }
    private Microsoft.Office.Interop.Excel.Application Application { get; set; }

    /// <summary>
    /// Returns null when the pick is cancelled or empty or the range holds no table. It also
    /// returns null when any step throws; that exception is logged instead of propagated.
    /// </summary>
    public ClientQuery? CreateCacheQueryFromLocalTable()
    {
        using var com = new ComManager();
        ClientQuery? result = null;

        try
        {
            string tableRange = AddIn.PickRange("Pick table to create a cache from");
            if (!string.IsNullOrEmpty(tableRange))
            {
                Range range = com.Add(AtlasFormulas.ExcelCore.GetRange(tableRange, Application));
                ListObject listObject = com.Add(AtlasFormulas.ExcelCore.GetListObject(range));
                // The first query with a ReportPresentation at the picked range, if any, supplies
                // the cache name.
                ClientQuery? tableQuery = AddIn.GetQueriesAtSelection(range).FirstOrDefault(item => item?.Presentation is ReportPresentation);
                if (listObject != null)
                {
                    result = CreateQueryFromListObject(listObject, tableQuery);
                }
            }
        }
        catch (Exception ex)
        {
            AtlasEventLog.Write("Failed to create local cache", ex, System.Diagnostics.EventLogEntryType.Error);
        }

        return result;
    }

    /// <summary>
    /// A missing range or a missing table both raise NullReferenceException with the same message.
    /// Errors during extraction are wrapped in an exception that names the table.
    /// </summary>
    public LocalTableData GetLocalTableData(string tableName, Entity entity)
    {
        using var com = new ComManager();
        var target = String.Format("Local table '{0}' does not exist.", tableName);
        var range = com.Add(AtlasFormulas.ExcelCore.GetRange(tableName, Application));
        if (range == null)
        {
            throw new NullReferenceException(target);
        }

        var listObject = com.Add(AtlasFormulas.ExcelCore.GetListObject(range));
        if (listObject == null)
        {
            throw new NullReferenceException(target);
        }

        try
        {
            var tableData = GetTableData(entity, listObject);
            return new LocalTableData { Data = tableData };
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to extract data from local table '{tableName}'", ex);
        }
    }

    /// <summary>
    /// Returns null only when the name does not resolve to a range.
    /// </summary>
    public Entity? GetLocalTableEntity(string tableName)
    {
        using var com = new ComManager();

        var range = com.Add(AtlasFormulas.ExcelCore.GetRange(tableName, Application));
        if (range != null)
        {
            var listObject = com.Add(AtlasFormulas.ExcelCore.GetListObject(range));
            return CreateEntityFromListObject(tableName, listObject);
        }

        return null;
    }

    /// <summary>
    /// Builds a grid of rowCount by field-count rows first, then fills it column by column. Field N
    /// is read from table column N+1 because ListColumns is 1-based, so the entity's field order
    /// must match the table's column order.
    /// </summary>
    private List<object[]> GetTableData(Entity entity, ListObject listObject)
    {
        using var com = new ComManager();
        var result = new List<object[]>();

        var bodyRange = com.Add(com.Add(listObject).DataBodyRange);
        // A table with no data body yields an empty list.
        if (bodyRange == null)
        {
            return result;
        }
        var rowCount = com.Add(bodyRange.Rows).Count;

        var fields = entity.Fields.Values.ToList();
        var cellCount = fields.Count;
        for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
        {
            object[] outRow = new object[cellCount];
            result.Add(outRow);
        }

        for (var fieldIndex = 0; fieldIndex < fields.Count; fieldIndex++)
        {
            string type = fields[fieldIndex].GetFieldType();
            Type attributeType = TypeUtil.DataType(type);

            var column = com.Add(listObject.ListColumns[fieldIndex + 1]);
            var columnData = com.Add(column.DataBodyRange).Value2;
            // A column whose Value2 is null leaves its slot null in every row.
            if (columnData != null)
            {
                object[,] arrVals;
                // A single-cell body returns a scalar rather than a 2D array, so it is wrapped in
                // a 1x1 array to share the loops below.
                if (columnData.GetType().IsArray == false)
                {
                    arrVals = new object[1, 1];
                    arrVals[0, 0] = columnData;
                }
                else
                {
                    arrVals = (object[,])columnData;
                }

                // The array from Excel and the wrapped 1x1 array can have different lower bounds,
                // so indexing adds them. With bounds (1,1), row 0 reads arrVals[1, 1]; with the
                // wrapped array it reads arrVals[0, 0].
                int i = arrVals.GetLowerBound(0);
                int j = arrVals.GetLowerBound(1);
                if (type == "Date" || type == "DateTime")
                {
                    for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
                    {
                        object value = arrVals[rowIndex + i, j];
                        // Serial numbers are converted as OLE Automation dates, where the
                        // fractional part is the time of day, so .5 means noon. Text is parsed
                        // with the current culture, and other values pass through unchanged.
                        if (value is double doubleValue)
                        {
                            value = DateTime.FromOADate(doubleValue);
                        }
                        else if (value is string stringValue)
                        {
                            value = DateTime.Parse(stringValue);
                        }
                        result[rowIndex][fieldIndex] = value;
                    }
                }
                else if (type == "Time")
                {
                    for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
                    {
                        object value = arrVals[rowIndex + i, j];
                        // Text, serial numbers and DateTime values each become a Time; anything
                        // else is stored as read.
                        if (value is string stringValue1)
                        {
                            value = new Time(stringValue1);
                        }
                        if (value is double x)
                        {
                            value = new Time(DateTime.FromOADate(x));
                        }
                        if (value is DateTime dateTimeValue)
                        {
                            value = new Time(dateTimeValue);
                        }
                        result[rowIndex][fieldIndex] = value;
                    }
                }
                else
                {
                    for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
                    {
                        object value = arrVals[rowIndex + i, j];
                        if (value != null)
                        {
                            // Other fields are converted to the CLR type mapped from the field
                            // type. Null cells stay null, and a value that cannot be converted
                            // throws, which GetLocalTableData wraps.
                            value = Convert.ChangeType(value, attributeType);
                        }
                        result[rowIndex][fieldIndex] = value;
                    }
                }
            }
        }
        return result;
    }

    private ClientQuery? CreateQueryFromListObject(ListObject listObject, ClientQuery? tableQuery)
    {
        var columns = GetListObjectColumns(listObject);
        // The report query's content control title is used as the table name; a null, empty or
        // whitespace title falls back to the ListObject name.
        var tableName = tableQuery?.ContentControlTitle;
        if (String.IsNullOrWhiteSpace(tableName))
        {
            tableName = listObject.Name;
        }

        return LocalTableCacheOperations.GenerateLocalTableCacheQuery(tableName, columns);
    }

    private Entity CreateEntityFromListObject(string entityName, ListObject listObject)
    {
        string tableName = listObject.Name;
        var columns = GetListObjectColumns(listObject);
        return LocalTableCacheOperations.CreateEntityFromListObject(entityName, tableName, columns);
    }

    private static List<LocalTableColumn> GetListObjectColumns(ListObject listObject)
    {
        List<LocalTableColumn> result = new List<LocalTableColumn>();
        using ComManager com = new ComManager();
        // Each header is turned into a valid column name, while the original header text is kept
        // as the caption.
        foreach (ListColumn column in listObject.ListColumns)
        {
            com.Add(column);
            string columnName = LocalTableCacheOperations.GetValidColumnName(column.Name);
            string caption = column.Name;
            string columnTypeString = GetColumnDataType(com, column);
            result.Add(new LocalTableColumn(columnName, caption, columnTypeString));
        }

        return result;
    }

    /// <summary>
    /// The type is inferred from the first non-empty cells, and empty cells are not counted. A cell
    /// formatted exactly m/d/yyyy sets DateTime, and CheckCellValueType may end the scan early.
    /// Otherwise the loop stops after the sixth non-empty cell, because count must exceed 5.
    /// </summary>
    private static string GetColumnDataType(ComManager com, ListColumn column)
    {
        string? retVal = null;

        var dataBodyRange = com.Add(column.DataBodyRange);
        var cells = com.Add(dataBodyRange.Cells);
        bool hasBoolean = false;
        bool hasString = false;
        int count = 0;
        foreach (Range cell in cells)
        {
            com.Add(cell);
            object val = cell.Value2;
            if (val != null)
            {
                if (IsDateColumn(cell))
                {
                    retVal = "DateTime";
                }

                //Get value type from current cell
                if (LocalTableCacheOperations.CheckCellValueType(val, ref retVal, ref hasBoolean, ref hasString))
                {
                    break;
                }

                count += 1;
                if (count > 5)
                    break;
            }
        }

        // FallbackColumnDataType settles the final type from the sampled result and the boolean
        // and string flags seen.
        retVal = LocalTableCacheOperations.FallbackColumnDataType(retVal, hasBoolean, hasString);
        return retVal;
    }

    /// <summary>
    /// True only when the cell's number format is exactly the string m/d/yyyy; other date formats
    /// are not matched here.
    /// </summary>
    private static dynamic IsDateColumn(Range cell)
    {
        dynamic result = (cell.NumberFormat != null &&
                         cell.NumberFormat.Equals("m/d/yyyy"));
        return result;
    }
}
