namespace CyriRen.Atlas6.CommonClient.Lexer
{
    public enum TokenType
    {
        Number,
        String,
        Identifier,
        Column,
        ColumnVariable,
        Operator,
        LeftParen,
        RightParen,
        Comma,
        End,
        Unknown
    }

    /// <summary>
    /// one token of a formula; Start and End are inclusive positions in the formula text
    /// </summary>
    public class Token
    {
        public Token(TokenType type, string text, int start, int end)
        {
            Type = type;
            Text = text;
            Start = start;
            End = end;
        }

        public TokenType Type { get; }

        /// <summary>
        /// the token as written; for a string literal, its value without quotes
        /// </summary>
        public string Text { get; }

        public int Start { get; }

        public int End { get; }
    }
}
