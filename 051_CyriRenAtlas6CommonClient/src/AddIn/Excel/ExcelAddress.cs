/*
 * Parses A1-style cell and range references, with an optional leading '=' and sheet prefix, into
 * 1-based row, column and size values. It also converts column numbers back to letters.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel
{
    public class ExcelAddress
    {
        private static Regex AddressRegex;

        static ExcelAddress()
        {
            // The sheet part is matched lazily up to the first '!'. The dollar groups are shared
            // by both corners of a range, so a '$' on either corner marks them as matched.
            AddressRegex = new Regex("^=?(?:(?<sheet>.+?)!)?(?<address>(?<AbsColumn>\\$)?(?<Column>[A-Z]{1,3})(?<AbsRow>\\$)?(?<Row>\\d+)(?:\\:(?<AbsColumn>\\$)?(?<Column2>[A-Z]+)(?<AbsRow>\\$)?(?<Row2>\\d+))?)$", RegexOptions.IgnoreCase);
        }

        public static ExcelAddress Parse(string address)
        {
            // Returns null for input the pattern rejects. For "B2:D5", Column is 2, Row is 2,
            // NumColumns is 3 and NumRows is 4.
            var match = AddressRegex.Match(address);
            string sheetName = string.Empty;
            if (match.Success)
            {
                if (match.Groups["sheet"].Success)
                {
                    sheetName = match.Groups["sheet"].Value;
                    // A quoted sheet name loses its outer quotes and has doubled quotes unescaped,
                    // so 'Q''s'!A1 yields the sheet name Q's.
                    if (sheetName.StartsWith("'") && sheetName.EndsWith("'") && sheetName.Length > 1)
                    {
                        sheetName = sheetName.Substring(1, sheetName.Length - 2).Replace("''", "'");
                    }
                }

                var col = GetColumnNumber(match.Groups["Column"].Value);
                var row = int.Parse(match.Groups["Row"].Value);
                int numRows = 1;
                int numCols = 1;
                if (match.Groups["Column2"].Success)
                {
                    var col2 = GetColumnNumber(match.Groups["Column2"].Value);
                    var row2 = int.Parse(match.Groups["Row2"].Value);
                    numCols = col2 - col + 1;
                    numRows = row2 - row + 1;
                }

                return new ExcelAddress
                {
                    SheetName = sheetName,
                    Address = match.Groups["address"].Value,
                    Row = row,
                    Column = col,
                    NumRows = numRows,
                    NumColumns = numCols
                };
            }
            return null;
        }

        static private int GetColumnNumber(string column)
        {
            const string cols = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            // Reads the letters as bijective base 26 from the right: "AB" reversed is "BA", giving
            // 2×1 + 1×26 = 28.
            return (int)column.ToUpper().Reverse().Select((c, i) => (cols.IndexOf(c) + 1) * (Math.Pow(cols.Length, i))).ToList().Sum();
        }

        public int Column { get; set; }
        public int Row { get; set; }
        public int NumRows { get; set; }
        public int NumColumns { get; set; }

        public string Address { get; set; }

        public string SheetName { get; set; }

        /// <summary>
        /// Shows the row and then the column, not an A1 address.
        /// </summary>
        public override string ToString()
        {
            return Row + ", " + Column;
        }

        public static void CheckAbsoluteRowColumn(string address, out bool isAbsoluteColumn, out bool isAbsoluteRow)
        {
            // With no match, both outputs are false; a '$' on either corner of a range sets the
            // matching flag.
            var match = ExcelAddress.AddressRegex.Match(address);

            isAbsoluteColumn = match.Groups["AbsColumn"].Success;
            isAbsoluteRow = match.Groups["AbsRow"].Success;
        }

        public static string GetA1Address(int row, int column)
        {
            var columnName = GetExcelColumnName(column);
            return $"{columnName}{row}";
        }

        public static string GetExcelColumnName(int columnNumber)
        {
            // Inverse of GetColumnNumber: 28 gives remainder 1 ('B') and leaves 1, which gives
            // remainder 0 ('A'), producing "AB". Zero or negative input returns an empty string.
            var dividend = columnNumber;
            var columnName = "";
            while (dividend > 0)
            {
                var modulo = (dividend - 1) % 26;
                columnName = ((char)(65 + modulo)).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }
            return columnName;
        }
    }
}
