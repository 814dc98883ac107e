/*
 * Turns an operator token from the source text into an Operation value when the node is built, so
 * later stages work with the enum and not the raw string. ToString then reports that enum value.
 */
namespace CyriRen.Atlas6.CommonClient.Compiler
{
    /// <summary>
    /// represents an AST binary operation node
    /// </summary>
    public class BinaryOperationNode : AstNode
    {
        /// <summary>
        /// create a binary operation node
        /// </summary>
        /// <param name="op">
        /// the operator
        /// </param>
        public BinaryOperationNode(string op)
        {
            // The match is exact and case-sensitive. A token with extra spaces, such as " + ",
            // does not match any case.
            switch (op)
            {
                case "+":
                    Operator = Operation.ADD;
                    break;
                case "-":
                    Operator = Operation.SUB;
                    break;
                case "*":
                    Operator = Operation.MUL;
                    break;
                case "/":
                    Operator = Operation.DIV;
                    break;
                case "%":
                    Operator = Operation.MOD;
                    break;
                case "<":
                    Operator = Operation.LT;
                    break;
                case "<=":
                    Operator = Operation.LTE;
                    break;
                case ">":
                    Operator = Operation.GT;
                    break;
                case ">=":
                    Operator = Operation.GTE;
                    break;
                // Equality is written here as a single "=", so a token of "==" falls through to
                // the default case.
                case "=":
                    Operator = Operation.EQUAL;
                    break;
                case "!=":
                    Operator = Operation.NOTEQUAL;
                    break;
                // Any other token, including null or an empty string, gives Unknown instead of
                // throwing. The only way to detect it is to check Operator afterwards.
                default:
                    Operator = Operation.Unknown;
                    break;
            }
        }

        /// <summary>
        /// the binary operator
        /// </summary>
        public Operation Operator
        {
            get;
            // The setter is private, so the operator is fixed once the constructor finishes.
            private set;
        }

        public override string ToString()
        {
            // This gives the enum member name, not the source token. For example, a node built
            // from "<=" prints as "LTE".
            return Operator.ToString();
        }
    }
}
