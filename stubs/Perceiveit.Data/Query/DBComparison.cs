// Stand-in for Perceiveit.Data (DynamicSQL): conditions of WHERE and JOIN ... ON, each written
// in brackets so that combined conditions keep their grouping.
using System.Collections.Generic;

namespace Perceiveit.Data.Query
{
    /// <summary>
    /// Builds conditions from static factories that return private subclasses, each writing its
    /// parts through the statement builder inside its own brackets, so nested Not, All and Any
    /// calls keep their grouping. For example, All(x = 1, Any(y = 2, z = 3)) writes "((x = 1) AND
    /// ((y = 2) OR (z = 3)))".
    /// </summary>
    public abstract class DBComparison : DBClause
    {
        public static DBComparison Equal(DBClause left, DBClause right)
        {
            return new BinaryComparison(left, Query.Compare.Equal, right);
        }

        public static DBComparison Compare(DBClause left, Compare op, DBClause right)
        {
            return new BinaryComparison(left, op, right);
        }

        public static DBComparison Between(DBClause value, DBClause min, DBClause max)
        {
            return new BetweenComparison(value, min, max);
        }

        public static DBComparison Not(DBComparison comparison)
        {
            return new NotComparison(comparison);
        }

        /// <summary>All must hold (AND).</summary>
        public static DBComparison All(params DBComparison[] comparisons)
        {
            return new GroupComparison(" AND ", comparisons);
        }

        /// <summary>Any must hold (OR).</summary>
        public static DBComparison Any(params DBComparison[] comparisons)
        {
            return new GroupComparison(" OR ", comparisons);
        }

        private class BinaryComparison : DBComparison
        {
            private readonly DBClause _left;
            private readonly Compare _op;
            private readonly DBClause _right;

            public BinaryComparison(DBClause left, Compare op, DBClause right)
            {
                _left = left;
                _op = op;
                _right = right;
            }

            public override void BuildStatement(DBStatementBuilder builder)
            {
                builder.WriteRaw("(");
                _left.BuildStatement(builder);
                builder.WriteOperator(_op);
                _right.BuildStatement(builder);
                builder.WriteRaw(")");
            }
        }

        private class BetweenComparison : DBComparison
        {
            private readonly DBClause _value;
            private readonly DBClause _min;
            private readonly DBClause _max;

            public BetweenComparison(DBClause value, DBClause min, DBClause max)
            {
                _value = value;
                _min = min;
                _max = max;
            }

            public override void BuildStatement(DBStatementBuilder builder)
            {
                builder.WriteRaw("(");
                _value.BuildStatement(builder);
                builder.WriteRaw(" BETWEEN ");
                _min.BuildStatement(builder);
                builder.WriteRaw(" AND ");
                _max.BuildStatement(builder);
                builder.WriteRaw(")");
            }
        }

        private class NotComparison : DBComparison
        {
            private readonly DBComparison _inner;

            public NotComparison(DBComparison inner)
            {
                _inner = inner;
            }

            public override void BuildStatement(DBStatementBuilder builder)
            {
                builder.WriteRaw("(NOT ");
                _inner.BuildStatement(builder);
                builder.WriteRaw(")");
            }
        }

        private class GroupComparison : DBComparison
        {
            private readonly string _joiner;
            private readonly List<DBComparison> _items;

            public GroupComparison(string joiner, DBComparison[] items)
            {
                _joiner = joiner;
                _items = new List<DBComparison>(items);
            }

            public override void BuildStatement(DBStatementBuilder builder)
            {
                builder.WriteRaw("(");
                for (int i = 0; i < _items.Count; i++)
                {
                    if (i > 0) builder.WriteRaw(_joiner);
                    _items[i].BuildStatement(builder);
                }
                builder.WriteRaw(")");
            }
        }
    }
}
