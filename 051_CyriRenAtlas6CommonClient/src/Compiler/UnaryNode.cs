namespace CyriRen.Atlas6.CommonClient.Compiler
{
    /// <summary>
    /// unary operation on its only child
    /// </summary>
    public class UnaryNode : AstNode
    {
        public UnaryNode(string op, AstNode operand)
        {
            Operator = op;
            AddChild(operand);
        }

        public string Operator { get; }
    }
}
