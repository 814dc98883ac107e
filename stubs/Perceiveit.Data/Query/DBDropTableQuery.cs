// Stand-in for Perceiveit.Data (DynamicSQL): DROP TABLE name.
namespace Perceiveit.Data.Query
{
    public class DBDropTableQuery : DBQuery
    {
        public DBDropTableQuery(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; private set; }

        public override void BuildStatement(DBStatementBuilder builder)
        {
            builder.WriteRaw("DROP TABLE ");
            builder.WriteIdentifier(TableName);
        }
    }
}
