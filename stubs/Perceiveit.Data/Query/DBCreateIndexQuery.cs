// Stand-in for Perceiveit.Data (DynamicSQL): CREATE INDEX name ON table (columns...).
using System;
using System.Collections.Generic;

namespace Perceiveit.Data.Query
{
    public class DBCreateIndexQuery : DBQuery
    {
        private readonly List<string> _columns = new List<string>();

        public DBCreateIndexQuery(string indexName)
        {
            IndexName = indexName;
        }

        public string IndexName { get; private set; }
        public string TableName { get; private set; }

        public DBCreateIndexQuery On(string tableName)
        {
            TableName = tableName;
            return this;
        }

        public DBCreateIndexQuery Columns(params string[] columns)
        {
            _columns.AddRange(columns);
            return this;
        }

        public override void BuildStatement(DBStatementBuilder builder)
        {
            if (TableName == null || _columns.Count == 0)
                throw new InvalidOperationException("CREATE INDEX " + IndexName + " needs a table and columns");
            builder.WriteRaw("CREATE INDEX ");
            builder.WriteIdentifier(IndexName);
            builder.WriteRaw(" ON ");
            builder.WriteIdentifier(TableName);
            builder.WriteRaw(" (");
            for (int i = 0; i < _columns.Count; i++)
            {
                if (i > 0) builder.WriteRaw(", ");
                builder.WriteIdentifier(_columns[i]);
            }
            builder.WriteRaw(")");
        }
    }
}
