// Stand-in for Perceiveit.Data (DynamicSQL): a column, optionally qualified by a table (alias).
namespace Perceiveit.Data.Query
{
    public class DBField : DBClause
    {
        public string Table { get; set; }
        public string Name { get; set; }

        public static DBField Field(string name)
        {
            return new DBField { Name = name };
        }

        public static DBField Field(string table, string name)
        {
            return new DBField { Table = table, Name = name };
        }

        public override void BuildStatement(DBStatementBuilder builder)
        {
            if (!string.IsNullOrEmpty(Table))
            {
                builder.WriteIdentifier(Table);
                builder.WriteRaw(".");
            }
            builder.WriteIdentifier(Name);
        }
    }
}
