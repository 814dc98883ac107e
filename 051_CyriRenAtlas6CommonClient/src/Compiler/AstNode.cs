using System.Collections.Generic;

namespace CyriRen.Atlas6.CommonClient.Compiler
{
    /// <summary>
    /// node of a parsed formula tree
    /// </summary>
    public abstract class AstNode
    {
        public List<AstNode> Children { get; } = new List<AstNode>();

        public AstNode Parent { get; private set; }

        /// <summary>
        /// position of the node's text in the parsed formula
        /// </summary>
        public Range Range { get; set; }

        public void AddChild(AstNode node)
        {
            node.Parent = this;
            Children.Add(node);
        }
    }
}
