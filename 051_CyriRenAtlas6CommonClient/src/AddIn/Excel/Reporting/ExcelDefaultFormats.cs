/*
 * Chooses how a report column's values are turned into text for three outputs: VSTO-based Excel
 * queries, compact reports and Aspose. Each method returns "{0}" for managed columns and passes a
 * custom format through CheckCustomFormat. Otherwise it picks a default from the column's computed
 * type and falls back to a raw-value formatter for types it does not list. The methods differ in
 * their date and time defaults for output columns and in whether they add an apostrophe prefix.
 */
using System;
using System.Linq;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
    public static class ExcelDefaultFormats
    {
        /// <summary>
        /// The slashes are quoted so they stay literal instead of becoming the culture's date
        /// separator, giving year/month/day followed by a 24-hour time.
        /// </summary>
        private const string EXCEL_DATE_TIME_FORMAT = "{0:yyyy'/'MM'/'dd HH:mm:ss}";
        private const string EXCEL_TIME_24_HOUR_FORMAT = "{0:HH:mm:ss}";
        /// <summary>
        /// These are standard .NET specifiers: d is the culture's short date, and G is its short
        /// date with long time.
        /// </summary>
        private const string DATE_SHORT_FORMAT = "{0:d}";
        private const string DATE_LONG_FORMAT = "{0:G}";

        /// <summary>
        /// Prepends an apostrophe when asked, which Excel reads as a marker to keep the cell as
        /// text.
        /// </summary>
        private static string GetFormat(string format, bool useStringPrefix)
        {
            return useStringPrefix ? "'" + format : format;
        }

        /// <summary>
        /// Returns a string formatter for a specific report column when used in an Excel query 
        /// (including VSTO Table query, VSTO range query, Matrix query)
        /// </summary>
        static public Formatter FormatDataVSTO(ReportColumn reportColumn, FormatterType formatterType)
        {
            // Both flags carry the same value, so the Date and DateTime branches reach GetFormat
            // only when the prefix is off. As a result, the apostrophe is added to String output
            // columns and, regardless of the formatter type, to custom formats.
            bool isOutputColumn = formatterType == FormatterType.OutputColumn;
            bool useStringPrefix = formatterType == FormatterType.OutputColumn;

            string format = reportColumn.FormatString;
            var managedColumn = reportColumn.Column as ManagedColumn;
            if (managedColumn != null)
            {
                format = "{0}";
            }
            else if (String.IsNullOrEmpty(format))
            {
                // make default format.
                string dataType = reportColumn.Column.GetComputedType();

                // The lookup matches exact type names; a null or unlisted name falls to the
                // default case.
                switch (dataType)
                {
                    case "Date":
                        format = isOutputColumn ? EXCEL_DATE_TIME_FORMAT : GetFormat(DATE_SHORT_FORMAT, useStringPrefix);
                        break;

                    case "DateTime":
                        if (isOutputColumn)
                        {
                            format = EXCEL_DATE_TIME_FORMAT;
                        }
                        else
                        {
                            var fc = reportColumn.Column as FieldColumn;
                            // Outside output columns, a field column whose data is rounded shows a
                            // short date. An unrounded field or any other column type shows the
                            // date with long time.
                            format = (fc != null && fc.Field.DataRounding != DataRoundingType.NoRounding) ? GetFormat(DATE_SHORT_FORMAT, useStringPrefix) : GetFormat(DATE_LONG_FORMAT, useStringPrefix);
                        }
                        break;

                    case "Time":
                        format = EXCEL_TIME_24_HOUR_FORMAT;
                        break;

                    case "String":
                        format = GetFormat("{0}", useStringPrefix);

                        if (reportColumn.Column is FormatColumn hyperColumn && hyperColumn.Formula.IsHyperlink())
                        {
                            format = GetFormat("{0}", useStringPrefix);
                        }

                        break;

                    default:
                        // Any other computed type gets the raw-value formatter rather than a
                        // string format.
                        return Formatter.CreateRawValue();

                }
            }
            else
            {
                // A custom format here always gets the apostrophe, whatever the formatter type.
                format = CheckCustomFormat(format, true);
            }

            return Formatter.CreateStringFormat(format);
        }

        /// <summary>
        /// Returns a string formatter for a specific report column when used in a Compact Report
        /// </summary>
        static public Formatter FormatDataCompactReport(ReportColumn reportColumn)
        {
            // This variant never adds an apostrophe and does not consult a formatter type.
            string format = reportColumn.FormatString;

            var managedColumn = reportColumn.Column as ManagedColumn;
            if (managedColumn != null)
            {
                format = "{0}";
            }
            else
            {
                if (String.IsNullOrEmpty(format))
                {
                    // make default format.
                    string dataType = reportColumn.Column.GetComputedType();

                    switch (dataType)
                    {
                        case "Date":
                            format = DATE_SHORT_FORMAT;
                            break;

                        case "DateTime":
                            var fc = reportColumn.Column as FieldColumn;
                            format = (fc != null && fc.Field.DataRounding != DataRoundingType.NoRounding) ? DATE_SHORT_FORMAT : DATE_LONG_FORMAT;
                            break;

                        case "Time":
                            format = EXCEL_TIME_24_HOUR_FORMAT;
                            break;

                        case "String":
                            format = "{0}";

                            if (reportColumn.Column is FormatColumn hyperColumn && hyperColumn.Formula.IsHyperlink())
                            {
                                format = "{0}";
                            }

                            break;

                        default:
                            return Formatter.CreateRawValue();

                    }
                }
                else
                {
                    format = CheckCustomFormat(format, includeStringPrefix: false);
                }
            }

            return Formatter.CreateStringFormat(format);
        }

        /// <summary>
        /// Returns a string formatter for a specific report column when used in Excel with Aspose as a library
        /// </summary>
        static public Formatter FormatDataAspose(ReportColumn reportColumn, FormatterType formatterType)
        {
            // Output Date and DateTime columns are passed as raw values, and output Time columns
            // get the time formatter. Only non-output columns receive the date string formats.
            bool isOutputColumn = formatterType == FormatterType.OutputColumn;

            string format = reportColumn.FormatString;
            var managedColumn = reportColumn.Column as ManagedColumn;
            if (managedColumn != null)
            {
                format = "{0}";
            }
            else if (String.IsNullOrEmpty(format))
            {
                // make default format.
                string dataType = reportColumn.Column.GetComputedType();

                switch (dataType)
                {
                    case "Date":
                        if (isOutputColumn)
                        {
                            return Formatter.CreateRawValue();
                        }

                        format = DATE_SHORT_FORMAT;

                        break;

                    case "DateTime":
                        if (isOutputColumn)
                        {
                            return Formatter.CreateRawValue();
                        }

                        var fc = reportColumn.Column as FieldColumn;
                        format = (fc != null && fc.Field.DataRounding != DataRoundingType.NoRounding) ? DATE_SHORT_FORMAT : DATE_LONG_FORMAT;

                        break;

                    case "Time":
                        if (isOutputColumn)
                        {
                            return Formatter.CreateTimeFormatter();
                        }
                        else
                        {
                            format = EXCEL_TIME_24_HOUR_FORMAT;
                        }

                        break;

                    case "String":

                        format = "{0}";

                        if (reportColumn.Column is FormatColumn hyperColumn && hyperColumn.Formula.IsHyperlink())
                        {
                            format = "{0}";
                        }

                        break;

                    default:
                        return Formatter.CreateRawValue();

                }
            }
            else
            {
                format = CheckCustomFormat(format, includeStringPrefix: false);
            }

            return Formatter.CreateStringFormat(format);
        }

        private static string CheckCustomFormat(string customFormat, bool includeStringPrefix)
        {
            // A format that already contains a brace is taken as a complete composite format and
            // returned unchanged. Otherwise it becomes the specifier of placeholder 0, so "0.00"
            // turns into "{0:0.00}", or "'{0:0.00}" when the prefix is requested.
            if (!customFormat.Contains("{"))
            {
                if (includeStringPrefix)
                {
                    customFormat = string.Format("'{{0:{0}}}", customFormat);
                }
                else
                {
                    customFormat = string.Format("{{0:{0}}}", customFormat);
                }
            }

            return customFormat;
        }
    }
}
