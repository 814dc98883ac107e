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
        public DBCalc Plus(DBClause other)
        {
            return DBCalc.Calculate(this, BinaryOp.Add, other);
        }

        public DBCalc Minus(DBClause other)
        {
            return DBCalc.Calculate(this, BinaryOp.Subtraction, other);
        }

        public DBCalc Times(DBClause other)
        {
            return DBCalc.Calculate(this, BinaryOp.Multiply, other);
        }

        public DBCalc Divide(DBClause other)
        {
            return DBCalc.Calculate(this, BinaryOp.Divide, other);
        }

        /// <summary>The logical OR of the two clauses.</summary>
        public DBCalc Or(DBClause other)
        {
            return DBCalc.Calculate(this, BinaryOp.Or, other);
        }
    }
}
