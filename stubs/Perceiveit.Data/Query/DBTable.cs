// Stand-in for Perceiveit.Data (DynamicSQL): a table in FROM or JOIN, with an optional alias.
namespace Perceiveit.Data.Query
{
    public class DBTable : DBClause
    {
        public string Name { get; set; }
        public string Alias { get; set; }

        public static DBTable Table(string name)
        {
            return new DBTable { Name = name };
        }

        public DBTable As(string alias)
        {
            Alias = alias;
            return this;
        }

        public override void BuildStatement(DBStatementBuilder builder)
        {
            builder.WriteIdentifier(Name);
            if (!string.IsNullOrEmpty(Alias))
            {
                builder.WriteRaw(" AS ");
                builder.WriteIdentifier(Alias);
            }
        }
    }
}
