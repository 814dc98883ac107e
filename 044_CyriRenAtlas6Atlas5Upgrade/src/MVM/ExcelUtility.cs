/*
 * Converts between A1 cell references, sheet-qualified references and defined names in the Open
 * XML spreadsheet model. The address parsers and builders share one A1 regex.
 */
using System;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM
{
    /// <summary>
    /// Excel Utility
    /// * Regular kind of stuffs done via excel
    /// </summary>
    public static class ExcelUtility
    {
        public static string ReformatCellAddress(string address)
        {
            // Removes every "=", then quotes the sheet name, so "=Sheet1!A1" and "'Sheet1'!A1"
            // both become "='Sheet1'!A1". A quoted name loses its first and last characters before
            // being requoted. Without "!" the input is returned unchanged, equals signs included.
            var arr = address.Replace("=", "").Split('!');
            if (arr.Length > 1)
            {
                var sheetName = arr[0];
                if (sheetName.StartsWith("'"))
                {
                    sheetName = sheetName.Substring(1, sheetName.Length - 2);
                }

                return $"='{sheetName}'!{arr[1]}";
            }

            return address;
        }

        public static string ExcelFullAddress(string sheetName, string a1address)
        {
            string row, col;

            ParseA1Address(a1address, out col, out row);

            return GenerateFullAddress(sheetName, col, row);
        }

        static void ParseA1Address(string address, out string column, out string row)
        {
            // Takes the first run of uppercase letters followed by digits, skipping "$", so
            // "$B$12" gives B and 12. With no match, both outputs are empty.
            var match = System.Text.RegularExpressions.Regex.Match(address, @"\$?(?<Col>[A-Z]+)\$?(?<Row>[0-9]+)");

            column = match.Groups["Col"].Value;
            row = match.Groups["Row"].Value;
        }

        public static void ParseSheetNameFromAddress(string address, out string sheetName, out string column, out string row)
        {
            // The lazy group stops at the first "!" and drops optional quotes, so
            // "'Sales_Data'!$A$1" gives Sales_Data, A and 1. Text without "!" sets all three
            // outputs to empty.
            var match = System.Text.RegularExpressions.Regex.Match(address, @"('?(?<sheetName>.+?)'?!)(?<address>.*)$");

            if (match.Success)
            {
                sheetName = match.Groups["sheetName"].Value;
                ParseA1Address(match.Groups["address"].Value, out column, out row);
            }
            else
            {
                row = column = sheetName = string.Empty;
            }
        }

        public static Sheet GetSheetByName(WorkbookPart wbp, string sheetName)
        {
            // Matches the sheet name case-sensitively and returns null when no sheet has that
            // name.
            return wbp.Workbook.Descendants<Sheet>().ToList().FirstOrDefault(s => s.Name.Value.Equals(sheetName));
        }

        public static string GenerateFullAddress(string sheetName, string col, string row)
        {
            // Produces an absolute reference such as "'Data'!$B$2".
            return $"'{sheetName}'!${col}${row}";
        }

        public static void AddNamedRange(DefinedNames definedNames, string name, string sheetName, string a1Address)
        {
            string row, col;
            ParseA1Address(a1Address, out col, out row);
            DefinedName item = new DefinedName
            {
                Name = name,
                Text = GenerateFullAddress(sheetName, col, row)
            };

            definedNames.Append(item);
        }
    }
}
