// Stand-in for Perceiveit.Data (DynamicSQL): collects the SQL text of a statement in the dialect of
// an ADO.NET provider and the parameters it refers to.
using System;
using System.Collections.Generic;
using System.Data;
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
