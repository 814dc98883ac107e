/*
 * Holds a string literal's value, which the parser takes from the lexer's unquoted token.
 */
namespace CyriRen.Atlas6.CommonClient.Compiler
{
    /// <summary>
    /// string literal
    /// </summary>
    public class StringNode : AstNode
    {
        public StringNode(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
