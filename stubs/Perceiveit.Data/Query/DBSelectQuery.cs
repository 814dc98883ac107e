// Stand-in for Perceiveit.Data (DynamicSQL): SELECT fields FROM table [JOIN ... ON ...] [WHERE ...]
// [GROUP BY ...] [ORDER BY ...] [row limit], built call by call. As(...) names the last field or
// joined table; And(...) after On(...) adds to that join's condition.
using System;
using System.Collections.Generic;

namespace Perceiveit.Data.Query
{
    public class DBSelectQuery : DBQuery
    {
        private class SelectField
        {
            public DBClause Clause;
            public string Alias;
        }

        private class Join
        {
            public string Kind;
            public DBTable Table;
            public DBComparison On;
        }

        private readonly List<SelectField> _fields = new List<SelectField>();
        private readonly List<Join> _joins = new List<Join>();
        private readonly List<DBClause> _groupBy = new List<DBClause>();
        private readonly List<KeyValuePair<DBClause, Order>> _orderBy = new List<KeyValuePair<DBClause, Order>>();
        private DBTable _from;
        private DBComparison _where;
        private int _offset;
        private int? _count;
        private object _last;

        public DBSelectQuery Field(DBClause field)
        {
            var entry = new SelectField { Clause = field };
            _fields.Add(entry);
            _last = entry;
            return this;
        }

        public DBSelectQuery As(string alias)
        {
            var field = _last as SelectField;
            var join = _last as Join;
            if (field != null) field.Alias = alias;
            else if (join != null) join.Table.As(alias);
            else throw new InvalidOperationException("As(" + alias + ") follows no field or table");
            return this;
        }

        public DBSelectQuery From(string table)
        {
            return From(DBTable.Table(table));
        }

        public DBSelectQuery From(DBTable table)
        {
            _from = table;
            _last = null;
            return this;
        }

        public DBSelectQuery InnerJoin(string table)
        {
            return AddJoin("INNER JOIN", table);
        }

        public DBSelectQuery LeftJoin(string table)
        {
            return AddJoin("LEFT OUTER JOIN", table);
        }

        private DBSelectQuery AddJoin(string kind, string table)
        {
            var join = new Join { Kind = kind, Table = DBTable.Table(table) };
            _joins.Add(join);
            _last = join;
            return this;
        }

        public DBSelectQuery On(string leftTable, string leftField, Compare op, string rightTable, string rightField)
        {
            var join = _last as Join;
            if (join == null) throw new InvalidOperationException("On(...) follows no join");
            join.On = DBComparison.Compare(DBField.Field(leftTable, leftField), op, DBField.Field(rightTable, rightField));
            return this;
        }

        public DBSelectQuery And(string leftTable, string leftField, Compare op, string rightTable, string rightField)
        {
            var comparison = DBComparison.Compare(DBField.Field(leftTable, leftField), op, DBField.Field(rightTable, rightField));
            var join = _last as Join;
            if (join != null)
                join.On = join.On == null ? comparison : DBComparison.All(join.On, comparison);
            else
                AndWhere(comparison);
            return this;
        }

        public DBSelectQuery Where(DBComparison comparison)
        {
            _where = comparison;
            _last = null;
            return this;
        }

        public DBSelectQuery AndWhere(DBComparison comparison)
        {
            _where = _where == null ? comparison : DBComparison.All(_where, comparison);
            _last = null;
            return this;
        }

        public DBSelectQuery GroupBy(string field)
        {
            return GroupBy(DBField.Field(field));
        }

        public DBSelectQuery GroupBy(DBClause clause)
        {
            _groupBy.Add(clause);
            return this;
        }

        public DBSelectQuery OrderBy(string field, Order order)
        {
            return OrderBy(DBField.Field(field), order);
        }

        public DBSelectQuery OrderBy(DBClause clause, Order order)
        {
            _orderBy.Add(new KeyValuePair<DBClause, Order>(clause, order));
            return this;
        }

        /// <summary>
        /// Skips offset rows and returns at most count rows.
        /// </summary>
        public DBSelectQuery TopRange(int offset, int count)
        {
            _offset = offset;
            _count = count;
            return this;
        }

        public override void BuildStatement(DBStatementBuilder builder)
        {
            if (_from == null) throw new InvalidOperationException("SELECT has no FROM table");
            builder.WriteRaw("SELECT ");
            if (_fields.Count == 0)
                builder.WriteRaw("*");
            for (int i = 0; i < _fields.Count; i++)
            {
                if (i > 0) builder.WriteRaw(", ");
                _fields[i].Clause.BuildStatement(builder);
                var function = _fields[i].Clause as DBFunction;
                var alias = _fields[i].Alias ?? (function != null ? function.Alias : null);
                if (!string.IsNullOrEmpty(alias))
                {
                    builder.WriteRaw(" AS ");
                    builder.WriteIdentifier(alias);
                }
            }
            builder.WriteRaw(" FROM ");
            _from.BuildStatement(builder);
            foreach (var join in _joins)
            {
                builder.WriteRaw(" " + join.Kind + " ");
                join.Table.BuildStatement(builder);
                if (join.On == null) throw new InvalidOperationException(join.Kind + " " + join.Table.Name + " has no ON condition");
                builder.WriteRaw(" ON ");
                join.On.BuildStatement(builder);
            }
            if (_where != null)
            {
                builder.WriteRaw(" WHERE ");
                _where.BuildStatement(builder);
            }
            WriteList(builder, " GROUP BY ", _groupBy, (b, c) => c.BuildStatement(b));
            WriteList(builder, " ORDER BY ", _orderBy, (b, o) =>
            {
                o.Key.BuildStatement(b);
                b.WriteRaw(o.Value == Order.Descending ? " DESC" : " ASC");
            });
            if (_count.HasValue)
                builder.WriteLimit(_offset, _count.Value);
        }

        private static void WriteList<T>(DBStatementBuilder builder, string keyword, List<T> items, Action<DBStatementBuilder, T> write)
        {
            for (int i = 0; i < items.Count; i++)
            {
                builder.WriteRaw(i == 0 ? keyword : ", ");
                write(builder, items[i]);
            }
        }
    }
}
