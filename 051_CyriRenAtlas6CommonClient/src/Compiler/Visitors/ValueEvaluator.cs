/*
 * Computes a parsed formula tree's value for one row by visiting each node and returning the value
 * together with a type name. Literals get fixed names ("Integer" as long, "Real" as decimal,
 * "String", "BOOL"). Column nodes take their value from ColumnValues and their type from
 * GetColumnType. Binary operators go to BinaryOperation with both operands already evaluated, and
 * named functions go to the Function table with this evaluator and the call node. Text formulas
 * turn each child's result into text through FormatValue or the child's own custom format.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.CommonClient.Compiler.Visitors
{
    /// <summary>
    /// Computes a formula's value for one row; ColumnValues holds the row's values by column index.
    /// </summary>
    public class ValueEvaluator : VisitorBase<ValueEvalResult>
    {
        /// <summary>
        /// Static, so every evaluator uses this one instance.
        /// </summary>
        private static readonly BinaryOperation _binaryOperation = new BinaryOperation();

        /// <summary>
        /// Indexed directly by column index, so it must be set before a visit and must reach every
        /// index the formula refers to.
        /// </summary>
        public List<object> ColumnValues { get; set; }

        /// <summary>
        /// date column values are UTC and shown in local time
        /// </summary>
        public bool IsTreatDateAsUtc { get; set; } = true;

        public override ValueEvalResult VisitColumnValue(ColumnVariableNode node, int index)
        {
            return GetColumnValue(index);
        }

        public override ValueEvalResult VisitColumnLabel(ColumnVariableNode node, int index)
        {
            return new ValueEvalResult(GetColumnLabel(index), "String");
        }

        public override ValueEvalResult VisitStringNode(StringNode node)
        {
            return new ValueEvalResult(node.Value, "String");
        }

        public override ValueEvalResult VisitBoolNode(BoolNode node)
        {
            return new ValueEvalResult(node.Value, "BOOL");
        }

        public override ValueEvalResult VisitFuncCallNode(FuncCallNode node)
        {
            Function func;
            Function.Functions.TryGetValue(node.Name, out func);
            // An unknown function name throws, naming the function.
            if (func == null)
                throw new NullReferenceException($"Unsupported method '{node.Name}' ");
            return func.Invoke(this, node);
        }

        public override ValueEvalResult VisitFormatExpressionNode(FormatExpressionNode node)
        {
            // Children are evaluated in slot order, so the result for child n fills {n} in the
            // format.
            var values = node.Children.Select(child => FormatValue(VisitNode(child))).ToArray();
            return new ValueEvalResult(string.Format(node.Format, values), "String");
        }

        public override ValueEvalResult VisitCustomFormatNode(CustomFormatNode node)
        {
            var value = VisitNode(node.Children[0]);
            // The custom format is applied to the raw value and skips FormatValue, so e.g. {N2} on
            // 1234.5 gives "1,234.50" in an English culture instead of the shared real format.
            return new ValueEvalResult(string.Format("{0:" + node.CustomFormat + "}", value.Value), "String");
        }

        public override ValueEvalResult VisitBinaryOperationNode(BinaryOperationNode node)
        {
            // The left operand is evaluated before the right, then both are handed to the
            // operator.
            return _binaryOperation.Invoke(node.Operator, VisitNode(node.Children[0]), VisitNode(node.Children[1]));
        }

        public override ValueEvalResult VisitUnaryNode(UnaryNode unary)
        {
            var operand = VisitNode(unary.Children[0]);
            // Only minus on a numeric operand is supported. "Real" is negated as decimal; anything
            // else is converted to long. Either way the operand's type name is kept.
            if (IsNumeric(operand) && unary.Operator == "-")
            {
                if (operand.Type == "Real")
                    return new ValueEvalResult(-Convert.ToDecimal(operand.Value), operand.Type);
                return new ValueEvalResult(-Convert.ToInt64(operand.Value), operand.Type);
            }
            throw new InvalidOperationException($"Unsupported operation '{unary.Operator}' on type '{operand.Type}'");
        }

        public override ValueEvalResult VisitColumnValueNode(ColumnValueNode columnNode)
        {
            return GetColumnValue(columnNode.ColumnIndex);
        }

        public override ValueEvalResult VisitNumberNode(NumberNode numberNode)
        {
            // The written decimal point decides the type: "2.0" gives 2m as "Real", while "2"
            // gives 2L as "Integer".
            if (numberNode.HasDecimal)
                return new ValueEvalResult(Convert.ToDecimal(numberNode.Value), "Real");
            return new ValueEvalResult(Convert.ToInt64(numberNode.Value), "Integer");
        }

        public override ValueEvalResult VisitNestedExpressionNode(NestedExpressionNode node)
        {
            return VisitNode(node.Children[0]);
        }

        private ValueEvalResult GetColumnValue(int columnIndex)
        {
            var type = GetColumnType(columnIndex);
            var value = ColumnValues[columnIndex];
            // SpecifyKind only relabels the stored clock time as UTC, and ToLocalTime then shifts
            // it, e.g. 12:00 becomes 14:00 on a UTC+2 machine.
            if (IsTreatDateAsUtc && value is DateTime)
                value = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc).ToLocalTime();
            return new ValueEvalResult(value, type);
        }

        /// <summary>
        /// text of a value in a text formula: reals, dates and date-times in the shared formats
        /// </summary>
        private static object FormatValue(ValueEvalResult result)
        {
            // Used only for text-formula slots; any other type is returned raw, so string.Format
            // applies its default text.
            switch (result.Type)
            {
                case "Real":
                    return string.Format("{0:" + REAL_FORMAT + "}", result.Value);
                case "Date":
                    return string.Format("{0:" + DATE_FORMAT + "}", result.Value);
                case "DateTime":
                    return string.Format("{0:" + DATETIME_FORMAT + "}", result.Value);
                default:
                    return result.Value;
            }
        }
    }
}
