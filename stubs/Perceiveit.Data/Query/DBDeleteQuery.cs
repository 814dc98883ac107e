// Stand-in for Perceiveit.Data (DynamicSQL): DELETE FROM table [WHERE ...].
namespace Perceiveit.Data.Query
{
    public class DBDeleteQuery : DBQuery
    {
        private DBComparison _where;

        public DBDeleteQuery(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; private set; }

        public DBDeleteQuery Where(DBClause left, Compare op, DBClause right)
        {
            _where = DBComparison.Compare(left, op, right);
            return this;
        }

        public override void BuildStatement(DBStatementBuilder builder)
        {
            builder.WriteRaw("DELETE FROM ");
            builder.WriteIdentifier(TableName);
            if (_where != null)
            {
                builder.WriteRaw(" WHERE ");
                _where.BuildStatement(builder);
            }
        }
    }
}
