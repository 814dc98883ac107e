// Stand-in for Perceiveit.Data (DynamicSQL): INSERT INTO table (fields...) VALUES (values...).
using System;
using System.Collections.Generic;

namespace Perceiveit.Data.Query
{
    public class DBInsertQuery : DBQuery
    {
        private readonly List<string> _fields = new List<string>();
        private readonly List<DBClause> _values = new List<DBClause>();

        public DBInsertQuery(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; private set; }

        public DBInsertQuery Field(string name)
        {
            _fields.Add(name);
            return this;
        }

        public DBInsertQuery Value(DBClause value)
        {
            _values.Add(value);
            return this;
        }

        public DBInsertQuery Values(params DBClause[] values)
        {
            _values.AddRange(values);
            return this;
        }

        public override void BuildStatement(DBStatementBuilder builder)
        {
            if (_values.Count == 0) throw new InvalidOperationException("INSERT INTO " + TableName + " has no values");
            if (_fields.Count > 0 && _fields.Count != _values.Count)
                throw new InvalidOperationException("INSERT INTO " + TableName + " has " + _fields.Count + " fields but " + _values.Count + " values");
            builder.WriteRaw("INSERT INTO ");
            builder.WriteIdentifier(TableName);
            if (_fields.Count > 0)
            {
                builder.WriteRaw(" (");
                for (int i = 0; i < _fields.Count; i++)
                {
                    if (i > 0) builder.WriteRaw(", ");
                    builder.WriteIdentifier(_fields[i]);
                }
                builder.WriteRaw(")");
            }
            builder.WriteRaw(" VALUES (");
            for (int i = 0; i < _values.Count; i++)
            {
                if (i > 0) builder.WriteRaw(", ");
                _values[i].BuildStatement(builder);
            }
            builder.WriteRaw(")");
        }
    }
}
