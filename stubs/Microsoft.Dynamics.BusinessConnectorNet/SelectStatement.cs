// Stand-in for the X++ select statement that AxaptaRecord.ExecuteStmt runs, in the form the
// callers write it:
//   select [forupdate] * from %1 [where %1.field == value]
using System;
using System.Collections.Generic;

namespace Microsoft.Dynamics.BusinessConnectorNet
{
    internal sealed class SelectStatement
    {
        private string[] _tokens;
        private int _pos;
        private readonly AxSession _session;
        private string _field;
        private string _literal;

        public bool ForUpdate;

        private SelectStatement(AxSession session) { _session = session; }

        public bool Matches(AxaptaRecord buffer, Dictionary<string, object> row)
        {
            if (_field == null) return true;
            int index;
            var field = buffer.FieldByName(_field, out index);
            var value = XValue.Read(row, field, index);
            return XValue.Compare(value, XValue.ToFieldType(buffer.Store, field, _literal)) == 0;
        }

        public static SelectStatement Parse(string statement, AxSession session)
        {
            var s = new SelectStatement(session);
            s._tokens = (statement ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            s.Expect("select");
            while (s.Peek() != null && !s.Is("*") && !s.Is("from"))
            {
                // Other words are hints; every field is read anyway.
                if (s.Next().ToLowerInvariant() == "forupdate") s.ForUpdate = true;
            }
            if (s.Is("*")) s.Next();
            s.Expect("from");
            // This stub accepts only an optional forupdate hint, *, from %1 and at most one
            // %1.field == value condition, and it ignores any field list. Other X++ select forms,
            // such as joins, order by, other operators or several conditions, fail here with a
            // syntax error.
            if (s.Next() != "%1") throw s.Fail("only 'from %1' is supported");
            if (s.Is("where"))
            {
                s.Next();
                string field = s.Next();
                if (field == null || !field.StartsWith("%1.", StringComparison.Ordinal)) throw s.Fail("expected %1.field");
                if (s.Next() != "==") throw s.Fail("expected ==");
                s._literal = s.Next();
                if (s._literal == null) throw s.Fail("expected a value");
                s._field = field.Substring(3);
            }
            if (s.Peek() != null) throw s.Fail("unexpected '" + s.Peek() + "'");
            return s;
        }

        private string Peek() => _pos < _tokens.Length ? _tokens[_pos] : null;
        private string Next() => _pos < _tokens.Length ? _tokens[_pos++] : null;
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
