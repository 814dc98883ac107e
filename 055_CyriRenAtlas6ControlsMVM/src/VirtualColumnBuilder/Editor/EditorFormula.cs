/*
 * Finds variable references written as two opening brackets, a run of digits and two closing
 * brackets, such as "[[3]]", in formula text, and describes each one as a token with its position,
 * text and parsed number. MatchVariableTokens lists the tokens in the order they appear. Replace
 * rewrites each reference with whatever string the caller's callback returns for its token. Both
 * methods use the same pattern from ReferenceRegex, so what they recognise always matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor
{
    public static class EditorFormula
    {
        public class EditorVariableToken
        {
            public EditorVariableToken(int startIndex, int length, string text, int variableIndex)
            {
                StartIndex = startIndex;
                Length = length;
                Text = text;
                VariableIndex = variableIndex;
            }

            public int StartIndex
            { get; }

            private int Length
            { get; }

            /// <summary>
            /// Inclusive end position: for "a[[12]]b" the token starts at 1 with length 6, so
            /// EndIndex is 6, the last ']'.
            /// </summary>
            public int EndIndex => StartIndex + Length - 1;

            public string Text
            { get; }

            public int VariableIndex
            { get; private set; }
        }

        public static IEnumerable<EditorVariableToken> MatchVariableTokens(string text)
        {
            // Reading the named "index" group gives the digits only, so "[[12]]" yields 12;
            // int.Parse throws OverflowException when the digits exceed the int range.
            return ReferenceRegex.Matches(text).Cast<Match>()
                .Select(match => new { match, variableRefIndex = int.Parse(match.Groups["index"].Value) }).Select(
                    a => new EditorVariableToken(a.match.Index, a.match.Length, a.match.Value,
                        a.variableRefIndex));
        }

        static Regex ReferenceRegex
        {
            // A new Regex is built on every read; the "index" group captures one or more digits
            // between the doubled brackets.
            get { return new Regex("\\[\\[(?<index>\\d+)\\]\\]"); }
        }

        public static string Replace(string formula, Func<EditorVariableToken, string> callback)
        {
            return ReferenceRegex.Replace(formula, (match) =>
            {
                var index = int.Parse(match.Groups["index"].Value);
                // Positions in the token refer to the original formula, not to the text already
                // replaced, because Regex.Replace evaluates every match against the input string.
                var editorVariable = new EditorVariableToken(match.Index, match.Length, match.Value, index);
                return callback(editorVariable);
            });
        }
    }
}
