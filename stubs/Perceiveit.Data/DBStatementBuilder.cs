// Stand-in for Perceiveit.Data (DynamicSQL): collects the SQL text of a statement in the dialect of
// an ADO.NET provider and the parameters it refers to.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using Perceiveit.Data.Query;

namespace Perceiveit.Data
{
    public class DBStatementBuilder
    {
        private readonly StringBuilder _sql = new StringBuilder();
        private readonly List<DBParam> _parameters = new List<DBParam>();

        public DBStatementBuilder(string providerName)
        {
            ProviderName = providerName ?? string.Empty;
        }

        public string ProviderName { get; private set; }

        public IList<DBParam> Parameters { get { return _parameters; } }

        protected bool IsProvider(string part)
        {
            return ProviderName.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public void WriteRaw(string text)
        {
            _sql.Append(text);
        }

        public virtual void WriteIdentifier(string name)
        {
            if (IsProvider("MySql"))
                _sql.Append('`').Append(name.Replace("`", "``")).Append('`');
            else if (IsProvider("SQLite") || IsProvider("SqlClient"))
                _sql.Append('[').Append(name.Replace("]", "]]")).Append(']');
            else
                _sql.Append('"').Append(name.Replace("\"", "\"\"")).Append('"');
        }

        public virtual string GetParameterName(string name)
        {
            return (IsProvider("Oracle") ? ":" : "@") + name;
        }

        /// <summary>
        /// Writes the parameter's place holder; a parameter named twice is bound once.
        /// </summary>
        public virtual void WriteParameter(DBParam param)
        {
            _sql.Append(GetParameterName(param.Name));
            if (!_parameters.Exists(p => string.Equals(p.Name, param.Name, StringComparison.OrdinalIgnoreCase)))
                _parameters.Add(param);
        }

        /// <summary>
        /// A constant written into the text: strings quoted with embedded quotes doubled, numbers
        /// in invariant form, null as NULL.
        /// </summary>
        public virtual void WriteLiteral(object value)
        {
            if (value == null || value is DBNull)
                _sql.Append("NULL");
            else if (value is string)
                _sql.Append('\'').Append(((string)value).Replace("'", "''")).Append('\'');
            else if (value is int || value is long || value is short || value is byte || value is double || value is float || value is decimal)
                _sql.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            else
                throw new NotSupportedException("No literal form for " + value.GetType());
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
            if (IsProvider("SQLite") || IsProvider("MySql"))
            {
                _sql.Append(" LIMIT ").Append(count);
                if (offset > 0) _sql.Append(" OFFSET ").Append(offset);
            }
            else
            {
                _sql.Append(" OFFSET ").Append(offset).Append(" ROWS FETCH NEXT ").Append(count).Append(" ROWS ONLY");
            }
        }

        public virtual string GetNativeTypeName(DbType type, int length)
        {
            bool sqlite = IsProvider("SQLite");
            switch (type)
            {
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                case DbType.String:
                case DbType.StringFixedLength:
                case DbType.Xml:
                    if (sqlite) return "TEXT";
                    return length > 0 ? "NVARCHAR(" + length + ")" : (IsProvider("SqlClient") ? "NVARCHAR(MAX)" : "NVARCHAR(4000)");
                case DbType.Boolean: return sqlite ? "BOOLEAN" : "BIT";
                case DbType.Byte:
                case DbType.SByte:
                case DbType.Int16:
                case DbType.UInt16:
                case DbType.Int32:
                case DbType.UInt32: return sqlite ? "INTEGER" : "INT";
                case DbType.Int64:
                case DbType.UInt64: return sqlite ? "INTEGER" : "BIGINT";
                case DbType.Single:
                case DbType.Double: return sqlite ? "REAL" : "FLOAT";
                case DbType.Decimal:
                case DbType.Currency:
                case DbType.VarNumeric: return sqlite ? "NUMERIC" : "DECIMAL(28,8)";
                case DbType.Date: return "DATE";
                case DbType.DateTime:
                case DbType.DateTime2: return "DATETIME";
                case DbType.DateTimeOffset: return "DATETIMEOFFSET";
                case DbType.Time: return "TIME";
                case DbType.Guid: return sqlite ? "GUID" : "UNIQUEIDENTIFIER";
                case DbType.Binary: return sqlite ? "BLOB" : "VARBINARY(MAX)";
                default: throw new NotSupportedException("No column type for DbType " + type);
            }
        }

        public override string ToString()
        {
            return _sql.ToString();
        }
    }
}
