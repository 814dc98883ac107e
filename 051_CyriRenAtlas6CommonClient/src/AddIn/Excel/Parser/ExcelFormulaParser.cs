/*
 * Finds calls to the Atlas6 function family in Excel formula text and converts them between two
 * forms: a direct call such as ATLAS6(...) and a wrapper
 * IFERROR(NOT(CONCATENATE("ATLAS6",metadata,args...)),value) that carries the call and a stored
 * value. The parse methods locate each call with a regex, then use ParameterParser to find the
 * argument spans, and return result objects holding TextRanges into the original string. The
 * convert methods rebuild one form from those ranges. Extension decides whether an argument is a
 * quoted literal, which is unescaped, or an expression, which gets a leading "=".
 */
using System;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser
{
    public class ExcelFormulaParser
    {
        public const string NativeFormulaPrefixSearch = "IFERROR(NOT(CONCATENATE";
        public const string ATLAS6 = "Atlas6";
        public const string ATLAS6CACHE = "Atlas6Cache";
        // UDF
        public static readonly Regex UDFFormulaRegex = new Regex(@"(?<fullfunction>(ATLAS6\.FORMULAS\.ATLAS6FUNCTIONS\.)?(?<function>ATLAS6(CACHE|IM|LOOKUP)?))(?<op_paren>\()", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        public static readonly Regex NativeFormulaRegex = new Regex(@"IFERROR(?<op_paren>\()NOT\(CONCATENATE(?<atlas_op_paren>\()""ATLAS6(CACHE)?"",", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// For example, ("ATLAS6", "", "A1,B1", 3.5) gives
        /// IFERROR(NOT(CONCATENATE("ATLAS6","",A1,B1)),3.5). The function name and metadata are
        /// inserted between quotes without escaping, so the caller must pass text that contains no
        /// quotes.
        /// </summary>
        public static string GenerateNativeFormula(string functionName, string metadata, string arguments, object cellValue)
        {
            var cellValueString = FormatNativeFormulaResult(cellValue);
            return string.Format(@"IFERROR(NOT(CONCATENATE(""{0}"",""{1}"",{2})),{3})", functionName, metadata, arguments, cellValueString);
        }

        public static string ConvertToNativeFormula(IAtlasFormulaParseResult parseResult, string formula, object cellValue)
        {
            var formulaRange = parseResult.Formula;
            var functionName = formulaRange.FunctionName;
            // The inner text runs from the earliest argument start to the latest argument end, so
            // the separators between arguments are kept. Min and Max throw on an empty sequence,
            // so the call needs at least one argument. The metadata is always emitted empty.
            var start = formulaRange.Arguments.Min(arg => arg.Range.Start);
            var end = formulaRange.Arguments.Max(arg => arg.Range.End);
            var innerText = new TextRange(start, end, formula).Text;
            return GenerateNativeFormula(functionName, "", innerText, cellValue);
        }

        public static string ConvertToUDFFormula(IAtlasFormulaParseResult parseResult, string formula)
        {
            var formulaRange = parseResult.Formula;
            var functionName = formulaRange.FunctionName;
            var start = formulaRange.Arguments.Min(arg => arg.Range.Start);
            var end = formulaRange.Arguments.Max(arg => arg.Range.End);
            var innerText = new TextRange(start, end, formula).Text;
            // For example, a function named ATLAS6 with arguments spanning A1,B1 becomes
            // ATLAS6(A1,B1).
            return string.Format("{0}({1})", functionName, innerText);
        }

        public static string FormatNativeFormulaResult(object cellValue)
        {
            var cellValueString = string.Empty;
            if (cellValue is string)
            {
                // Strings become quoted literals with doubled inner quotes, so the fallback shows
                // as text.
                cellValueString = Extension.EscapeFullText(cellValue.ToString());
            }
            else
            {
                // Null becomes 0. Numbers use the invariant culture, so 1.5 is written as 1.5
                // whatever the user's locale is.
                cellValueString = Convert.ToString(cellValue ?? 0, CultureInfo.InvariantCulture);
            }
            return cellValueString;
        }

        public IEnumerable<IAtlasFormulaParseResult> ParseFormulaInReverse(string formula)
        {
            // With descending start order, replacing text at one match leaves the stored offsets
            // of the matches still to be processed unchanged.
            return ParseFormulasUnordered(formula)
                .OrderByDescending(result => result.Formula.FormulaRange.Start);
        }

        public IEnumerable<IAtlasFormulaParseResult> ParseFormulaInOrder(string formula)
        {
            return ParseFormulasUnordered(formula)
                .OrderBy(result => result.Formula.FormulaRange.Start);
        }

        public IEnumerable<IAtlasFormulaParseResult> ParseFormulasUnordered(string formula)
        {
            var udfFormulas = ParseUDFFormula(formula);
            var nativeFormulas = ParseNativeFormula(formula);

            // This is lazily evaluated: the regexes run only when the result is enumerated, and
            // they run again on each enumeration. Direct calls come first, then wrappers.
            return udfFormulas.Cast<IAtlasFormulaParseResult>().Concat(nativeFormulas);
        }

        private IEnumerable<UDFFormulaParseResult> ParseUDFFormula(string formula)
        {
            var m = UDFFormulaRegex.Matches(formula);
            if (m.Count > 0)
            {
                foreach (Match match in m)
                {
                    var start = match.Index;
                    var parameterStart = match.Groups["op_paren"].Index;
                    // Parsing starts at the opening parenthesis. The first result is taken as this
                    // call's argument list, and its end index closes the formula range.
                    var parser = ParameterParser.Parse(formula, parameterStart);
                    var result = parser[0];
                    var formulaRange = new TextRange(start, result.EndIndex, formula);
                    var parameterRange = new TextRange(parameterStart, result.EndIndex, formula);
                    var functionName = match.Groups["function"].Value;
                    // Each argument keeps its raw range and its resolved text, so a cell reference
                    // A1 resolves to "=A1".
                    var arguments = result.Arguments.Select(arg => new FunctionArgument(arg, Extension.ResolveText(arg.GetText(formula)))).ToList();
                    var formulaResult = new UDFFormulaParseResult(functionName, formulaRange, parameterRange, arguments);
                    yield return formulaResult;
                }
            }
        }

        public IEnumerable<NativeFormulaParseResult> ParseNativeFormula(string formula)
        {
            var m = NativeFormulaRegex.Matches(formula);
            if (m.Count > 0)
            {
                foreach (Match match in m)
                {
                    var start = match.Index;
                    var parameterStart = match.Groups["op_paren"].Index;
                    var functionStart = match.Groups["atlas_op_paren"].Index;
                    var results = ParameterParser.Parse(formula, parameterStart);
                    // Matches with fewer than three parse results are skipped without any error.
                    if (results.Count >= 3)
                    {
                        var parameterResult = results[2];
                        var concatParameterResult = results[0];
                        // The first result must have exactly two arguments. Its end marks the end
                        // of the whole wrapper, and its second argument is the stored value that
                        // ReplaceResult overwrites.
                        if (concatParameterResult.Arguments.Count != 2)
                        {
                            throw new Exception(
                                string.Format("Native Atlas function expected 2 arguments but was {0}",
                                              concatParameterResult.Arguments.Count)
                                );
                        }
                        var formulaEnd = concatParameterResult.EndIndex;
                        var resultRange = concatParameterResult.Arguments[1];
                        var functionName = Extension.ResolveText(parameterResult.Arguments[0].GetText(formula));
                        // A name that did not resolve from a quoted literal carries the "=" prefix
                        // that ResolveText adds, so a wrapper whose name is an expression is
                        // skipped.
                        if (!functionName.StartsWith("="))  // we don't support this type
                        {
                            var metadata = Extension.ResolveText(parameterResult.Arguments[1].GetText(formula));
                            var formulaRange = new TextRange(start, formulaEnd, formula);
                            var parameterRange = new TextRange(functionStart, parameterResult.EndIndex, formula);
                            // The first two raw arguments are the function name and the metadata.
                            // Only the rest become the call arguments, but RawArguments keeps all
                            // of them.
                            var arguments = parameterResult.Arguments.Skip(2).Select(arg => new FunctionArgument(arg, Extension.ResolveText(arg.GetText(formula)))).ToList();
                            var formulaResult = new NativeFormulaParseResult(functionName, metadata, formulaRange, parameterRange, arguments, parameterResult.Arguments);
                            formulaResult.SetResultOffset(resultRange);
                            yield return formulaResult;
                        }
                    }
                }
            }
        }
    }

    public class NativeFormulaParseResult : IAtlasFormulaParseResult
    {
        public NativeFormulaParseResult(string functionName, string metadata, TextRange formulaRange, TextRange parameterRange, List<FunctionArgument> arguments, List<TextRange> rawArgumentRanges)
        {
            Formula = new AtlasFormulaRange(functionName, formulaRange, parameterRange, arguments);
            Metadata = metadata;
            RawArguments = rawArgumentRanges ?? new List<TextRange>();
        }

        public List<TextRange> RawArguments { get; set; }
        public AtlasFormulaRange Formula { get; }
        public string Metadata { get; set; }

        private TextRange ResultRange { get; set; }

        /// <summary>
        /// ParseNativeFormula calls this before yielding the result. ReplaceResult throws on the
        /// null range if this has not been called.
        /// </summary>
        public void SetResultOffset(TextRange resultRange)
        {
            ResultRange = resultRange;
        }

        /// <summary>
        /// The range holds offsets into the string that was parsed. After one replacement, other
        /// results taken from that same string may no longer point at the right text.
        /// </summary>
        public string ReplaceResult(string formula, string text)
        {
            return ResultRange.ReplaceText(formula, text);
        }
    }

    public class UDFFormulaParseResult : IAtlasFormulaParseResult
    {
        public UDFFormulaParseResult(string functionName, TextRange formulaRange, TextRange parameterRange, List<FunctionArgument> arguments)
        {
            Formula = new AtlasFormulaRange(functionName, formulaRange, parameterRange, arguments);
        }

        public AtlasFormulaRange Formula { get; set; }
    }

    public class AtlasFormulaRange
    {
        public TextRange FormulaRange { get; set; }
        public TextRange ParameterRange { get; set; }
        public List<FunctionArgument> Arguments { get; set; }

        public AtlasFormulaRange(string functionName, TextRange formulaRange, TextRange parameterRange, List<FunctionArgument> arguments)
        {
            FunctionName = functionName;
            FormulaRange = formulaRange;
            ParameterRange = parameterRange;
            Arguments = arguments;
        }

        public string FunctionName { get; set; }

        public IEnumerable<string> ExtractArguments()
        {
            return Arguments.Select(a => a.Text);
        }

        /// <summary>
        /// ATLAS6LOOKUP counts as neither cache nor single cell.
        /// </summary>
        public bool IsCache { get { return FunctionName.ToLowerInvariant().Equals("atlas6cache"); } }
        public bool IsSingleCell { get { return FunctionName.ToLowerInvariant().Equals("atlas6") || FunctionName.ToLowerInvariant().Equals("atlas6im"); } }

        public string[] GetSingleCellConnections()
        {
            // This requires at least one argument. The resolved text of the first argument is
            // split on '|'.
            return Arguments[0].Text.Split('|');
        }
    }

    public class FunctionArgument
    {
        public FunctionArgument(TextRange range, string text)
        {
            Range = range;
            Text = text;
        }
        public TextRange Range { get; set; }
        public string Text { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Text, Range);
        }
    }

    public static class Extension
    {
        public static string ResolveText(string rawText)
        {
            // For example, "a""b" with its enclosing quotes resolves to a"b, while A1 resolves to
            // =A1.
            return IsFullText(rawText) ? UnescapeFullText(rawText) : string.Format("={0}", rawText);
        }

        public static string EscapeFullText(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            var escaped = value.Replace("\"", "\"\"");
            return string.Format("\"{0}\"", escaped);
        }

        private static string UnescapeFullText(string fullText)
        {
            // The input is assumed to pass IsFullText, with a quote at each end.
            return fullText.Substring(1, fullText.Length - 2).Replace("\"\"", "\"");
        }

        /// <summary>
        /// Returns true only for a single quoted literal. For example, "a"&amp;"b" fails because
        /// the inner quote before &amp; is not doubled, so ResolveText treats it as an expression.
        /// </summary>
        private static bool IsFullText(string rawText)
        {
            var isFullText = false;
            // Contains quotation at start or end
            if (rawText.Length >= 2 && rawText[0] == '"' && rawText[rawText.Length - 1] == '"')
            {
                isFullText = true;

                // Scan for any quotes (excluding first and last chars), only allow double quotes
                for (int i = 1; i < rawText.Length - 1; i++)
                {
                    if (rawText[i] == '"')
                    {
                        // A doubled quote is an escaped quote. Both characters are skipped, and
                        // the bounds check stops at the closing quote.
                        if (i + 1 < rawText.Length - 1 && rawText[i + 1] == '"')
                        {
                            i++;
                        }
                        else
                        {
                            isFullText = false;
                            break;
                        }
                    }
                }
            }
            return isFullText;
        }
    }
}
