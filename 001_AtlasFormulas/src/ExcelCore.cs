using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Interop.Excel;

namespace AtlasFormulas
{
    /// <summary>
    /// Turns the arguments the spreadsheet passes to the worksheet functions into text: a cell
    /// reference gives its values, comma separated; text starting with '=' names cells whose
    /// values are taken (or, naming none, is taken without the '='); any other argument is its
    /// text, trimmed.
    /// </summary>
    public static class ExcelCore
    {
        public static string ResolveParameters(object parameter, Application excelApplication)
        {
            if (parameter == null)
            {
                return string.Empty;
            }
            Range range = parameter as Range;
            if (range != null)
            {
                return Values(range);
            }
            string text = Convert.ToString(parameter, CultureInfo.InvariantCulture).Trim();
            if (!text.StartsWith("=") || excelApplication == null)
            {
                return text;
            }
            var resolved = new StringBuilder();
            foreach (string part in text.Substring(1).Split(','))
            {
                if (resolved.Length > 0) resolved.Append(',');
                try
                {
                    resolved.Append(Values(excelApplication.get_Range(part.Trim())));
                }
                catch (Exception e) when (e is COMException || e is ArgumentException)
                {
                    // Not a cell address: the part is a value itself.
                    resolved.Append(part.Trim());
                }
            }
            return resolved.ToString();
        }

        /// <summary>
        /// The address of a cell reference, empty for any other argument.
        /// </summary>
        public static string Reference(object parameter)
        {
            Range range = parameter as Range;
            return range != null ? range.get_Address() : string.Empty;
        }

        private static string Values(Range range)
        {
            object value = range.Value2;
            Array values = value as Array;
            if (values == null)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            var text = new StringBuilder();
            foreach (object cell in values)
            {
                // Empty cells leave no empty item between the commas.
                if (cell == null) continue;
                if (text.Length > 0) text.Append(',');
                text.Append(Convert.ToString(cell, CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }
    }
}
