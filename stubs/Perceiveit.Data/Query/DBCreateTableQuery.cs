// Stand-in for Perceiveit.Data (DynamicSQL): CREATE TABLE [IF NOT EXISTS] name
// (column type [COLLATE ...] [NULL|NOT NULL] [PRIMARY KEY], ...).
using System;
using System.Collections.Generic;
using System.Data;

namespace Perceiveit.Data.Query
{
    public class DBCreateTableQuery : DBQuery
    {
        private class ColumnDefinition
        {
            public string Name;
            public DbType Type;
            public int Length;
            public DBColumnFlags Flags;
            public string Collation;
        }

        private readonly List<ColumnDefinition> _columns = new List<ColumnDefinition>();

        public DBCreateTableQuery(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; private set; }
        public bool OnlyIfNotExists { get; private set; }

        public DBCreateTableQuery IfNotExists()
        {
            OnlyIfNotExists = true;
            return this;
        }

        public DBCreateTableQuery Add(string name, DbType type)
        {
            return Add(name, type, -1, DBColumnFlags.Nullable);
        }

        public DBCreateTableQuery Add(string name, DbType type, DBColumnFlags flags)
        {
            return Add(name, type, -1, flags);
        }

        /// <summary>
        /// A length of zero or less leaves the column's size to the provider's default.
        /// </summary>
        public DBCreateTableQuery Add(string name, DbType type, int length, DBColumnFlags flags)
        {
            return Add(name, type, length, flags, null);
        }

        /// <summary>
        /// The collation text (e.g. "COLLATE NOCASE") follows the type as given; null or empty adds none.
        /// </summary>
        public DBCreateTableQuery Add(string name, DbType type, int length, DBColumnFlags flags, string collation)
        {
            _columns.Add(new ColumnDefinition { Name = name, Type = type, Length = length, Flags = flags, Collation = collation });
            return this;
        }

        public override void BuildStatement(DBStatementBuilder builder)
        {
            if (_columns.Count == 0) throw new InvalidOperationException("CREATE TABLE " + TableName + " has no columns");
            builder.WriteRaw(OnlyIfNotExists ? "CREATE TABLE IF NOT EXISTS " : "CREATE TABLE ");
            builder.WriteIdentifier(TableName);
            builder.WriteRaw(" (");
            for (int i = 0; i < _columns.Count; i++)
            {
                var c = _columns[i];
                if (i > 0) builder.WriteRaw(", ");
                builder.WriteIdentifier(c.Name);
                builder.WriteRaw(" " + builder.GetNativeTypeName(c.Type, c.Length));
                if (!string.IsNullOrEmpty(c.Collation))
                    builder.WriteRaw(" " + c.Collation);
                if ((c.Flags & DBColumnFlags.NotNull) != 0 || (c.Flags & DBColumnFlags.PrimaryKey) != 0)
                    builder.WriteRaw(" NOT NULL");
                else if ((c.Flags & DBColumnFlags.Nullable) != 0)
                    builder.WriteRaw(" NULL");
                if ((c.Flags & DBColumnFlags.PrimaryKey) != 0)
                    builder.WriteRaw(" PRIMARY KEY");
            }
            builder.WriteRaw(")");
        }
    }
}
