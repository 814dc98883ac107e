namespace CyriRen.Atlas6.CommonClient.Compiler
{
    /// <summary>
    /// true or false literal
    /// </summary>
    public class BoolNode : AstNode
    {
        public BoolNode(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }
}
