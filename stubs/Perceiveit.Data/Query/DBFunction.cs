// Stand-in for Perceiveit.Data (DynamicSQL): function calls, aggregates and arithmetic.
using System;
using System.Collections.Generic;

namespace Perceiveit.Data.Query
{
    /// <summary>
    /// A call of a function by name: name(param, param...).
    /// </summary>
    public class DBFunction : DBClause
    {
        private readonly List<DBClause> _parameters = new List<DBClause>();

        public Function KnownFunction { get; set; }
        public string FunctionName { get; set; }
        /// <summary>The column name the call gets when it is a SELECT field.</summary>
        public string Alias { get; set; }
        public List<DBClause> Parameters { get { return _parameters; } }

        public static DBFunction Function()
        {
            return new DBFunction();
        }

        public override void BuildStatement(DBStatementBuilder builder)
        {
            if (string.IsNullOrEmpty(FunctionName))
                throw new InvalidOperationException("Function " + KnownFunction + " has no name");
            builder.WriteRaw(FunctionName);
            builder.WriteRaw("(");
            for (int i = 0; i < _parameters.Count; i++)
            {
                if (i > 0) builder.WriteRaw(", ");
                _parameters[i].BuildStatement(builder);
            }
            builder.WriteRaw(")");
        }
    }

    /// <summary>
    /// An aggregate over a clause: SUM(x), AVG(x)...
    /// </summary>
    public class DBAggregate : DBClause
    {
        public AggregateFunction Function { get; set; }
        public DBClause Argument { get; set; }

        public static DBAggregate Aggregate(AggregateFunction function, DBClause argument)
        {
            return new DBAggregate { Function = function, Argument = argument };
        }

        public override void BuildStatement(DBStatementBuilder builder)
        {
            switch (Function)
            {
                case AggregateFunction.Count: builder.WriteRaw("COUNT("); break;
                case AggregateFunction.Sum: builder.WriteRaw("SUM("); break;
                case AggregateFunction.Average: builder.WriteRaw("AVG("); break;
                case AggregateFunction.Min: builder.WriteRaw("MIN("); break;
                case AggregateFunction.Max: builder.WriteRaw("MAX("); break;
                default: throw new NotSupportedException("Aggregate " + Function);
            }
            Argument.BuildStatement(builder);
            builder.WriteRaw(")");
        }
    }

    /// <summary>
    /// A binary calculation, bracketed: (left - right).
    /// </summary>
    public class DBCalc : DBClause
    {
        public DBClause Left { get; set; }
        public BinaryOp Operator { get; set; }
        public DBClause Right { get; set; }

        public static DBCalc Calculate(DBClause left, BinaryOp op, DBClause right)
        {
            return new DBCalc { Left = left, Operator = op, Right = right };
        }

        public override void BuildStatement(DBStatementBuilder builder)
        {
            builder.WriteRaw("(");
            Left.BuildStatement(builder);
            switch (Operator)
            {
                case BinaryOp.Subtraction: builder.WriteRaw(" - "); break;
                case BinaryOp.Add: builder.WriteRaw(" + "); break;
                case BinaryOp.Multiply: builder.WriteRaw(" * "); break;
                case BinaryOp.Divide: builder.WriteRaw(" / "); break;
                case BinaryOp.Concat: builder.WriteRaw(" || "); break;
                case BinaryOp.Or: builder.WriteRaw(" OR "); break;
                default: throw new NotSupportedException("Operator " + Operator);
            }
            Right.BuildStatement(builder);
            builder.WriteRaw(")");
        }
    }
}
