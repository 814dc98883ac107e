namespace CyriRen.Atlas6.CommonClient.Compiler
{
    /// <summary>
    /// quoted text formula: the text with a {n} slot for each child
    /// </summary>
    public class FormatExpressionNode : AstNode
    {
        public FormatExpressionNode(string format)
        {
            Format = format;
        }

        public string Format { get; }
    }
}
