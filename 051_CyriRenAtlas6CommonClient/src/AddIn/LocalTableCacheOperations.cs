/*
 * Turns a local worksheet table into a cached query and a matching metadata entity.
 * CheckCellValueType takes the column type and its two number flags by ref, so one set of
 * variables can gather evidence over several cells. FallbackColumnDataType then turns whatever is
 * still unresolved into a final type. GetValidColumnName makes names safe to use as field names. A
 * list of LocalTableColumn values then drives both GenerateLocalTableCacheQuery and
 * CreateEntityFromListObject, and the two create fields from it in the same order.
 */
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CyriRen.Atlas6.CommonClient.AddIn
{
    public class LocalTableData
    {
        public List<object[]> Data { get; set; }
    }

    public class LocalTableCacheOperations
    {
        /// <summary>
        /// Returns true once a type is known. That includes a type already held in columnDataType
        /// from an earlier call, even when this cell (for example a null) matches no case. Double
        /// and decimal values only set a type when they have a fractional part; whole numbers just
        /// raise the flags and leave the choice to FallbackColumnDataType.
        /// </summary>
        public static bool CheckCellValueType(Object cellValue, ref string columnDataType, ref bool isNumber, ref bool isLong)
        {
            if (cellValue is string)
            {
                columnDataType = "String";
            }
            else if (cellValue is int)
            {
                columnDataType = "Integer";
            }
            else if (cellValue is long)
            {
                columnDataType = "Int64";
            }
            else if (cellValue is double || cellValue is decimal)
            {
                // Example: 3.5 gives isNumber true, isLong false and "Real". 3.0 has no fraction,
                // so the type stays as it was. 3000000000 exceeds int.MaxValue, so it sets isLong,
                // which the fallback turns into "Int64". Zero is skipped by the first Epsilon
                // test.
                isNumber = true;
                var number = Convert.ToDouble(cellValue);
                isLong = number > int.MaxValue;
                if (Math.Abs(number) > double.Epsilon && Math.Abs(number % 1) > double.Epsilon)
                    columnDataType = "Real";
            }
            else if (cellValue is DateTime)
            {
                columnDataType = "DateTime";
                return true;
            }

            if (columnDataType != null) return true;
            return false;
        }

        public static string FallbackColumnDataType(string columnDataType, bool isNumber, bool isLong)
        {
            // A type set earlier always wins. Otherwise numbers that were only seen as whole
            // become "Integer", or "Int64" once any was too large, and everything else becomes
            // "String".
            if (columnDataType == null)
            {
                if (isNumber)
                    columnDataType = isLong ? "Int64" : "Integer";
                else
                    columnDataType = "String";
            }
            return columnDataType;
        }

        public static string GetValidColumnName(string columnName)
        {
            // The lazy +? matches one character at a time, so each non-word character becomes its
            // own underscore. For example, "Unit Price ($)" becomes "Unit_Price____".
            return Regex.Replace(columnName, @"[^\w\d_]+?", "_");
        }

        /// <summary>
        /// Builds a cache query with one union and one master query over a local-document server
        /// query. That query reads a single entity data source bound to the local table, and the -1
        /// is passed straight to DataSource.Create.
        /// </summary>
        public static ClientQuery GenerateLocalTableCacheQuery(string tableName, List<LocalTableColumn> columns)
        {
            var newQuery = ClientQuery.CreateCache();
            newQuery.ContentControlTitle = tableName;

            var unionQuery = new UnionQuery();
            newQuery.UnionQuery = unionQuery;
            // Cleared so the single master query added below is the union's only one.
            unionQuery.MasterQueries.Clear();

            var serverQuery = new ServerQuery();
            serverQuery.DataConnection = DataConnection.CreateLocalDocumentConnection();

            var masterQuery = new MasterQuery(serverQuery);
            unionQuery.MasterQueries.Add(masterQuery);

            var ds = DataSource.Create(DataSourceType.Entity, tableName, tableName, -1);
            ds.SetLocalTable(tableName);
            serverQuery.AddDataSource(ds);

            for (int i = 0; i < columns.Count; i++)
            {
                var column = columns[i];
                var fieldName = column.Name;
                var type = column.Type;
                var label = column.Label;
                var output = FieldOutputField.Create(ds, fieldName, label, type);
                // Each column becomes an output field on the data source. The same Column object
                // is added to both the master and union column lists, which keeps them in column
                // order.
                ds.OutputFields.Add(output.Key, output);
                var singleColumn = Column.CreateFieldColumn(serverQuery, output);
                masterQuery.Columns.Add(singleColumn);
                unionQuery.Columns.Add(singleColumn);
            }

            return newQuery;
        }

        public static Entity CreateEntityFromListObject(string entityName, string entityLabel, List<LocalTableColumn> columns)
        {
            var entity = new Entity()
                .SetName(entityName)
                .SetLabel(entityLabel);
            // Marks the entity as local. Fields are keyed by column name, so name, label and type
            // line up with the query built above.
            entity.DsType = DataSourceType.Local;

            foreach (var column in columns)
            {
                var field = new EntityField()
                    .SetName(column.Name)
                    .SetLabel(column.Label)
                    .SetFieldType(column.Type);
                entity.Fields[column.Name] = field;
            }

            return entity;
        }

    }

    public class LocalTableColumn
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }

        public LocalTableColumn(string name, string label, string type)
        {
            Name = name;
            Label = label;
            Type = type;
        }
    }
}
