namespace CyriRen.Atlas6.CommonClient.Compiler
{
    /// <summary>
    /// numeric literal
    /// </summary>
    public class NumberNode : AstNode
    {
        public NumberNode(double value, bool hasDecimal)
        {
            Value = value;
            HasDecimal = hasDecimal;
        }

        public double Value { get; }

        /// <summary>
        /// the literal was written with a decimal point, e.g. 2.0
        /// </summary>
        public bool HasDecimal { get; }
    }
}
