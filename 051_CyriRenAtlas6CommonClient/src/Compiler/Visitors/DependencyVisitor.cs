/*
 * Collects the column indices an expression reads by walking its tree. Column references return
 * their own index, literals return none, and every other node merges its children's results and
 * drops repeats. Label references count as dependencies just like value references. A formula
 * using column 2 twice and column 5 once yields 2 and 5, each listed once.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.CommonClient.Compiler.Visitors
{
    public class DependencyEvaluator : VisitorBase<DependencyResult>
    {
        /// <summary>
        /// When called through VisitorBase, index equals node.ColumnIndex, so a value reference
        /// contributes exactly that one column.
        /// </summary>
        public override DependencyResult VisitColumnValue(ColumnVariableNode node, int index)
        {
            return new DependencyResult(node.ColumnIndex);
        }

        public override DependencyResult VisitColumnLabel(ColumnVariableNode node, int index)
        {
            return new DependencyResult(node.ColumnIndex);
        }

        public override DependencyResult VisitStringNode(StringNode node)
        {
            return new DependencyResult();
        }

        public override DependencyResult VisitBoolNode(BoolNode node)
        {
            return new DependencyResult();
        }

        public override DependencyResult VisitFuncCallNode(FuncCallNode node)
        {
            // Visits each argument recursively, flattens their index lists and removes repeats, so
            // arguments that share a column report it once.
            return
                new DependencyResult(
                    node.Children.Select(VisitNode).SelectMany(res => res.DependentColumnIndices).Distinct());
        }

        public override DependencyResult VisitNestedExpressionNode(NestedExpressionNode node)
        {
            return
                new DependencyResult(
                    node.Children.Select(VisitNode).SelectMany(res => res.DependentColumnIndices).Distinct());
        }

        public override DependencyResult VisitFormatExpressionNode(FormatExpressionNode node)
        {
            return
                new DependencyResult(
                    node.Children.Select(VisitNode).SelectMany(res => res.DependentColumnIndices).Distinct());
        }

        public override DependencyResult VisitCustomFormatNode(CustomFormatNode node)
        {
            return
                new DependencyResult(
                    node.Children.Select(VisitNode).SelectMany(res => res.DependentColumnIndices).Distinct());
        }

        public override DependencyResult VisitBinaryOperationNode(BinaryOperationNode node)
        {
            return
                new DependencyResult(
                    node.Children.Select(VisitNode).SelectMany(res => res.DependentColumnIndices).Distinct());
        }

        public override DependencyResult VisitUnaryNode(UnaryNode node)
        {
            // A unary node has the same dependencies as its operand.
            return new DependencyResult(
                    node.Children.Select(VisitNode).SelectMany(res => res.DependentColumnIndices).Distinct());
        }

        public override DependencyResult VisitColumnValueNode(ColumnValueNode node)
        {
            return new DependencyResult(node.ColumnIndex);
        }

        public override DependencyResult VisitNumberNode(NumberNode numberNode)
        {
            return new DependencyResult();
        }
    }

    /// <summary>
    /// Holds the column indices found so far. The Type inherited from the base is never set here.
    /// </summary>
    public class DependencyResult : EvalResultBase
    {
        public DependencyResult()
        {
            
        }

        public DependencyResult(int index)
        {
            DependentColumnIndices.Add(index);
        }

        public DependencyResult(IEnumerable<int> indices)
        {
            DependentColumnIndices.AddRange(indices);
        }

        /// <summary>
        /// Initialized inline, so the list exists before any constructor body adds to it. An empty
        /// list means the node reads no column.
        /// </summary>
        public List<int> DependentColumnIndices = new List<int>();
    }
}
