namespace CyriRen.Atlas6.CommonClient.Compiler
{
    /// <summary>
    /// function call; the arguments are the children
    /// </summary>
    public class FuncCallNode : AstNode
    {
        public FuncCallNode(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
