using System.Collections.Generic;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Common
{
    /// <summary>
    /// Parse the syntax of Balances, the language of Balances formula is a subset of underneath Expression Language
    /// with limited capability, see http://msdn.microsoft.com/en-us/library/west3x0z.aspx for details.
    /// 
    ///  The following is the supported Operators and their respective patterns, for patterns the "allowable variations" is defined as:
    ///    1) white space (i.e. SPACE or TAB), have no semantic meaning, can appear any where except Operator string
    ///    2) one or more trailing 0's, have no semantic meaing, and can only appear after dot ('.') and in the unput field only: like "1." is equivalent to "1.0"
    ///    3) digit and non-digit character is defined by Regular Expression:
    ///      \d is any digit
    ///      \D is non-digit
    /// 
    ///    operator  name      Field pattern   global value pattern
    ///    ========  ====      100 0.0 .0 1.   100 0.0      
    ///    ASI       Assign    X               X
    ///    ADM       Add       X+X             X+X
    ///    SUB       Subtract  X-X             X-X
    ///    MUL       Multiply  X*X             X*X
    ///    DIV       Divide    X/X             X/X
    ///    
    /// Reference:
    ///   Operator Precedence and Associativity: http://msdn.microsoft.com/en-us/library/aa691323%28VS.71%29.aspx
    /// </summary>
    public static class BalanceFormulaParser
    {
        /// <summary>
        /// Each repetition of Term adds one capture to Op and one to FieldKey, so the two capture
        /// lists pair up by index. Because of '*' the whole pattern can also match an empty string.
        /// </summary>
        private static readonly string _regexTermMatchPattern = string.Format("(?<Term>(?<Op>[-+*/]?){0})*", Constants.GetEncodedNamePatternMatchFormat("FieldKey"));
        private static readonly Regex _regexTermMatch = new Regex(_regexTermMatchPattern, RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

        public class Term
        {
            public static Term CreateByFieldName(string fieldName, char op = '+')
            {
                return new Term(fieldName, op);
            }

            public static Term CreateByFieldKey(string encodedFieldName, char op = '+')
            {
                return new Term(Constants.DecodeName(encodedFieldName), op);
            }

            public char Op { get; set; }
            public string FieldName { get; set; }

            private Term(string fieldName, char op = '+')
            {
                FieldName = fieldName;
                Op = op;
            }
        }

        public static List<Term> ParseFormula(string expr)
        {
            // The match is not anchored and may be empty. Text that does not start with terms
            // still succeeds with no captures and yields an empty list. Only the leading run of
            // terms is read.
            var m = _regexTermMatch.Match(expr);
            var terms = new List<Term>();
            try
            {
                if (m.Success)
                {
                    for (var c = 0; c < m.Groups["Op"].Captures.Count; c++)
                    {
                        var op = m.Groups["Op"].Captures[c].Value;
                        var fieldKeyName = m.Groups["FieldKey"].Captures[c].Value;
                        // A term without a sign, normally the first one, gets '+'. Two keys joined
                        // by '-' yield ('+', first) and ('-', second). Terms keep text order and
                        // no precedence is applied here.
                        terms.Add(Term.CreateByFieldKey(fieldKeyName, string.IsNullOrEmpty(op) ? '+' : op[0]));
                    }
                };
            }
            catch (System.Exception ex)
            {
                // The error is logged, then rethrown unchanged with its original stack.
                AtlasEventLog.Write(string.Format("Balance parser failed: {0}", ex.Message), ex, System.Diagnostics.EventLogEntryType.Error);
                throw;
            }

            return terms;
        }
    }
}
