/*
 * Computes the type name a binary operation yields from the operator and the two operand type
 * names, without looking at any values. EvaluateType dispatches per operator to a private method
 * that switches on the left name and then the right. That method returns one of the input names or
 * a fixed name, or throws NotSupportedException for a pair it does not list.
 * BinaryOperation.Invoke calls it before computing and stamps the answer on its result, and
 * EvaluateTypeVisitor uses it to type whole expressions, so both accept the same combinations.
 */
using System;

namespace CyriRen.Atlas6.CommonClient.Compiler.Visitors
{
    public class BinaryOperationTypeEvaluator
    {
        /// <summary>
        /// Two integer names return the left one, so Int16 + Int64 is typed "Int16". An integer
        /// with Real gives "Real". A number with a date gives the date's name on either side.
        /// Anything with a String gives "String". Date plus date throws.
        /// </summary>
        private string Add(string left, string right)
        {
            switch (left)
            {
                case "Integer":
                case "Int64":
                case "Int16":

                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            // The left integer name wins even when the right name is wider: Int16
                            // + Int64 gives "Int16" and Int64 + Int16 gives "Int64".
                            return left;
                        case "Real":
                            return right;
                        case "Date":
                        case "DateTime":
                            return right;
                        case "String":
                            return right;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left}+{right})");
                    }
                case "Real":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            // "Real" is returned here whatever the integer name on the right is.
                            return left;
                        case "Real":
                            return right;
                        case "Date":
                        case "DateTime":
                            return right;
                        case "String":
                            return right;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left}+{right})");
                    }
                case "Date":
                case "DateTime":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            // A date shifted by a number keeps the left date name, so DateTime + 1
                            // stays "DateTime".
                            return left;
                        case "Real":
                            return left;
                        case "String":
                            return right;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left}+{right})");
                    }
                case "String":
                    // With String on the left, any right name is accepted, even one that no other
                    // case lists.
                    return left;
                default:
                    throw new NotSupportedException($"Not supported lvalue type ({left}+{right})");
            }
        }

        /// <summary>
        /// No String case exists on either side. A number minus a date throws, while a date minus a
        /// number keeps the date name.
        /// </summary>
        private string Sub(string left, string right)
        {
            switch (left)
            {
                case "Integer":
                case "Int64":
                case "Int16":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;
                        case "Real":
                            return right;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left}-{right})");
                    }
                case "Real":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;
                        case "Real":
                            return right;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left}-{right})");
                    }
                case "Date":
                case "DateTime":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;
                        case "Real":
                            return left;
                        case "Date":
                        case "DateTime":
                            // The difference of two dates is a day count, typed "Integer"
                            // whichever date names are involved.
                            return "Integer";
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left}-{right})");
                    }
                default:
                    throw new NotSupportedException($"Not supported lvalue type ({left}-{right})");
            }
        }

        /// <summary>
        /// Numeric names only, with the same rule as Add: integer with integer keeps the left name,
        /// and any Real gives "Real".
        /// </summary>
        private string Mul(string left, string right)
        {
            switch (left)
            {
                case "Integer":
                case "Int64":
                case "Int16":

                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;
                        case "Real":
                            return right;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left}*{right})");
                    }
                case "Real":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;
                        case "Real":
                            return right;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left}*{right})");
                    }
                default:
                    throw new NotSupportedException($"Not supported lvalue type ({left}*{right})");
            }
        }

        /// <summary>
        /// Two integer names keep the left integer name, which matches the truncating Int64
        /// division that BinaryOperation performs.
        /// </summary>
        private string Div(string left, string right)
        {
            switch (left)
            {
                case "Integer":
                case "Int64":
                case "Int16":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;
                        case "Real":
                            return right;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left}/{right})");
                    }
                case "Real":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;
                        case "Real":
                            return right;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left}/{right})");
                    }
                default:
                    throw new NotSupportedException($"Not supported lvalue type ({left}/{right})");
            }
        }

        /// <summary>
        /// Numeric names only. Integer % Real gives "Real", matching the decimal remainder that
        /// BinaryOperation computes.
        /// </summary>
        private string Mod(string left, string right)
        {
            switch (left)
            {
                case "Integer":
                case "Int64":
                case "Int16":

                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;
                        case "Real":
                            return right;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left}%{right})");
                    }
                case "Real":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;
                        case "Real":
                            return right;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left}%{right})");
                    }
                default:
                    throw new NotSupportedException($"Not supported lvalue type ({left}%{right})");
            }
        }

        /// <summary>
        /// Every comparison is typed "BOOL" whatever the operand names are, so a mismatched pair is
        /// only caught when BinaryOperation converts the values.
        /// </summary>
        private string CompareTo(string left, string right, Operation op)
        {
            switch (op)
            {
                case Operation.LT:
                case Operation.LTE:
                case Operation.GT:
                case Operation.GTE:
                case Operation.EQUAL:
                case Operation.NOTEQUAL:
                    return "BOOL";
                default:
                    throw new ArgumentOutOfRangeException(nameof(op));
            }
        }

        /// <summary>
        /// Entry point for callers. Any operator outside the eleven listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string EvaluateType(Operation op, string left, string right)
        {
            switch (op)
            {
                case Operation.ADD:
                    return Add(left, right);
                case Operation.SUB:
                    return Sub(left, right);
                case Operation.MUL:
                    return Mul(left, right);
                case Operation.DIV:
                    return Div(left, right);
                case Operation.MOD:
                    return Mod(left, right);
                case Operation.LT:
                case Operation.LTE:
                case Operation.GT:
                case Operation.GTE:
                case Operation.EQUAL:
                case Operation.NOTEQUAL:
                    return CompareTo(left, right, op);
                default:
                    throw new ArgumentOutOfRangeException(nameof(op));
            }
        }
    }
}
