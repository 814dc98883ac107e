/*
 * Turns a formula string into an AstNode tree by recursive descent over tokens from FormulaLexer.
 * Parse chooses between two modes. Quoted text goes to ParseText, which scans characters itself
 * and starts the lexer only for each %(…) part. Anything else is parsed as one expression that
 * must use up the whole input. The parse methods share the current token in _token as their
 * lookahead and call Advance only after using it. Run wraps every entry point: it resets
 * ErrorMessage and sets _offset, which NewRange stamps on each Range and which error positions
 * add, so both refer to the whole formula.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonClient.Lexer;

namespace CyriRen.Atlas6.CommonClient.Compiler
{
    /// <summary>
    /// Parses a virtual column formula into a tree. A formula in single quotes is text, in which
    /// [C1] and %[C1] stand for a column's value, @[C1] for its label, %(expression) for a
    /// computed value, {format} right after one of these for its format, and %%% parts a link's
    /// label from its address. Any other formula is a value expression: numbers, "strings",
    /// true/false, column references, function calls, unary minus, + - * / %, comparisons
    /// &lt; &lt;= &gt; &gt;= = != and brackets.
    /// </summary>
    public class AtlasFormulaParser
    {
        /// <summary>
        /// \G anchors the match at the scan position, so it counts only when a column starts
        /// exactly there; the op group holds "@", "%" or nothing.
        /// </summary>
        private static readonly Regex ColumnRegex = new Regex(@"\G(?<op>[@%]?)(?<column>" + FormulaConstants.COLUMN_REGEX_PATTERN + ")");

        private const string HyperlinkSeparator = "%%%";

        private FormulaLexer _lexer;
        private Token _token;
        /// <summary>
        /// Where the parsed text starts in the whole formula: 0 for value formulas, 1 for quoted
        /// text so positions skip the opening quote.
        /// </summary>
        private int _offset;

        /// <summary>
        /// when false, a syntax error returns null and sets ErrorMessage instead of throwing
        /// </summary>
        public bool IsRaiseException { get; set; } = true;

        public string ErrorMessage { get; private set; }

        public AstNode Parse(string formula)
        {
            // A lone "'" has length 1 and goes to the value parser. Offset 1 makes ranges count
            // from the formula's first character, e.g. the [C1] in "'x[C1]'" gets Range(1,4) with
            // Offset 1, which ApplyOffset turns into 2..5.
            if (formula.StartsWith("'") && formula.EndsWith("'") && formula.Length > 1)
                return ParseInnerFormat(formula.Substring(1, formula.Length - 2), 1);
            return ParseValueFormula(formula);
        }

        public AstNode ParseValueFormula(string formula)
        {
            return ParseNestedExpression(formula, 0);
        }

        public AstNode ParseNestedExpression(string formula, int offset)
        {
            return Run(formula, offset, () =>
            {
                // Lexing starts at 0 whatever the offset is, because the offset only shifts
                // reported positions; a token left after a full expression, such as the ")" in
                // "1)", is an error.
                Start(formula, 0);
                var node = ParseExpression();
                if (_token.Type != TokenType.End)
                    throw Unexpected();
                return node;
            });
        }

        public AstNode ParseInnerFormat(string text, int offset)
        {
            return Run(text, offset, () => ParseText(text));
        }

        private AstNode Run(string text, int offset, Func<AstNode> parse)
        {
            // Cleared first so a message from an earlier parse doesn't outlive a successful one;
            // only FormatException is turned into ErrorMessage, and other exceptions pass through
            // either way.
            ErrorMessage = null;
            _offset = offset;
            try
            {
                return parse();
            }
            catch (FormatException ex)
            {
                if (IsRaiseException)
                    throw;
                ErrorMessage = ex.Message;
                return null;
            }
        }

        private AstNode ParseText(string text)
        {
            // Builds a string.Format pattern plus one child per dynamic part, e.g. "Total [C1]{N2}
            // units" becomes "Total {0} units" with one CustomFormatNode child that holds "N2"
            // around a ColumnValueNode.
            var format = new StringBuilder();
            var parts = new List<AstNode>();
            var i = 0;
            while (i < text.Length)
            {
                AstNode part = null;
                // "%%%" parts a hyperlink's label from its address and stays text
                if (string.CompareOrdinal(text, i, HyperlinkSeparator, 0, HyperlinkSeparator.Length) == 0)
                {
                    format.Append(HyperlinkSeparator);
                    i += HyperlinkSeparator.Length;
                    continue;
                }
                var column = ColumnRegex.Match(text, i);
                if (column.Success)
                {
                    var op = column.Groups["op"].Value;
                    var columnText = column.Groups["column"].Value;
                    // With no operator the column becomes a plain ColumnValueNode; with "@" or "%"
                    // it becomes a ColumnVariableNode that keeps the operator.
                    part = op.Length == 0 ? new ColumnValueNode(columnText) : new ColumnVariableNode(op, columnText);
                    part.Range = NewRange(i, i + column.Length - 1);
                    i += column.Length;
                }
                else if (string.CompareOrdinal(text, i, "%(", 0, 2) == 0)
                {
                    // The lexer reads the same text from just past "%(", so token positions are
                    // already text positions; the expression must stop at ")", and scanning
                    // resumes after it.
                    Start(text, i + 2);
                    var expression = ParseExpression();
                    if (_token.Type != TokenType.RightParen)
                        throw Unexpected();
                    part = new NestedExpressionNode();
                    part.AddChild(expression);
                    part.Range = NewRange(i, _token.End);
                    i = _token.End + 1;
                }
                if (part == null)
                {
                    var c = text[i];
                    // Literal braces are doubled so string.Format reads them as text, e.g. "a{b"
                    // is kept as "a{{b".
                    format.Append(c == '{' || c == '}' ? new string(c, 2) : c.ToString());
                    i++;
                    continue;
                }
                // A "{" right after a dynamic part opens that part's format, which runs to the
                // first "}" with no escaping; the CustomFormatNode's range covers only the braced
                // format.
                if (i < text.Length && text[i] == '{')
                {
                    var close = text.IndexOf('}', i);
                    if (close < 0)
                        throw new FormatException($"Missing '}}' for the format at position {i + _offset + 1}");
                    part = new CustomFormatNode(part, text.Substring(i + 1, close - i - 1)) { Range = NewRange(i, close) };
                    i = close + 1;
                }
                // The slot number is the part's index in parts, so the slots match the order in
                // which the children are added below.
                format.Append("{" + parts.Count + "}");
                parts.Add(part);
            }
            // Empty quoted text gives an empty format, no children and Range(0, -1).
            var node = new FormatExpressionNode(format.ToString()) { Range = NewRange(0, text.Length - 1) };
            parts.ForEach(node.AddChild);
            return node;
        }

        private void Start(string text, int position)
        {
            // Each Start replaces the lexer and loads its first token, so the parse methods always
            // find the next unread token in _token.
            _lexer = new FormulaLexer(text, position);
            Advance();
        }

        private void Advance()
        {
            _token = _lexer.Next();
        }

        private bool IsOperator(params string[] ops)
        {
            return _token.Type == TokenType.Operator && Array.IndexOf(ops, _token.Text) >= 0;
        }

        /// <summary>
        /// Precedence from low to high is comparisons, then + and -, then * / %, then unary minus,
        /// then primaries. Each level loops, so operators of one level group to the left: "1 - 2 -
        /// 3" is (1 - 2) - 3, and "1 + 2 * 3" is 1 + (2 * 3).
        /// </summary>
        private AstNode ParseExpression()
        {
            var node = ParseAdditive();
            while (IsOperator("<", "<=", ">", ">=", "=", "!="))
                node = ParseBinary(node, ParseAdditive);
            return node;
        }

        private AstNode ParseAdditive()
        {
            var node = ParseTerm();
            while (IsOperator("+", "-"))
                node = ParseBinary(node, ParseTerm);
            return node;
        }

        private AstNode ParseTerm()
        {
            var node = ParseUnary();
            while (IsOperator("*", "/", "%"))
                node = ParseBinary(node, ParseUnary);
            return node;
        }

        private AstNode ParseBinary(AstNode left, Func<AstNode> parseRight)
        {
            // The operator text is read before Advance moves past it; the range runs from the left
            // operand's start to the right operand's end.
            var node = new BinaryOperationNode(_token.Text);
            Advance();
            var right = parseRight();
            node.AddChild(left);
            node.AddChild(right);
            node.Range = NewRange(left.Range.Start, right.Range.End);
            return node;
        }

        private AstNode ParseUnary()
        {
            if (!IsOperator("-"))
                return ParsePrimary();
            var start = _token.Start;
            Advance();
            // The recursion lets minus repeat, so "--2" gives two nested UnaryNodes, with each
            // range starting at its own "-".
            var operand = ParseUnary();
            return new UnaryNode("-", operand) { Range = NewRange(start, operand.Range.End) };
        }

        private AstNode ParsePrimary()
        {
            var token = _token;
            AstNode node;
            switch (token.Type)
            {
                case TokenType.Number:
                    // Invariant culture with only a decimal point allowed, so "2.5" reads the same
                    // in every locale; a token such as "1.2.3" makes double.Parse throw
                    // FormatException, which Run handles like any syntax error.
                    node = new NumberNode(double.Parse(token.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture), token.Text.Contains("."));
                    break;
                case TokenType.String:
                    node = new StringNode(token.Text);
                    break;
                case TokenType.Column:
                    node = new ColumnValueNode(token.Text);
                    break;
                case TokenType.ColumnVariable:
                    // Strips the leading "@" so the text has the same form as a plain column
                    // reference.
                    node = new ColumnVariableNode("@", token.Text.Substring(1));
                    break;
                case TokenType.LeftParen:
                    // Brackets add no node; the inner expression keeps its own range without them.
                    Advance();
                    node = ParseExpression();
                    if (_token.Type != TokenType.RightParen)
                        throw Unexpected();
                    Advance();
                    return node;
                case TokenType.Identifier:
                    // One token of lookahead decides: a name followed by "(" is a call, and
                    // anything else must be a boolean, which bool.TryParse reads without regard to
                    // case, so "TRUE" works.
                    Advance();
                    if (_token.Type == TokenType.LeftParen)
                        return ParseCall(token);
                    bool value;
                    if (!bool.TryParse(token.Text, out value))
                        throw new FormatException($"Unknown name '{token.Text}' at position {token.Start + _offset + 1}");
                    return new BoolNode(value) { Range = NewRange(token.Start, token.End) };
                default:
                    throw Unexpected();
            }
            node.Range = NewRange(token.Start, token.End);
            Advance();
            return node;
        }

        private AstNode ParseCall(Token name)
        {
            var node = new FuncCallNode(name.Text);
            Advance();
            // A ")" straight away gives a call with no children; otherwise the arguments are
            // comma-separated full expressions, so "f(a < b, 1)" gets two children.
            if (_token.Type != TokenType.RightParen)
            {
                node.AddChild(ParseExpression());
                while (_token.Type == TokenType.Comma)
                {
                    Advance();
                    node.AddChild(ParseExpression());
                }
                if (_token.Type != TokenType.RightParen)
                    throw Unexpected();
            }
            node.Range = NewRange(name.Start, _token.End);
            Advance();
            return node;
        }

        private Range NewRange(int start, int end)
        {
            // Every range carries the current offset so Range.ApplyOffset can later map it onto
            // the whole formula.
            return new Range(start, end, _offset);
        }

        private FormatException Unexpected()
        {
            // Message positions are one-based and include the offset, e.g. a stray ")" at index 3
            // of a value formula is reported at position 4.
            if (_token.Type == TokenType.End)
                return new FormatException("Unexpected end of formula");
            return new FormatException($"Unexpected '{_token.Text}' at position {_token.Start + _offset + 1}");
        }
    }
}
