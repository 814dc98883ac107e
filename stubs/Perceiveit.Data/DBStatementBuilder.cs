// Stand-in for Perceiveit.Data (DynamicSQL): collects the SQL text of a statement in SQLite's
// dialect (the only provider the callers name).
using System;
using System.Data;
using System.Globalization;
using System.Text;
using Perceiveit.Data.Query;

namespace Perceiveit.Data
{
    public class DBStatementBuilder
    {
        private readonly StringBuilder _sql = new StringBuilder();

        public void WriteRaw(string text)
        {
            _sql.Append(text);
        }

        public virtual void WriteIdentifier(string name)
        {
            _sql.Append('[').Append(name.Replace("]", "]]")).Append(']');
        }

        public virtual void WriteParameter(DBParam param)
        {
            _sql.Append("@").Append(param.Name);
        }

        /// <summary>
        /// A constant written into the text: strings quoted with embedded quotes doubled, integers
        /// in invariant form.
        /// </summary>
        public virtual void WriteLiteral(object value)
        {
            if (value is string)
                _sql.Append('\'').Append(((string)value).Replace("'", "''")).Append('\'');
            else if (value is int)
                _sql.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (value is double)
            {
                // Written with a decimal point, so SQL keeps it a real number (3.0 / 2 is 1.5).
                var text = ((double)value).ToString("R", CultureInfo.InvariantCulture);
                _sql.Append(text).Append(text.IndexOfAny(new[] { '.', 'E' }) < 0 ? ".0" : "");
            }
            else if (value == null)
                _sql.Append("NULL");
            else
                throw new NotSupportedException("No literal form for " + (value == null ? "null" : value.GetType().ToString()));
        }

        public virtual void WriteOperator(Compare op)
        {
            switch (op)
            {
                case Compare.Equal: _sql.Append(" = "); break;
                case Compare.GreaterThan: _sql.Append(" > "); break;
                case Compare.GreaterThanEqual: _sql.Append(" >= "); break;
                case Compare.LessThan: _sql.Append(" < "); break;
                case Compare.LessThanEqual: _sql.Append(" <= "); break;
                case Compare.Like: _sql.Append(" LIKE "); break;
                default: throw new NotSupportedException("No operator for " + op);
            }
        }

        /// <summary>
        /// Row paging at the end of a SELECT: skip offset rows, return at most count.
        /// </summary>
        public virtual void WriteLimit(int offset, int count)
        {
            _sql.Append(" LIMIT ").Append(count);
            if (offset > 0) _sql.Append(" OFFSET ").Append(offset);
        }

        public virtual string GetNativeTypeName(DbType type, int length)
        {
            switch (type)
            {
                case DbType.String: return "TEXT";
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64: return "INTEGER";
                case DbType.Double: return "REAL";
                case DbType.Date: return "DATE";
                case DbType.DateTime: return "DATETIME";
                case DbType.Time: return "TIME";
                default: throw new NotSupportedException("No column type for DbType " + type);
            }
        }

        public override string ToString()
        {
            return _sql.ToString();
        }
    }
}
