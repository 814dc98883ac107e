// Stand-in for the Excel primary interop assembly: reads and writes A1-style addresses of the
// in-memory sheets ("B2", "$A$1:$B$3", "'My sheet'!A1", "A1,C3") and workbook names.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Parses A1-style addresses and workbook names into Area blocks on the in-memory sheets, and
    /// rewrites formula references between A1 and R1C1 style.
    /// </summary>
    internal struct Area
    {
        public int FirstRow, FirstColumn, LastRow, LastColumn;

        public Area(int row1, int column1, int row2, int column2)
        {
            FirstRow = Math.Min(row1, row2);
            LastRow = Math.Max(row1, row2);
            FirstColumn = Math.Min(column1, column2);
            LastColumn = Math.Max(column1, column2);
        }

        public int Rows { get { return LastRow - FirstRow + 1; } }
        public int Columns { get { return LastColumn - FirstColumn + 1; } }
    }

    internal static class CellAddress
    {
        /// <summary>
        /// Only cells and blocks of cells match, so whole columns ("A:A") and rows ("1:1"), which
        /// Excel accepts, are not addresses here; three letters reach "ZZZ" with no check against
        /// Excel's last column, XFD.
        /// </summary>
        private static readonly Regex AreaPattern = new Regex(@"^\$?([A-Z]{1,3})\$?([0-9]+)(?::\$?([A-Z]{1,3})\$?([0-9]+))?$", RegexOptions.IgnoreCase);

        public static bool IsMissing(object value)
        {
            return value == null || value is Missing;
        }

        public static int ColumnNumber(string letters)
        {
            int column = 0;
            foreach (char letter in letters.ToUpperInvariant()) column = column * 26 + letter - 'A' + 1;
            return column;
        }

        public static string ColumnName(int column)
        {
            string letters = string.Empty;
            for (; column > 0; column = (column - 1) / 26) letters = (char)('A' + (column - 1) % 26) + letters;
            return letters;
        }

        public static string Cell(int row, int column, bool rowAbsolute, bool columnAbsolute)
        {
            return (columnAbsolute ? "$" : "") + ColumnName(column) + (rowAbsolute ? "$" : "") + row;
        }

        private static readonly Regex A1Reference = new Regex(@"(?<![A-Za-z0-9_])(\$?)([A-Z]{1,3})(\$?)([0-9]+)(?![0-9A-Za-z_(\[])");
        private static readonly Regex R1C1Reference = new Regex(@"(?<![A-Za-z0-9_])R(\[-?[0-9]+\]|[0-9]+)?C(\[-?[0-9]+\]|[0-9]+)?(?![0-9A-Za-z_(])");

        /// <summary>The formula's A1 references in R1C1 style: absolute parts by number (R2C3), relative ones as offsets from the cell (R[-1]C).</summary>
        public static string ToR1C1(string formula, int row, int column)
        {
            return A1Reference.Replace(formula, m =>
            {
                int r = int.Parse(m.Groups[4].Value), c = ColumnNumber(m.Groups[2].Value);
                return "R" + (m.Groups[3].Value == "$" ? r.ToString() : Offset(r - row)) + "C" + (m.Groups[1].Value == "$" ? c.ToString() : Offset(c - column));
            });
        }

        /// <summary>The formula's R1C1 references in A1 style, for the cell at row and column.</summary>
        public static string FromR1C1(string formula, int row, int column)
        {
            return R1C1Reference.Replace(formula, m =>
            {
                string r = m.Groups[1].Value, c = m.Groups[2].Value;
                string rowPart = r.StartsWith("[") || r == "" ? (row + (r == "" ? 0 : int.Parse(r.Trim('[', ']')))).ToString() : "$" + r;
                string columnPart = c.StartsWith("[") || c == "" ? ColumnName(column + (c == "" ? 0 : int.Parse(c.Trim('[', ']')))) : "$" + ColumnName(int.Parse(c));
                return columnPart + rowPart;
            });
        }

        private static string Offset(int offset)
        {
            return offset == 0 ? "" : "[" + offset + "]";
        }

        /// <summary>The sheet name as a reference writes it: quoted when it holds more than letters, digits and '_'.</summary>
        public static string SheetPrefix(string sheetName)
        {
            return Regex.IsMatch(sheetName, @"^[A-Za-z_][A-Za-z0-9_.]*$") ? sheetName + "!" : "'" + sheetName.Replace("'", "''") + "'!";
        }

        /// <summary>
        /// The cells an address names on the sheet (or on the sheet it names), or the cells a workbook
        /// name refers to; anything else is not a cell address.
        /// </summary>
        public static RangeClass Resolve(WorksheetClass sheet, string text)
        {
            text = (text ?? string.Empty).Trim();
            if (text.StartsWith("=")) text = text.Substring(1);
            int bang = text.LastIndexOf('!');
            if (bang >= 0)
            {
                string sheetName = text.Substring(0, bang);
                if (sheetName.StartsWith("'") && sheetName.EndsWith("'")) sheetName = sheetName.Substring(1, sheetName.Length - 2).Replace("''", "'");
                sheetName = Regex.Replace(sheetName, @"^\[[^\]]*\]", "");
                sheet = sheet.Workbook.FindSheet(sheetName);
                if (sheet == null) throw new ArgumentException("No sheet is named " + sheetName);
                text = text.Substring(bang + 1);
            }

            var areas = new List<Area>();
            foreach (string part in text.Split(','))
            {
                Match match = AreaPattern.Match(part.Trim());
                if (!match.Success)
                {
                    areas = null;
                    break;
                }
                int row = int.Parse(match.Groups[2].Value), column = ColumnNumber(match.Groups[1].Value);
                areas.Add(match.Groups[3].Success
                    ? new Area(row, column, int.Parse(match.Groups[4].Value), ColumnNumber(match.Groups[3].Value))
                    : new Area(row, column, row, column));
            }
            if (areas != null) return new RangeClass(sheet, areas);

            if (bang < 0)
            {
                var name = ((NamesClass)sheet.Workbook.Names).Find(text);
                if (name != null) return (RangeClass)name.RefersToRange;
            }
            // Worksheet.get_Range passes this on, so a bad address throws ArgumentException in
            // this stub, while Excel's Range throws a COMException.
            throw new ArgumentException("Not a cell address: " + text);
        }
    }
}
