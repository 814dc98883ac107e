namespace CyriRen.Atlas6.CommonClient.Compiler
{
    /// <summary>
    /// nested expression in AST
    /// </summary>
    public class NestedExpressionNode : AstNode
    {
        /// <summary>
        /// create a nested expression node
        /// </summary>
        public NestedExpressionNode()
        {

        }
    }
}
