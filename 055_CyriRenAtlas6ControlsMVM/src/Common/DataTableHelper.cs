/*
 * Builds System.Data tables whose columns mirror either the columns of a union query or the
 * columns of an upload template. Every column is named "col" plus its zero-based position, so
 * GenerateDataColumnName(i) finds the column for item i, and the human-readable label goes into
 * Caption. BuildDataTable(IQueryResult) creates the schema from the result's union query first and
 * then copies every row read from the result into it. The upload variant appends untyped columns
 * to a table the caller supplies and can give each one a parenthesised default value.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;


namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public static class DataTableHelper
    {
        /// <summary>
        /// Returns a table with no columns and no rows.
        /// </summary>
        public static DataTable CreateSample()
        {
            return new DataTable();
        }

        public static DataTable BuildDataTable(IQueryResult result)
        {
            // The schema has to exist before PopulateResult runs, because rows come from NewRow
            // and are filled by position.
            var dataTable = BuildDataTable(result.UnionQuery);
            PopulateResult(result, dataTable);
            return dataTable;
        }

        public static DataTable BuildDataTable(IUnionQuery query)
        {
            var dataTable = new DataTable();

            for (var i = 0; i < query.Columns.Count; i++)
            {
                var queryColumn = query.Columns[i];
                // The column type comes from the query column's computed type, so the table's
                // types follow any calculated column.
                var dataType = queryColumn.GetComputedType().DataType();

                // The caption is chosen in order: CustomLabel, then Label, then the field's Label
                // for FieldColumn only. Any other column type with both labels empty ends up with
                // an empty caption.
                var columnLabel = String.IsNullOrEmpty(queryColumn.CustomLabel)
                    ? queryColumn.Label
                    : queryColumn.CustomLabel;

                if (String.IsNullOrEmpty(columnLabel) && queryColumn is FieldColumn)
                {
                    columnLabel = ((FieldColumn) queryColumn).Field.Label;
                }

                // Example: the query column at index 3 becomes table column "col3", so table
                // column i always corresponds to query column i.
                var dataColumn = new DataColumn(GenerateDataColumnName(i), dataType)
                {
                    Caption = columnLabel
                };

                dataTable.Columns.Add(dataColumn);
            }

            return dataTable;
        }

        public static string GenerateDataColumnName(int index)
        {
            return String.Format("col{0}", index);
        }

        private static void PopulateResult(IQueryResult result, DataTable table)
        {
            // InitReader must run before the Read loop starts.
            result.InitReader();
            while (result.Read())
            {
                var dataRow = table.NewRow();
                // ItemArray is assigned by position, so the order of ColumnNames must match the
                // table's column order. More values than columns makes ItemArray throw
                // ArgumentException, and each value must convert to its column's type.
                dataRow.ItemArray = result.ColumnNames.Select(result.GetValue).ToArray();
                table.Rows.Add(dataRow);
            }
        }


        /// <summary>
        /// Columns are appended as col0, col1, … to the given table, so it must not already hold
        /// those names, because DataColumnCollection.Add rejects duplicate names.
        /// </summary>
        public static void AddUploadColumnsToDataTable(UploadTemplate template, DataTable table)
        {
            for (var i = 0; i < template.Columns.Count; i++)
            {
                var column = template.Columns[i];

                // The caption falls back to the field's Name when its Label is empty.
                var label = column.Field.Label;
                if (String.IsNullOrEmpty(label))
                {
                    label = column.Field.Name;
                }

                var columnName = GenerateDataColumnName(i);

                // Only the first matching case applies, in this order: parent field name, then
                // child field key, then number sequence.
                var labelToAdd = String.Empty;
                if (column.HasParentFieldName)
                {
                    labelToAdd = String.Format("({0})", column.ParentFieldName);
                }
                else if (column.HasChildFieldKey)
                {
                    var childColumn = template.Query.GetField(column.ChildFieldKey);
                    // Falls back to the raw key when the query has no such field. Example: key "K"
                    // that cannot be resolved gives "(K)".
                    var childColumnLabel = childColumn?.Name ?? column.ChildFieldKey;
                    labelToAdd = String.Format("({0})", childColumnLabel);
                }
                else if (column.IsNumberSequence)
                {
                    string parameterName;
                    // A number-sequence column gets a default only when the field carries a
                    // "NumberSequence" attribute; without it the column has no default.
                    var isParameter = column.Field.Attributes.TryGetValue("NumberSequence", out parameterName);
                    if (isParameter)
                    {
                        labelToAdd = String.Format("({0})", parameterName);
                    }
                }

                // No type is given, so the column takes DataColumn's default type of string.
                var dataColumn = new DataColumn(columnName);
                dataColumn.Caption = label;
                if (!String.IsNullOrEmpty(labelToAdd))
                {
                    // The default fills this column in every row created afterwards with NewRow.
                    dataColumn.DefaultValue = labelToAdd;
                }

                table.Columns.Add(dataColumn);
            }
        }
    }
}
