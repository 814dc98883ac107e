// Stand-in for Perceiveit.Data (DynamicSQL): a named parameter place holder.

namespace Perceiveit.Data.Query
{
    public class DBParam : DBClause
    {
        public string Name { get; set; }

        /// <summary>
        /// A parameter whose value the caller binds on the command (name without prefix).
        /// </summary>
        public static DBParam Param(string name)
        {
            return new DBParam { Name = name };
        }

        public override void BuildStatement(DBStatementBuilder builder)
        {
            builder.WriteParameter(this);
        }
    }
}
