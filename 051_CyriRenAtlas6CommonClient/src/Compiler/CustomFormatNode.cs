namespace CyriRen.Atlas6.CommonClient.Compiler
{
    /// <summary>
    /// custom format node
    /// </summary>
    public class CustomFormatNode : AstNode
    {
        /// <summary>
        /// create a custom format node
        /// </summary>
        /// <param name="node">ast node</param>
        /// <param name="format">custom format</param>
        public CustomFormatNode(AstNode node, string format)
        {
            // the wrapped node is the only child this constructor adds.
            AddChild(node);
            // stored as given without checks; the public setter lets it be replaced after
            // construction.
            CustomFormat = format;
        }

        /// <summary>
        /// custom format
        /// </summary>
        public string CustomFormat
        {
            get;
            set;
        }
    }
}
