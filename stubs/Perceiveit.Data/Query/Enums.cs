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

    public enum AggregateFunction
    {
        Count,
        Sum,
        Average,
        Min,
        Max
    }

    public enum BinaryOp
    {
        Subtraction
    }

    /// <summary>
    /// Built-in functions; the callers name every function through DBFunction.FunctionName, so
    /// none is listed.
    /// </summary>
    public enum Function
    {
    }
}
