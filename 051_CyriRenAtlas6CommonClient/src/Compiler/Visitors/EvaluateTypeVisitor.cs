/*
 * Infers the type name of an expression without evaluating it, working from the leaves up. Leaves
 * map to fixed names or to ColumnTypes entries, binary operators defer to the shared type
 * evaluator, and function calls type their arguments before asking the matching Function entry.
 * Unknown operand pairs, function names or column indices surface as exceptions.
 */
using System;
using System.Linq;

namespace CyriRen.Atlas6.CommonClient.Compiler.Visitors
{
    public class EvaluateTypeVisitor : VisitorBase<string>
    {
        /// <summary>
        /// Static and shared by every instance, which works because the evaluator keeps no state.
        /// </summary>
        private static BinaryOperationTypeEvaluator _binaryOperationType = new BinaryOperationTypeEvaluator();

        public override string VisitColumnValue(ColumnVariableNode node, int index)
        {
            return GetColumnType(node.ColumnIndex);
        }

        public override string VisitColumnLabel(ColumnVariableNode node, int index)
        {
            return "String";
        }

        public override string VisitStringNode(StringNode node)
        {
            return "String";
        }

        public override string VisitBoolNode(BoolNode node)
        {
            return "BOOL";
        }

        /// <summary>
        /// Parentheses add nothing, so the node has its first child's type.
        /// </summary>
        public override string VisitNestedExpressionNode(NestedExpressionNode node)
        {
            return VisitNode(node.Children[0]);
        }

        public override string VisitFuncCallNode(FuncCallNode node)
        {
            var args = node.Children.Select(argNode => VisitNode(argNode)).ToList();

            Function func;
            // Arguments are typed before the lookup, so an error inside an argument surfaces
            // first. An unknown name leaves func null and throws.
            Function.Functions.TryGetValue(node.Name, out func);
            if (func == null)
            {
                throw new NullReferenceException($"Unsupported method '{node.Name}' ");
            }
            func.TypeCheckArguments(args);

            return func.GetReturnType(args);
        }

        public override string VisitFormatExpressionNode(FormatExpressionNode node)
        {
            return "String";
        }

        public override string VisitCustomFormatNode(CustomFormatNode node)
        {
            return "String";
        }

        public override string VisitBinaryOperationNode(BinaryOperationNode node)
        {
            // The left child is typed before the right, and the pair is checked against the same
            // table that BinaryOperation applies at run time.
            return _binaryOperationType.EvaluateType(node.Operator, VisitNode(node.Children[0]), VisitNode(node.Children[1]));
        }

        public override string VisitUnaryNode(UnaryNode unary)
        {
            // -x keeps x's type.
            return VisitNode(unary.Children[0]);
        }

        public override string VisitColumnValueNode(ColumnValueNode columnNode)
        {
            return GetColumnType(columnNode.ColumnIndex);
        }

        public override string VisitNumberNode(NumberNode numberNode)
        {
            // Only "Integer" or "Real" is produced, chosen by the HasDecimal flag.
            if (!numberNode.HasDecimal)
                return "Integer";
            return "Real";
        }
    }
}
