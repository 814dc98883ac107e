// Stand-in for the X++ select statement that AxaptaRecord.ExecuteStmt runs:
//   select [forupdate] [firstonly] * | field, ... from %1 [where <condition>]
// where a condition compares %1.field with a literal (==, !=, <, <=, >, >=) and conditions join
// with &&, || and !, with parentheses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Microsoft.Dynamics.BusinessConnectorNet
{
    internal sealed class SelectStatement
    {
        private abstract class Cond
        {
            public abstract bool Eval(AxaptaRecord buffer, Dictionary<string, object> row);
        }

        private sealed class Logic : Cond
        {
            public string Op;
            public Cond Left, Right;
            public override bool Eval(AxaptaRecord b, Dictionary<string, object> r)
            {
                switch (Op)
                {
                    case "&&": return Left.Eval(b, r) && Right.Eval(b, r);
                    case "||": return Left.Eval(b, r) || Right.Eval(b, r);
                    default: return !Left.Eval(b, r);
                }
            }
        }

        private sealed class Comparison : Cond
        {
            public string Field;
            public string Op;
            public object Literal;
            public override bool Eval(AxaptaRecord b, Dictionary<string, object> r)
            {
                int index;
                var field = b.FieldByName(Field, out index);
                var value = XValue.Read(r, field, index);
                object literal = Literal is string s && s.Length == 0 && !(value is string) ? XValue.Default(field) : XValue.ToFieldType(b.Store, field, Literal);
                int c = XValue.Compare(value, literal);
                switch (Op)
                {
                    case "==": return c == 0;
                    case "!=": return c != 0;
                    case "<": return c < 0;
                    case "<=": return c <= 0;
                    case ">": return c > 0;
                    default: return c >= 0;
                }
            }
        }

        private readonly List<string> _tokens = new List<string>();
        private int _pos;
        private readonly AxSession _session;
        private Cond _where;

        public bool ForUpdate;
        public bool FirstOnly;

        private SelectStatement(AxSession session) { _session = session; }

        public bool Matches(AxaptaRecord buffer, Dictionary<string, object> row)
        {
            return _where == null || _where.Eval(buffer, row);
        }

        public static SelectStatement Parse(string statement, AxSession session)
        {
            var s = new SelectStatement(session);
            s.Tokenize(statement ?? string.Empty);
            s.Expect("select");
            while (s.Peek() != null && !s.Is("*") && !s.Is("from"))
            {
                // Other words are hints or a field list; every field is read anyway.
                string word = s.Next().ToLowerInvariant();
                if (word == "forupdate") s.ForUpdate = true;
                else if (word == "firstonly") s.FirstOnly = true;
            }
            if (s.Is("*")) s.Next();
            s.Expect("from");
            if (s.Next() != "%1") throw s.Fail("only 'from %1' is supported");
            if (s.Is("where"))
            {
                s.Next();
                s._where = s.ParseOr();
            }
            if (s.Peek() != null) throw s.Fail("unexpected '" + s.Peek() + "'");
            return s;
        }

        private Cond ParseOr()
        {
            var left = ParseAnd();
            while (Is("||")) { Next(); left = new Logic { Op = "||", Left = left, Right = ParseAnd() }; }
            return left;
        }

        private Cond ParseAnd()
        {
            var left = ParseUnary();
            while (Is("&&")) { Next(); left = new Logic { Op = "&&", Left = left, Right = ParseUnary() }; }
            return left;
        }

        private Cond ParseUnary()
        {
            if (Is("!")) { Next(); return new Logic { Op = "!", Left = ParseUnary() }; }
            if (Is("("))
            {
                Next();
                var inner = ParseOr();
                Expect(")");
                return inner;
            }
            string field = Next();
            if (field == null || !field.StartsWith("%1.", StringComparison.Ordinal)) throw Fail("expected %1.field");
            string op = Next();
            if (op != "==" && op != "!=" && op != "<" && op != "<=" && op != ">" && op != ">=") throw Fail("expected a comparison");
            string literal = Next();
            if (literal == null) throw Fail("expected a value");
            object value = literal.StartsWith("\u0001", StringComparison.Ordinal) ? (object)literal.Substring(1)
                : string.Equals(literal, "true", StringComparison.OrdinalIgnoreCase) ? (object)1
                : string.Equals(literal, "false", StringComparison.OrdinalIgnoreCase) ? (object)0
                : literal;
            return new Comparison { Field = field.Substring(3), Op = op, Literal = value };
        }

        private void Tokenize(string text)
        {
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '\'' || c == '"')
                {
                    var sb = new StringBuilder("\u0001");   // marks a quoted literal
                    i++;
                    while (i < text.Length && text[i] != c)
                    {
                        if (text[i] == '\\' && i + 1 < text.Length) i++;
                        sb.Append(text[i++]);
                    }
                    i++;
                    _tokens.Add(sb.ToString());
                    continue;
                }
                string two = i + 1 < text.Length ? text.Substring(i, 2) : null;
                if (two == "==" || two == "!=" || two == "<=" || two == ">=" || two == "&&" || two == "||")
                {
                    _tokens.Add(two);
                    i += 2;
                    continue;
                }
                if ("()<>!*,".IndexOf(c) >= 0)
                {
                    _tokens.Add(c.ToString());
                    i++;
                    continue;
                }
                int start = i;
                while (i < text.Length && !char.IsWhiteSpace(text[i]) && "()<>!=&|,'\"".IndexOf(text[i]) < 0) i++;
                if (i == start) throw Fail("unexpected '" + c + "'");
                _tokens.Add(text.Substring(start, i - start));
            }
        }

        private string Peek() => _pos < _tokens.Count ? _tokens[_pos] : null;
        private string Next() => _pos < _tokens.Count ? _tokens[_pos++] : null;
        private bool Is(string token) => string.Equals(Peek(), token, StringComparison.OrdinalIgnoreCase);

        private void Expect(string token)
        {
            if (!Is(token)) throw Fail("expected '" + token + "'");
            _pos++;
        }

        private XppException Fail(string what)
        {
            return _session.Error("Syntax error in select statement: " + what + ".");
        }
    }
}
