// Part of the stand-in for the Dynamics 365 OData endpoint: parses and evaluates $filter and $orderby
// expressions against the rows (eq ne gt ge lt le, and or not, parentheses, contains/startswith/endswith,
// tolower/toupper, property paths through single-valued navigations, and the OData literal forms).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace ODataEndpoint
{
    /// <summary>
    /// Lexes a $filter or key-predicate string with one anchored regex into typed tokens, parses
    /// them by recursive descent into a tree of Expr nodes, and evaluates that tree against one row
    /// at a time through a Context. Precedence runs or, then and, then not, then a single
    /// comparison between two primaries. Path segments before the last must be single-valued
    /// navigations, followed through the first related row, and a missing row yields null. Null
    /// operands make eq and ne compare nullness and make every other comparison false.
    /// </summary>
    internal abstract class Expr
    {
        public abstract object Eval(Context ctx);
    }

    /// <summary>A row of a set; paths are read through it.</summary>
    internal class Context
    {
        public DataStore Store;
        public EntitySetDef Set;
        public Dictionary<string, object> Row;

        public object ReadPath(string path)
        {
            var set = Set;
            var row = Row;
            var segments = path.Split('/');
            for (int i = 0; i < segments.Length; i++)
            {
                if (row == null) return null;
                var segment = segments[i];
                if (i == segments.Length - 1 && set.Property(segment) != null)
                {
                    object value;
                    row.TryGetValue(segment, out value);
                    return value;
                }
                var nav = set.Navigation(segment);
                if (nav == null || i == segments.Length - 1 || nav.Collection)
                {
                    throw new ODataError(400, string.Format("Could not find a property named '{0}' on type '{1}.{2}' usable here.", segment, Store.Namespace, set.EntityType));
                }
                var target = Store.Set(nav.Target);
                row = Query.Related(Store, row, nav).FirstOrDefault();
                set = target;
            }
            return null;
        }
    }

    internal class Literal : Expr
    {
        public object Value;
        public override object Eval(Context ctx) { return Value; }
    }

    internal class PathExpr : Expr
    {
        public string Path;
        public override object Eval(Context ctx) { return ctx.ReadPath(Path); }
    }

    internal class Unary : Expr
    {
        public Expr Operand;
        public override object Eval(Context ctx) { return !Filter.Truth(Operand.Eval(ctx)); }
    }

    internal class Binary : Expr
    {
        public string Op;
        public Expr Left, Right;

        public override object Eval(Context ctx)
        {
            switch (Op)
            {
                case "and": return Filter.Truth(Left.Eval(ctx)) && Filter.Truth(Right.Eval(ctx));
                case "or": return Filter.Truth(Left.Eval(ctx)) || Filter.Truth(Right.Eval(ctx));
            }
            var l = Left.Eval(ctx);
            var r = Right.Eval(ctx);
            if (l == null || r == null)
            {
                if (Op == "eq") return l == null && r == null;
                if (Op == "ne") return !(l == null && r == null);
                return false;
            }
            int c = Filter.Compare(l, r);
            switch (Op)
            {
                case "eq": return c == 0;
                case "ne": return c != 0;
                case "gt": return c > 0;
                case "ge": return c >= 0;
                case "lt": return c < 0;
                case "le": return c <= 0;
            }
            throw new ODataError(400, "Unknown operator " + Op);
        }
    }

    internal class Call : Expr
    {
        public string Name;
        public List<Expr> Args = new List<Expr>();

        public override object Eval(Context ctx)
        {
            var values = Args.Select(a => a.Eval(ctx)).ToList();
            string a0 = values.Count > 0 && values[0] != null ? Convert.ToString(values[0], CultureInfo.InvariantCulture) : null;
            string a1 = values.Count > 1 && values[1] != null ? Convert.ToString(values[1], CultureInfo.InvariantCulture) : null;
            switch (Name)
            {
                case "contains": return a0 != null && a1 != null && a0.IndexOf(a1, StringComparison.OrdinalIgnoreCase) >= 0;
                case "startswith": return a0 != null && a1 != null && a0.StartsWith(a1, StringComparison.OrdinalIgnoreCase);
                case "endswith": return a0 != null && a1 != null && a0.EndsWith(a1, StringComparison.OrdinalIgnoreCase);
                case "tolower": return a0 == null ? null : a0.ToLowerInvariant();
                case "toupper": return a0 == null ? null : a0.ToUpperInvariant();
                case "length": return a0 == null ? null : (object)(long)a0.Length;
                case "trim": return a0 == null ? null : a0.Trim();
            }
            throw new ODataError(400, "Unknown function " + Name);
        }
    }

    internal static class Filter
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly string[] Functions = { "contains", "startswith", "endswith", "tolower", "toupper", "length", "trim" };
        private static readonly string[] Comparisons = { "eq", "ne", "gt", "ge", "lt", "le" };

        private static readonly Regex TokenRegex = new Regex(
            @"\G\s*(?:" +
            @"(?<guid>[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})(?![\w-])|" +
            @"(?<dto>\d{4}-\d{2}-\d{2}T\d{2}:\d{2}(?::\d{2}(?:\.\d+)?)?(?:Z|[+-]\d{2}:\d{2}))|" +
            @"(?<date>\d{4}-\d{2}-\d{2})(?![\w:])|" +
            @"(?<time>\d{1,2}:\d{2}(?::\d{2}(?:\.\d+)?)?)|" +
            @"(?<num>-?\d+(?:\.\d+)?(?:[eE][+-]?\d+)?)[mMdDfFlL]?(?![\w.])|" +
            @"(?<str>'(?:[^']|'')*')|" +
            @"(?<enum>[A-Za-z_][\w.]*'(?:[^']|'')*')|" +
            @"(?<id>[A-Za-z_$][\w./]*)|" +
            @"(?<punct>[(),=]))");

        public static bool Truth(object value)
        {
            return value is bool && (bool)value;
        }

        public static int Compare(object l, object r)
        {
            if (l is DateTime && r is DateTimeOffset) l = new DateTimeOffset(DateTime.SpecifyKind((DateTime)l, DateTimeKind.Utc));
            if (r is DateTime && l is DateTimeOffset) r = new DateTimeOffset(DateTime.SpecifyKind((DateTime)r, DateTimeKind.Utc));
            if (IsNumber(l) && IsNumber(r))
            {
                if (l is double || r is double) return Convert.ToDouble(l, Inv).CompareTo(Convert.ToDouble(r, Inv));
                return Convert.ToDecimal(l, Inv).CompareTo(Convert.ToDecimal(r, Inv));
            }
            if (IsNumber(l) && r is string) r = decimal.Parse((string)r, NumberStyles.Float, Inv);
            if (IsNumber(r) && l is string) l = decimal.Parse((string)l, NumberStyles.Float, Inv);
            if (l is Guid && r is string) r = Guid.Parse((string)r);
            if (r is Guid && l is string) l = Guid.Parse((string)l);
            if (l is string && r is string) return string.Compare((string)l, (string)r, StringComparison.OrdinalIgnoreCase);
            if (l is decimal || r is decimal) return Convert.ToDecimal(l, Inv).CompareTo(Convert.ToDecimal(r, Inv));
            if (l.GetType() == r.GetType() && l is IComparable) return ((IComparable)l).CompareTo(r);
            throw new ODataError(400, string.Format("A binary operator with incompatible types was detected: '{0}' and '{1}'.", l.GetType().Name, r.GetType().Name));
        }

        private static bool IsNumber(object v)
        {
            return v is long || v is int || v is decimal || v is double;
        }

        private class Token
        {
            public string Kind;
            public string Text;
        }

        public static Expr Parse(string text)
        {
            var tokens = Lex(text);
            int pos = 0;
            var expr = ParseOr(tokens, ref pos);
            if (pos != tokens.Count) throw new ODataError(400, "Syntax error at '" + tokens[pos].Text + "' in $filter.");
            return expr;
        }

        private static List<Token> Lex(string text)
        {
            var tokens = new List<Token>();
            int pos = 0;
            while (pos < text.Length)
            {
                if (string.IsNullOrWhiteSpace(text.Substring(pos))) break;
                var m = TokenRegex.Match(text, pos);
                if (!m.Success || m.Length == 0) throw new ODataError(400, "Syntax error at position " + pos + " in '" + text + "'.");
                foreach (var kind in new[] { "guid", "dto", "date", "time", "num", "str", "enum", "id", "punct" })
                {
                    if (m.Groups[kind].Success)
                    {
                        tokens.Add(new Token { Kind = kind, Text = m.Groups[kind].Value });
                        break;
                    }
                }
                pos += m.Length;
            }
            return tokens;
        }

        private static bool IsWord(List<Token> t, int pos, string word)
        {
            return pos < t.Count && t[pos].Kind == "id" && t[pos].Text == word;
        }

        private static void Expect(List<Token> t, ref int pos, string punct)
        {
            if (pos >= t.Count || t[pos].Text != punct) throw new ODataError(400, "'" + punct + "' expected in $filter.");
            pos++;
        }

        private static Expr ParseOr(List<Token> t, ref int pos)
        {
            var left = ParseAnd(t, ref pos);
            while (IsWord(t, pos, "or"))
            {
                pos++;
                left = new Binary { Op = "or", Left = left, Right = ParseAnd(t, ref pos) };
            }
            return left;
        }

        private static Expr ParseAnd(List<Token> t, ref int pos)
        {
            var left = ParseNot(t, ref pos);
            while (IsWord(t, pos, "and"))
            {
                pos++;
                left = new Binary { Op = "and", Left = left, Right = ParseNot(t, ref pos) };
            }
            return left;
        }

        private static Expr ParseNot(List<Token> t, ref int pos)
        {
            if (IsWord(t, pos, "not"))
            {
                pos++;
                return new Unary { Operand = ParseNot(t, ref pos) };
            }
            var left = ParsePrimary(t, ref pos);
            // Only one comparison is read per operand, and not takes the whole comparison after
            // it, so not a eq b means not (a eq b); the OData standard ranks not above eq and also
            // defines arithmetic operators (add, sub, mul, div, mod), which end in a syntax error
            // here.
            if (pos < t.Count && t[pos].Kind == "id" && Comparisons.Contains(t[pos].Text))
            {
                var op = t[pos++].Text;
                return new Binary { Op = op, Left = left, Right = ParsePrimary(t, ref pos) };
            }
            return left;
        }

        private static Expr ParsePrimary(List<Token> t, ref int pos)
        {
            if (pos >= t.Count) throw new ODataError(400, "Unexpected end of $filter.");
            var token = t[pos++];
            switch (token.Kind)
            {
                case "punct":
                    if (token.Text != "(") break;
                    var inner = ParseOr(t, ref pos);
                    Expect(t, ref pos, ")");
                    return inner;
                case "str": return new Literal { Value = Unquote(token.Text) };
                case "guid": return new Literal { Value = Guid.Parse(token.Text) };
                case "dto": return new Literal { Value = DateTimeOffset.Parse(token.Text, Inv, DateTimeStyles.AssumeUniversal) };
                case "date": return new Literal { Value = DateTime.ParseExact(token.Text, "yyyy-MM-dd", Inv) };
                case "time": return new Literal { Value = TimeSpan.Parse(token.Text, Inv) };
                case "num":
                    // Number suffixes are dropped, so 1.5d and 2d, which OData types as
                    // Edm.Double, become a decimal and a long here.
                    if (token.Text.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0) return new Literal { Value = decimal.Parse(token.Text, NumberStyles.Float, Inv) };
                    return new Literal { Value = long.Parse(token.Text, Inv) };
                // Any prefixed quoted literal lands here, so typed forms such as duration'P1D'
                // become plain strings rather than the OData types they name.
                case "enum":
                    // Ns.EnumType'Member': enum values are held as member names.
                    var quote = token.Text.IndexOf('\'');
                    return new Literal { Value = Unquote(token.Text.Substring(quote)) };
                case "id":
                    if (token.Text == "null") return new Literal { Value = null };
                    if (token.Text == "true") return new Literal { Value = true };
                    if (token.Text == "false") return new Literal { Value = false };
                    // Only these seven functions exist here; others that OData defines, such as
                    // substring, indexof, year or now, and lambda forms like any and all, are read
                    // as a path and end in a syntax error.
                    if (Functions.Contains(token.Text) && pos < t.Count && t[pos].Text == "(")
                    {
                        pos++;
                        var call = new Call { Name = token.Text };
                        if (t[pos].Text != ")")
                        {
                            call.Args.Add(ParseOr(t, ref pos));
                            while (pos < t.Count && t[pos].Text == ",")
                            {
                                pos++;
                                call.Args.Add(ParseOr(t, ref pos));
                            }
                        }
                        Expect(t, ref pos, ")");
                        return call;
                    }
                    return new PathExpr { Path = token.Text };
            }
            throw new ODataError(400, "Syntax error at '" + token.Text + "' in $filter.");
        }

        private static string Unquote(string quoted)
        {
            return quoted.Substring(1, quoted.Length - 2).Replace("''", "'");
        }

        /// <summary>Reads a key predicate: a single literal, or name=literal pairs joined by commas.</summary>
        public static List<KeyValuePair<string, object>> ParseKey(string text)
        {
            var tokens = Lex(text);
            var result = new List<KeyValuePair<string, object>>();
            int pos = 0;
            while (pos < tokens.Count)
            {
                string name = null;
                if (tokens[pos].Kind == "id" && pos + 1 < tokens.Count && tokens[pos + 1].Text == "=")
                {
                    name = tokens[pos].Text;
                    pos += 2;
                }
                var literal = ParsePrimary(tokens, ref pos) as Literal;
                if (literal == null) throw new ODataError(400, "Bad key predicate '" + text + "'.");
                result.Add(new KeyValuePair<string, object>(name, literal.Value));
                if (pos < tokens.Count) Expect(tokens, ref pos, ",");
            }
            return result;
        }
    }
}
