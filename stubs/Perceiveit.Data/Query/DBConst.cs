// Stand-in for Perceiveit.Data (DynamicSQL): a constant written into the SQL text as a literal
// (quoted and escaped by the statement builder). Values from users go in DBParam instead.
namespace Perceiveit.Data.Query
{
    public class DBConst : DBClause
    {
        public object Value { get; set; }

        public static DBConst String(string value)
        {
            return new DBConst { Value = value };
        }

        public static DBConst Const(object value)
        {
            return new DBConst { Value = value };
        }

        public static DBConst Int32(int value)
        {
            return new DBConst { Value = value };
        }

        public static DBConst Double(double value)
        {
            return new DBConst { Value = value };
        }

        public static DBConst Null()
        {
            return new DBConst { Value = null };
        }

        public override void BuildStatement(DBStatementBuilder builder)
        {
            builder.WriteLiteral(Value);
        }
    }
}
