// Stands in for Aspose.Cells' Cell, Style, StyleFlag, CalculationOptions, ICustomFunction and
// ReferredArea: values and formulas of a ClosedXML cell. A formula ClosedXML can't calculate
// keeps its cached value, or gets the custom function's result.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public interface ICustomFunction
    {
        object CalculateCustomFunction(string functionName, ArrayList paramsList, ArrayList contextObjects);
    }

    public class CalculationOptions
    {
        public bool IgnoreError { get; set; }
        public ICustomFunction CustomFunction { get; set; }
    }

    /// <summary>A multi-cell reference passed to a custom function (0-based, inclusive).</summary>
    public class ReferredArea
    {
        public string SheetName { get; set; }
        public int StartRow { get; set; }
        public int StartColumn { get; set; }
        public int EndRow { get; set; }
        public int EndColumn { get; set; }
    }

    public class Style
    {
        public string Name { get; set; }
        public int IndentLevel { get; set; }
        public bool IsTextWrapped { get; set; }
    }

    public class StyleFlag
    {
        public bool All { get; set; }
    }

    public class Cell
    {
        internal Cell(Worksheet worksheet, int row, int column)
        {
            Worksheet = worksheet;
            Row = row;
            Column = column;
        }

        public Worksheet Worksheet { get; }
        public int Row { get; }
        public int Column { get; }

        internal IXLCell Xl => Worksheet.Xl.Cell(Row + 1, Column + 1);

        public string Name => Xl.Address.ToString();

        public bool IsFormula => Xl.HasFormula;

        public string Formula
        {
            get => Xl.HasFormula ? "=" + Xl.FormulaA1 : null;
            set => Xl.FormulaA1 = value?.TrimStart('=');
        }

        /// <summary>The formula in R1C1 form ("=RC[-1]*2").</summary>
        public string R1C1Formula
        {
            get => Xl.HasFormula ? "=" + Xl.FormulaR1C1 : null;
            set => Xl.FormulaR1C1 = value?.TrimStart('=');
        }

        /// <summary>The formula's cached value, or the cell's value. Setting it drops any formula.</summary>
        public object Value
        {
            get => ToObject(Xl.HasFormula ? Xl.CachedValue : Xl.Value);
            set => PutValue(value);
        }

        /// <summary>
        /// In this stub the raw value is formatted with the invariant culture, unlike Aspose, whose
        /// StringValue is the text the cell's number format displays.
        /// </summary>
        public string StringValue => Convert.ToString(Value, CultureInfo.InvariantCulture) ?? string.Empty;

        internal void PutValue(object value)
        {
            Xl.Value = ToCellValue(value);
        }

        /// <summary>Sets the formula and the value it shows until it is calculated again.</summary>
        public void SetFormula(string formula, object value)
        {
            Formula = formula;
            SetCachedValue(ToCellValue(value));
        }

        /// <summary>
        /// Only indent and text wrapping are copied into the returned Style, whereas Aspose's
        /// GetStyle carries the cell's full formatting such as font, borders and number format.
        /// </summary>
        public Style GetStyle()
        {
            var style = Xl.Style;
            return new Style { IndentLevel = style.Alignment.Indent, IsTextWrapped = style.Alignment.WrapText };
        }

        /// <summary>
        /// Writes only indent and wrapping, where Aspose's SetStyle applies the whole style.
        /// </summary>
        public void SetStyle(Style style)
        {
            Xl.Style.Alignment.Indent = style.IndentLevel;
            Xl.Style.Alignment.WrapText = style.IsTextWrapped;
        }

        public void Calculate(bool ignoreError, ICustomFunction customFunction)
        {
            Calculate(new CalculationOptions { IgnoreError = ignoreError, CustomFunction = customFunction }, null);
        }

        internal void Calculate(CalculationOptions options, object unused)
        {
            if (!Xl.HasFormula) return;
            var cached = Xl.CachedValue;
            XLCellValue result;
            try
            {
                result = Worksheet.Xl.Evaluate(Xl.FormulaA1, Xl.Address.ToString());
            }
            catch (Exception)
            {
                result = XLError.NameNotRecognized;
            }

            if (result.IsError && result.GetError() == XLError.NameNotRecognized)
            {
                // The custom function is reached only when the whole formula is one call of an
                // unknown function, such as =MYFN(A1:B2,3); Aspose also calls it for unknown
                // functions nested inside larger formulas.
                var call = FunctionCall.Match(Xl.FormulaA1);
                if (options.CustomFunction != null && call.Success)
                {
                    var args = new ArrayList();
                    foreach (var arg in SplitArguments(call.Groups[2].Value))
                    {
                        args.Add(EvaluateArgument(arg));
                    }
                    var context = new ArrayList { Worksheet.Workbook, Worksheet, this };
                    try
                    {
                        result = ToCellValue(options.CustomFunction.CalculateCustomFunction(call.Groups[1].Value, args, context));
                    }
                    catch (Exception) when (options.IgnoreError)
                    {
                        result = XLError.IncompatibleValue;
                    }
                }
                else
                {
                    // No served calculation engine knows this function: the cached value stays.
                    result = cached;
                }
            }
            SetCachedValue(result);
        }

        private static readonly Regex FunctionCall = new Regex(@"^\s*([A-Za-z_][A-Za-z0-9_.]*)\((.*)\)\s*$", RegexOptions.Singleline);
        private static readonly Regex AreaReference = new Regex(@"^(?:(?<sheet>'[^']+'|[^!]+)!)?(?<area>\$?[A-Z]{1,3}\$?\d+:\$?[A-Z]{1,3}\$?\d+)$", RegexOptions.IgnoreCase);

        private object EvaluateArgument(string text)
        {
            var area = AreaReference.Match(text.Trim());
            if (area.Success)
            {
                var sheetName = area.Groups["sheet"].Success ? area.Groups["sheet"].Value.Trim('\'') : Worksheet.Name;
                var range = Worksheet.Workbook.Worksheets[sheetName].Cells.CreateRange(area.Groups["area"].Value);
                return new ReferredArea
                {
                    SheetName = sheetName,
                    StartRow = range.FirstRow,
                    StartColumn = range.FirstColumn,
                    EndRow = range.FirstRow + range.RowCount - 1,
                    EndColumn = range.FirstColumn + range.ColumnCount - 1
                };
            }
            if (text.Trim().Length == 0) return null;
            return ToObject(Worksheet.Xl.Evaluate(text, Xl.Address.ToString()));
        }

        /// <summary>Splits at the commas outside quotes and brackets.</summary>
        private static IEnumerable<string> SplitArguments(string text)
        {
            var depth = 0;
            var quoted = false;
            var current = new StringBuilder();
            foreach (var c in text)
            {
                if (c == '"') quoted = !quoted;
                if (!quoted && (c == '(' || c == '{')) depth++;
                if (!quoted && (c == ')' || c == '}')) depth--;
                if (!quoted && depth == 0 && c == ',')
                {
                    yield return current.ToString();
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            if (current.Length > 0 || text.Length > 0) yield return current.ToString();
        }

        private static MethodInfo _setOnlyValue;
        private static PropertyInfo _formula;

        /// <summary>
        /// ClosedXML keeps a formula's result in the cell (written to the file as its cached value);
        /// it has no public way to give one from outside its engine, so its own setter is called.
        /// </summary>
        private void SetCachedValue(XLCellValue value)
        {
            var cell = Xl;
            var type = cell.GetType();
            _setOnlyValue = _setOnlyValue ?? type.GetMethod("SetOnlyValue", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            _formula = _formula ?? type.GetProperty("Formula", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            _setOnlyValue.Invoke(cell, new object[] { value });
            var formula = _formula.GetValue(cell);
            formula?.GetType().GetProperty("IsDirty", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.SetValue(formula, false);
        }

        internal static object ToObject(XLCellValue value)
        {
            switch (value.Type)
            {
                case XLDataType.Blank: return null;
                case XLDataType.Boolean: return value.GetBoolean();
                case XLDataType.Number: return value.GetNumber();
                case XLDataType.Text: return value.GetText();
                case XLDataType.DateTime: return value.GetDateTime();
                case XLDataType.TimeSpan: return value.GetTimeSpan();
                default: return value.ToString(CultureInfo.InvariantCulture);
            }
        }

        internal static XLCellValue ToCellValue(object value)
        {
            switch (value)
            {
                case null: return Blank.Value;
                case XLCellValue v: return v;
                case string s: return s;
                case bool b: return b;
                case DateTime d: return d;
                case TimeSpan t: return t;
                case decimal m: return (double)m;
                case IConvertible c when !(value is char): return c.ToDouble(CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }
}
