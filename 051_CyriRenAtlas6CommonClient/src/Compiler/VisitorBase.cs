/*
 * Base for tree walkers that turn an expression syntax tree into a result of type T. VisitNode
 * tests the node's runtime type and calls the matching abstract Visit method, and subclasses
 * recurse by calling VisitNode on child nodes. Column variable nodes are split here by operator:
 * "@" asks for the column label, anything else for the column value. ColumnTypes and ColumnLabels
 * are indexed by column position and must be assigned before any column node is visited. Static
 * helpers classify result type names.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.CommonClient.Compiler.Visitors;
using Math = System.Math;
using AstNode = CyriRen.Atlas6.CommonClient.Compiler.AstNode;

namespace CyriRen.Atlas6.CommonClient.Compiler
{
    public abstract class VisitorBase<T>
    {

        /// <summary>
        /// Standard .NET format strings: "N2" prints two decimals with group separators (1234.5
        /// becomes "1,234.50" in an en-US culture), "d" gives a short date and "G" a general date
        /// and time.
        /// </summary>
        public const string REAL_FORMAT = "N2";
        public const string DATE_FORMAT = "d";
        public const string DATETIME_FORMAT = "G";

        /// <summary>
        /// Both lists are indexed by the ColumnIndex carried on column nodes, and GetColumnLabel
        /// and GetColumnType read them, so entry i of each list must describe the same column.
        /// </summary>
        public List<string> ColumnLabels { get; set; }
        public List<string> ColumnTypes { get; set; }

        /// <summary>
        /// The first matching test wins, so a node matching several listed types goes to the
        /// earliest one. A node of any other type throws NotSupportedException naming its runtime
        /// type.
        /// </summary>
        public T VisitNode(AstNode node)
        {
            // Type tests need to go from most derived to least derived

            if (node is NestedExpressionNode)
                return VisitNestedExpressionNode((NestedExpressionNode)node);
            if (node is ColumnVariableNode)
                return VisitColumnVariableNode((ColumnVariableNode)node);
            if (node is FormatExpressionNode)
                return VisitFormatExpressionNode((FormatExpressionNode)node);
            if (node is CustomFormatNode)
                return VisitCustomFormatNode((CustomFormatNode)node);
            if (node is NumberNode)
                return VisitNumberNode((NumberNode)node);
            if (node is FuncCallNode)
                return VisitFuncCallNode((FuncCallNode)node);
            if (node is ColumnValueNode)
                return VisitColumnValueNode((ColumnValueNode)node);
            if (node is UnaryNode)
                return VisitUnaryNode((UnaryNode)node);
            if (node is BinaryOperationNode)
                return VisitBinaryOperationNode((BinaryOperationNode)node);
            if (node is StringNode)
                return VisitStringNode((StringNode)node);
            if (node is BoolNode)
                return VisitBoolNode((BoolNode)node);

            throw new NotSupportedException($"Unsupported node type '{node.GetType()}'");
        }

        public abstract T VisitColumnValue(ColumnVariableNode node, int index);

        public abstract T VisitColumnLabel(ColumnVariableNode node, int index);

        private T VisitColumnVariableNode(ColumnVariableNode node)
        {
            // The comparison is exact and ordinal, so only the single character "@" selects the
            // label. Both paths pass node.ColumnIndex as the index argument.
            if (node.Op == "@")
                return VisitColumnLabel(node, node.ColumnIndex);
            else
                return VisitColumnValue(node, node.ColumnIndex);
        }

        public abstract T VisitStringNode(StringNode node);

        public abstract T VisitBoolNode(BoolNode node);

        public abstract T VisitFuncCallNode(FuncCallNode node);

        public abstract T VisitFormatExpressionNode(FormatExpressionNode node);

        public abstract T VisitCustomFormatNode(CustomFormatNode node);

        public abstract T VisitBinaryOperationNode(BinaryOperationNode node);

        public abstract T VisitUnaryNode(UnaryNode unary);

        public abstract T VisitColumnValueNode(ColumnValueNode columnNode);

        public abstract T VisitNumberNode(NumberNode numberNode);

        public abstract T VisitNestedExpressionNode(NestedExpressionNode node);

        /// <summary>
        /// Case-sensitive match on the type name: only "Date" and "DateTime" count as dates.
        /// </summary>
        public static bool IsDate(EvalResultBase value)
        {
            switch (value.Type)
            {
                case "Date":
                case "DateTime":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only these four exact names count as numeric; "BOOL" and "String" do not.
        /// </summary>
        public static bool IsNumeric(EvalResultBase value)
        {
            switch (value.Type)
            {
                case "Real":
                case "Int64":
                case "Int16":
                case "Integer":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Get a column's type based on its index in the ColumnTypes of this visitor
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        public string GetColumnType(int columnIndex)
        {
            // Any failure on the lookup is rethrown as IndexOutOfRangeException carrying the index
            // and the list size. For example, index 5 with three types gives "Column index 5 out
            // of column types range (3)", and a negative index also lands here.
            try
            {
                return ColumnTypes[columnIndex];
            }
            catch
            {
                throw new IndexOutOfRangeException($"Column index {columnIndex} out of column types range ({ColumnTypes.Count})");
            }
        }

        /// <summary>
        /// Get a column label based on its index in the ColumnLabels of this visitor
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        public string GetColumnLabel(int columnIndex)
        {
            // Same rewrap as GetColumnType, but the message reports the size of ColumnLabels.
            try
            {
                return ColumnLabels[columnIndex];
            }
            catch
            {
                throw new IndexOutOfRangeException($"Column index {columnIndex} out of column labels range ({ColumnLabels.Count})");
            }
        }
    }
}
