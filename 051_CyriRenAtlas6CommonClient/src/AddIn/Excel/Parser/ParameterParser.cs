using System.Collections.Generic;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser
{
    /// <summary>
    /// Splits the bracketed argument lists of a cell formula. Parse starts at an opening bracket
    /// and returns one result per bracket pair up to the matching close, in the order they open:
    /// result 0 is the list at the start, the others the calls nested in its arguments. Commas
    /// split arguments only at their own level, and "text" (with "" for a quote) is skipped whole.
    /// </summary>
    public class ParameterParser
    {
        private ParameterParser()
        {
        }

        /// <summary>
        /// the argument ranges, trimmed of spaces; End is exclusive
        /// </summary>
        public List<TextRange> Arguments { get; } = new List<TextRange>();

        /// <summary>
        /// index just after the closing bracket
        /// </summary>
        public int EndIndex { get; private set; }

        public static List<ParameterParser> Parse(string formula)
        {
            return Parse(formula, 0);
        }

        public static List<ParameterParser> Parse(string formula, int start)
        {
            var results = new List<ParameterParser>();
            if (start < formula.Length && formula[start] == '(')
                Parse(formula, start, results);
            return results;
        }

        private static int Parse(string formula, int open, List<ParameterParser> results)
        {
            var result = new ParameterParser();
            results.Add(result);
            var argumentStart = open + 1;
            var i = open + 1;
            while (i < formula.Length)
            {
                var c = formula[i];
                if (c == '"')
                {
                    // the text ends at the first quote that is not doubled
                    i++;
                    while (i < formula.Length && (formula[i] != '"' || (i + 1 < formula.Length && formula[i + 1] == '"')))
                        i += formula[i] == '"' ? 2 : 1;
                    i++;
                }
                else if (c == '(')
                {
                    i = Parse(formula, i, results);
                }
                else if (c == ',' || c == ')')
                {
                    if (c == ',' || i > argumentStart || result.Arguments.Count > 0)
                        result.Arguments.Add(Trim(formula, argumentStart, i));
                    argumentStart = i + 1;
                    i++;
                    if (c == ')')
                    {
                        result.EndIndex = i;
                        return i;
                    }
                }
                else
                {
                    i++;
                }
            }
            throw new System.FormatException($"Missing ')' for the '(' at position {open + 1}");
        }

        private static TextRange Trim(string formula, int start, int end)
        {
            while (start < end && char.IsWhiteSpace(formula[start]))
                start++;
            while (end > start && char.IsWhiteSpace(formula[end - 1]))
                end--;
            return new TextRange(start, end, formula);
        }
    }
}
