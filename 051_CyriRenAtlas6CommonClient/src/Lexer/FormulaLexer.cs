/*
 * Produces one token per Next call and moves Position past it; the parser calls it on demand and
 * may start it partway into a text. Whitespace is skipped, and once the text is used up every call
 * returns a zero-width End token. The tests run in a fixed order, column references first and
 * operators before single-character tokens, and a character that no rule accepts comes back as
 * Unknown for the parser to reject.
 */
using System.Text;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.CommonClient.Lexer
{
    /// <summary>
    /// Splits a value formula into tokens from Position on: numbers, "strings" ("" for a quote),
    /// names, column references [C1] and @[C1], operators and brackets.
    /// </summary>
    public class FormulaLexer
    {
        /// <summary>
        /// \G anchors the match at Position; the optional "@" marks a label reference.
        /// </summary>
        private static readonly Regex ColumnRegex = new Regex(@"\G@?" + FormulaConstants.COLUMN_REGEX_PATTERN);
        /// <summary>
        /// Two-character operators come first so "&lt;=" isn't split into "&lt;" and "=".
        /// </summary>
        private static readonly string[] Operators = { "<=", ">=", "!=", "+", "-", "*", "/", "%", "<", ">", "=" };

        public FormulaLexer(string text, int position)
        {
            Text = text;
            Position = position;
        }

        public string Text { get; }

        public int Position { get; set; }

        public Token Next()
        {
            while (Position < Text.Length && char.IsWhiteSpace(Text[Position]))
                Position++;
            var start = Position;
            if (Position >= Text.Length)
                return new Token(TokenType.End, string.Empty, start, start);

            var c = Text[Position];
            var column = ColumnRegex.Match(Text, Position);
            if (column.Success)
            {
                Position += column.Length;
                return new Token(c == '@' ? TokenType.ColumnVariable : TokenType.Column, column.Value, start, Position - 1);
            }
            // A number may start with a digit or with a "." followed by a digit, and it takes in
            // every following dot, so "1.2.3" is one token.
            if (char.IsDigit(c) || (c == '.' && Position + 1 < Text.Length && char.IsDigit(Text[Position + 1])))
            {
                while (Position < Text.Length && (char.IsDigit(Text[Position]) || Text[Position] == '.'))
                    Position++;
                return Take(TokenType.Number, start);
            }
            if (char.IsLetter(c) || c == '_')
            {
                while (Position < Text.Length && (char.IsLetterOrDigit(Text[Position]) || Text[Position] == '_'))
                    Position++;
                return Take(TokenType.Identifier, start);
            }
            if (c == '"')
            {
                var value = new StringBuilder();
                Position++;
                while (Position < Text.Length)
                {
                    // A doubled quote skips the first quote and appends the second, e.g. "a""b"
                    // yields a"b; a single quote ends the string.
                    if (Text[Position] == '"')
                    {
                        if (Position + 1 < Text.Length && Text[Position + 1] == '"')
                            Position++;
                        else
                            break;
                    }
                    value.Append(Text[Position]);
                    Position++;
                }
                // An unclosed string becomes an Unknown token covering the rest of the text, which
                // the parser reports as unexpected.
                if (Position >= Text.Length)
                    return new Token(TokenType.Unknown, Text.Substring(start), start, Text.Length - 1);
                Position++;
                return new Token(TokenType.String, value.ToString(), start, Position - 1);
            }
            foreach (var op in Operators)
            {
                if (string.CompareOrdinal(Text, Position, op, 0, op.Length) == 0)
                {
                    Position += op.Length;
                    return Take(TokenType.Operator, start);
                }
            }
            // Position moves before the switch, so even an Unknown character is consumed and
            // lexing can't stall.
            Position++;
            switch (c)
            {
                case '(':
                    return Take(TokenType.LeftParen, start);
                case ')':
                    return Take(TokenType.RightParen, start);
                case ',':
                    return Take(TokenType.Comma, start);
                default:
                    return Take(TokenType.Unknown, start);
            }
        }

        private Token Take(TokenType type, int start)
        {
            // End is inclusive, being the last character's index, so a one-character token has
            // Start equal to End.
            return new Token(type, Text.Substring(start, Position - start), start, Position - 1);
        }
    }
}
