// Stand-in for Perceiveit.Data (DynamicSQL): a statement that writes its SQL into a builder.
namespace Perceiveit.Data.Query
{
    public abstract class DBStatement
    {
        public abstract void BuildStatement(DBStatementBuilder builder);

        /// <summary>
        /// The statement's SQL text in the dialect of the database's provider.
        /// </summary>
        public string ToSQLString(DBDatabase database)
        {
            var builder = database.CreateStatementBuilder();
            BuildStatement(builder);
            return builder.ToString();
        }
    }

    /// <summary>
    /// A part of a statement (field, parameter, value...).
    /// </summary>
    public abstract class DBClause : DBStatement
    {
    }
}
