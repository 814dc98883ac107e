/*
 * Walks a compiled formula's syntax tree and collects the column value, column variable and nested
 * expression nodes as tokens, in the order they are reached. Each token keeps its node and, when
 * the node's parent is a custom format node, that format node too. This lets callers get the
 * combined source range, the format text and the inner text of a nested expression.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.CommonClient.Compiler;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Visitor
{
    public class Visitor
    {
        public List<VisitorToken> Tokens { get; } = new List<VisitorToken>();

        /// <summary>
        /// A depth-first walk from the given node: a matching node becomes a token and its children
        /// are not visited, while any other node has its children visited in order. A null node
        /// adds nothing.
        /// </summary>
        public void Visit(AstNode node)
        {
            if (node == null)
            {
                return;
            }

            var nestedNode   = node as NestedExpressionNode;
            var variableNode = node as ColumnVariableNode;
            var valueNode    = node as ColumnValueNode;

            // The format is captured only when the parent itself is a `CustomFormatNode`. Formats
            // further up the tree are not searched.
            var formatNode = node.Parent as CustomFormatNode;

            if (nestedNode != null)
            {
                Tokens.Add(new VisitorToken(node, formatNode));
            }
            else if (variableNode != null)
            {
                Tokens.Add(new VisitorToken(node, formatNode));
            }
            else if (valueNode != null)
            {
                Tokens.Add(new VisitorToken(node, formatNode));
            }
            else
            {
                foreach (var child in node.Children)
                {
                    Visit(child);
                }
            }
        }
    }

    public class VisitorToken
    {
        public VisitorToken(AstNode node, AstNode formatNode = null)
        {
            Node       = node;
            FormatNode = formatNode;
        }

        public bool HasFormat => FormatNode != null;

        /// <summary>
        /// When a format is present, the range is the union of the node's range and the format's
        /// range. Otherwise it is the node's range alone.
        /// </summary>
        public Range FullRange
        {
            get
            {
                return FormatRange == null
                           ? NodeRange
                           : Range.Union(new[]
                                         {
                                             NodeRange,
                                             FormatRange
                                         });
            }
        }

        public ColumnValueNode Column => Node as ColumnValueNode;

        public ColumnVariableNode Variable => Node as ColumnVariableNode;

        public bool IsVariable => Variable != null;

        public bool IsColumn => Column != null;

        public bool IsNested => Nested != null;

        /// <summary>
        /// Only valid when `HasFormat` is true, because `FormatRange` is null otherwise. The method
        /// strips the first and last characters, so "{#}" becomes "#".
        /// </summary>
        public string GetFormatText(string text)
        {
            return Extract(FormatRange.GetText(text), 1, 1);
        }

        /// <summary>
        /// Drops two leading characters and one trailing character. For example, "%([C5]+[C6])" has
        /// length 12, so `Substring(2, 9)` gives "[C5]+[C6]".
        /// </summary>
        public string GetNestedExpression(string text)
        {
            var expression = NodeRange.GetText(text);
            return expression.Substring(2, expression.Length - 3);
        }

        private AstNode Node { get; }

        private AstNode FormatNode { get; }

        private Range NodeRange => Node.Range.ApplyOffset();

        private Range FormatRange => FormatNode?.Range.ApplyOffset();

        private NestedExpressionNode Nested => Node as NestedExpressionNode;


        /// <summary>
        /// Removes `fromStart` characters from the front and `fromEnd` from the back. If the text
        /// is shorter than `fromStart + fromEnd`, `Substring` throws.
        /// </summary>
        private static string Extract(string text, int fromStart, int fromEnd)
        {
            return text.Substring(fromStart, text.Length - fromEnd - fromStart);
        }
    }
}
