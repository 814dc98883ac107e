/*
 * Shared formatting helpers used by report writers. They apply format strings without letting a
 * bad format fail the output, and turn column definitions into header text. Matrix headers join
 * the formatted top column values with " - " and add the value column label only when the pivot
 * has more than one value column. Duplicate header names can also be made unique with numeric
 * suffixes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.PCL.Report.Presentation
{
    /// <summary>
    /// Helper class for Report Writers.
    /// </summary>
    public  static class ReportWriterHelper
    {
        public const string EmptyTableHeader = "(blank)";
        public const string NullTableHeader = "(null)";
        private const string MatrixHeaderSeparator = " - "; 
        private const string Total = "Total";
      
        /// <summary>
        /// Applies a composite format such as "{0:N2}" to one value. For example, 3.14159 becomes
        /// "3.14". An empty or null format returns the value unchanged.
        /// </summary>
        public static object FormatValue(string format, object value)
        {
            try
            {
                object result;
                if (!string.IsNullOrEmpty(format))
                {
                    result = string.Format(format, value);
                }
                else
                {
                    result = value;
                }
                return result;
            }
            catch (Exception)
            {
                // A format that throws falls back to the raw value, so one bad format string does
                // not stop the report.
                return value;

            }
        }

        /// <summary>
        /// Returns the parts of one header. A plain column gives its label. A cross column gives
        /// one formatted value per top level, plus the value label if requested. A total column
        /// gives "Total" or "Total &lt;label&gt;". Any other definition type gives an empty list,
        /// which becomes an empty header.
        /// </summary>
        public static List<object> FormatColumnHeaderData(ColumnDefinition columnDefinition, bool isIncludeValueLabel,
                                                                 Func<ReportColumn, object, object> formatData)
        {
            var formattedValues = new List<object>();
            if (columnDefinition is ReportColumnDefinition)
            {
                formattedValues.Add(columnDefinition.OutputColumn.Label);
            }
            else if (columnDefinition is MatrixCrossColumnDefinition)
            {
                var matrixColumnDefinition = (MatrixCrossColumnDefinition)columnDefinition;
                for (int i = 0; i < matrixColumnDefinition.TopColumns.Count; i++)
                {
                    var topColumn = matrixColumnDefinition.TopColumns[i];
                    var value = matrixColumnDefinition.TopColumnValues[i];

                    // Get the column in the client query and translate the value to it's formatted value (parameter metadata)
                    var formattedValue = formatData(topColumn.Field, value);

                    formattedValues.Add(formattedValue);
                }

                if (isIncludeValueLabel && matrixColumnDefinition.ValueColumn != null)
                {
                    formattedValues.Add(matrixColumnDefinition.ValueColumn.Field.Label);
                }
            }
            else if (columnDefinition is MatrixTotalColumnDefinition)
            {
                var matrixColumnDefinition = (MatrixTotalColumnDefinition)columnDefinition;
                if (isIncludeValueLabel)
                {
                    formattedValues.Add(string.Format(@"{0} {1}", Total, matrixColumnDefinition.OutputColumn.Label));
                }
                else
                {
                    formattedValues.Add(Total);
                }
            }
            return formattedValues;
        }

        private static bool IsMultipleValueColumns(ClientQuery clientQuery)
        {
            bool result = false;
            // Value labels are only needed to tell columns apart when a pivot report has more than
            // one value column. Non-pivot reports count as single-valued.
            var pivotPresentation = clientQuery.Report as PivotPresentation;

            if (pivotPresentation != null)
            {
                result = pivotPresentation.ValueColumns.Count > 1;
            }
            return result;
        }
        public static string[] GenerateColumnHeaders(List<ColumnDefinition> columnDefinitionList, ReportBuilder reportBuilder, Func<ReportColumn, object, object> formatColumnData)
        {
            bool isMultipleValueColumns = false;
            if (reportBuilder != null)
            {
                isMultipleValueColumns = IsMultipleValueColumns(reportBuilder.ClientQuery);
            }
            string[] columnHeaders = new string[columnDefinitionList.Count];

            for (int i = 0; i < columnDefinitionList.Count; i++)
            {
                List<object> formatted = FormatColumnHeaderData(columnDefinitionList[i],isMultipleValueColumns, formatColumnData);
                // For example, the parts North, X and Sales become "North - X - Sales".
                columnHeaders[i] = string.Join(MatrixHeaderSeparator, formatted);
            }
            return columnHeaders;
        }

        public static IList<string> EnsureUniqueHeaders(IEnumerable<string> headers)
        {
            //Ensure that column header names are unique
            var uniqueColumns = new List<string>();
            foreach (var header in headers)
            {
                var name = header;
                var loopCount = 1;
                // Starts the suffixes at 2. Three "Name" headers become "Name", "Name2" and
                // "Name3", and each candidate is checked against every name taken so far.
                while (uniqueColumns.Contains(name))
                {
                    name = header + ((++loopCount).ToString());
                }
                uniqueColumns.Add(name);
            }
            return uniqueColumns.ToArray();
        }
    }
}
