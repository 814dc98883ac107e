// Stand-in for Perceiveit.Data (DynamicSQL): the enums the query builder's callers pass.
namespace Perceiveit.Data.Query
{
    public enum Compare
    {
        Equal,
        /// <summary>Same as Equal (callers use both spellings).</summary>
        Equals = Equal,
        GreaterThan,
        GreaterThanEqual,
        LessThan,
        LessThanEqual,
        Like
    }

    public enum Order
    {
        Ascending,
        Descending
    }

    public enum BinaryOp
    {
        Subtraction,
        /// <summary>Same as Subtraction (callers use both spellings).</summary>
        Subtract = Subtraction,
        Add,
        Multiply,
        Divide,
        /// <summary>String concatenation (||).</summary>
        Concat,
        /// <summary>Logical OR (DBClause.Or).</summary>
        Or
    }

    /// <summary>
    /// Built-in functions; the callers name every function through DBFunction.FunctionName, so
    /// none is listed.
    /// </summary>
    public enum Function
    {
    }
}

namespace Perceiveit.Data
{
    /// <summary>In the library's root namespace, where its callers name it (Perceiveit.Data.AggregateFunction).</summary>
    public enum AggregateFunction
    {
        Count,
        Sum,
        Average,
        /// <summary>Same as Average (callers use both spellings).</summary>
        Avg = Average,
        Min,
        Max
    }
}
