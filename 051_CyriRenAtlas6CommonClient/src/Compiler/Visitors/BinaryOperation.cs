/*
 * Evaluates a binary operator on two typed values. Invoke first asks BinaryOperationTypeEvaluator
 * for the result type name, so a type pair it rejects throws before any conversion runs, and then
 * dispatches to one private method per operator. Each arithmetic method switches on the left type
 * name and then the right, reading every integer name as Int64 and "Real" as decimal, and builds
 * the value in a dynamic local. It returns a result whose type Invoke then overwrites. Comparisons
 * pick one common conversion for both sides and map the sign of CompareTo to a bool.
 */
using System;
using CyriRen.Atlas6.CommonClient.Compiler.Visitors;

namespace CyriRen.Atlas6.CommonClient.Compiler.Visitors
{
    public class BinaryOperation
    {
        /// <summary>
        /// Type name for comparison results. It is the same string the type evaluator returns for
        /// comparisons, so Invoke's override leaves it unchanged.
        /// </summary>
        public const string BOOLEAN_TYPE = "BOOL";

        /// <summary>
        /// The evaluator has no fields, so one instance per BinaryOperation serves every call.
        /// </summary>
        private readonly BinaryOperationTypeEvaluator _operationType = new BinaryOperationTypeEvaluator();

        /// <summary>
        /// Adds numbers, shifts dates by whole days and concatenates strings. Date plus date has no
        /// case here and throws.
        /// </summary>
        private ValueEvalResult Add(ValueEvalResult left, ValueEvalResult right)
        {
            dynamic ret;

            switch (left.Type)
            {
                case "Integer":
                case "Int64":
                case "Int16":

                    // All three integer names are widened to Int64, so Int16 30000 plus Int16
                    // 30000 gives 60000 rather than overflowing 16 bits.
                    Int64 lval = Convert.ToInt64(left.Value);

                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            ret = lval + Convert.ToInt64(right.Value);
                            break;
                        case "Real":
                            // Mixing an integer with Real promotes both sides to decimal, so 2 +
                            // 0.5 gives 2.5m.
                            ret = Convert.ToDecimal(lval) + Convert.ToDecimal(right.Value);
                            break;
                        case "Date":
                        case "DateTime":
                            // Only the date part of the right value is used, so a value at 14:30
                            // plus 3 gives midnight three days later. The right Value must be a
                            // boxed DateTime or the cast throws InvalidCastException.
                            DateTime dt = ((DateTime)right.Value).Date;
                            ret = dt.AddDays(lval);
                            break;
                        case "String":
                            // A number plus a string concatenates the number's text: 5 + "kg"
                            // gives "5kg".
                            ret = lval + (string)right.Value;
                            break;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left.Type}+{right.Type})");
                    }
                    break;

                case "Real":
                    decimal dlval = Convert.ToDecimal(left.Value);

                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            ret = dlval + Convert.ToDecimal(right.Value);
                            break;
                        case "Real":
                            ret = dlval + Convert.ToDecimal(right.Value);
                            break;
                        case "Date":
                        case "DateTime":
                            DateTime dt = ((DateTime)right.Value).Date;
                            // Convert.ToInt32 on a decimal rounds to the nearest integer, with
                            // ties going to the even one, so 2.5 adds 2 days and 3.5 adds 4.
                            ret = dt.AddDays(Convert.ToInt32(dlval));
                            break;
                        case "String":
                            ret = dlval + (string)right.Value;
                            break;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left.Type}+{right.Type})");
                    }
                    break;

                case "Date":
                case "DateTime":
                    // A date on the left is cast directly, so its Value must be a boxed DateTime.
                    DateTime datelval = (DateTime)left.Value;

                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            // The time of day is dropped before shifting; date plus 2 is midnight
                            // two days later.
                            DateTime dt = datelval.Date;
                            ret = dt.AddDays(Convert.ToInt64(right.Value));
                            break;
                        case "Real":
                            dt = datelval.Date;
                            // The Real count goes through Convert.ToInt64, which rounds to the
                            // nearest integer with ties to even, so 1.5 adds 2 days and 2.5 adds
                            // 2.
                            ret = dt.AddDays(Convert.ToInt64(right.Value));
                            break;
                        case "String":
                            // Concatenates the date's default ToString text, which follows the
                            // current culture.
                            ret = datelval + (string)right.Value;
                            break;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left.Type}+{right.Type})");
                    }
                    break;

                case "String":
                    // The left Value must really be a string for this cast. The right side is
                    // turned into text with ToString, so any right type is accepted: "Total: " + 5
                    // gives "Total: 5".
                    string slval = (string)left.Value;
                    string srval = right.Value.ToString();
                    ret = slval + srval;
                    break;

                default:
                    throw new NotSupportedException($"Not supported lvalue type ({left.Type}+{right.Type})");
            }

            // The type is left empty here because Invoke replaces it with the evaluated type name.
            return new ValueEvalResult(ret, string.Empty);
        }

        /// <summary>
        /// Subtracts numbers, moves dates back by whole days, or gives the day count between two
        /// dates. A string on either side throws NotSupportedException.
        /// </summary>
        private ValueEvalResult Sub(ValueEvalResult left, ValueEvalResult right)
        {
            dynamic ret;

            switch (left.Type)
            {
                case "Integer":
                case "Int64":
                case "Int16":

                    Int64 lval = Convert.ToInt64(left.Value);

                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            ret = lval - Convert.ToInt64(right.Value);
                            break;
                        case "Real":
                            ret = Convert.ToDecimal(lval) - Convert.ToDecimal(right.Value);
                            break;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left.Type}-{right.Type})");
                    }
                    break;

                case "Real":
                    decimal decLeftValue = Convert.ToDecimal(left.Value);

                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            // The Int64 right operand converts implicitly to decimal, so 5.5 - 2
                            // gives 3.5m.
                            ret = decLeftValue - Convert.ToInt64(right.Value);
                            break;
                        case "Real":
                            ret = decLeftValue - Convert.ToDecimal(right.Value);
                            break;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left.Type}-{right.Type})");
                    }
                    break;

                case "Date":
                case "DateTime":
                    DateTime datelval = (DateTime)left.Value;

                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            DateTime dt = datelval.Date;
                            // Negating the count turns subtraction into AddDays, so a date minus 2
                            // is midnight two days earlier.
                            ret = dt.AddDays(-Convert.ToInt64(right.Value));
                            break;
                        case "Real":
                            dt = datelval.Date;
                            ret = dt.AddDays(-Convert.ToInt64(right.Value));
                            break;
                        case "Date":
                        case "DateTime":
                            var rdt = ((DateTime)right.Value);
                            // Both dates are cut to midnight first, so times of day do not count.
                            // 23:00 minus 01:00 on the same day gives 0, and 00:30 minus 23:59 of
                            // the previous day gives 1.
                            ret = (datelval.Date - rdt.Date).TotalDays;
                            break;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left.Type}-{right.Type})");
                    }
                    break;

                default:
                    throw new NotSupportedException($"Not supported lvalue type ({left.Type}-{right.Type})");
            }

            return new ValueEvalResult(ret, string.Empty);
        }

        /// <summary>
        /// Multiplies numbers only. The type evaluator in Invoke already rejects the same date and
        /// string pairs before this runs.
        /// </summary>
        private ValueEvalResult Mul(ValueEvalResult left, ValueEvalResult right)
        {
            dynamic ret;

            switch (left.Type)
            {
                case "Integer":
                case "Int64":
                case "Int16":

                    Int64 lval = Convert.ToInt64(left.Value);

                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            // Int64 times Int64 stays integral, so 6 * 7 gives 42 rather than
                            // 42.0.
                            ret = lval * Convert.ToInt64(right.Value);
                            break;
                        case "Real":
                            ret = Convert.ToDecimal(lval) * Convert.ToDecimal(right.Value);
                            break;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left.Type}*{right.Type})");
                    }
                    break;

                case "Real":
                    decimal decLeftValue = Convert.ToDecimal(left.Value);

                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            ret = decLeftValue * Convert.ToInt64(right.Value);
                            break;
                        case "Real":
                            ret = decLeftValue * Convert.ToDecimal(right.Value);
                            break;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left.Type}*{right.Type})");
                    }
                    break;
                default:
                    throw new NotSupportedException($"Not supported lvalue type ({left.Type}*{right.Type})");
            }

            return new ValueEvalResult(ret, string.Empty);
        }

        /// <summary>
        /// Two integer names use Int64 division, which truncates toward zero: 7 / 2 gives 3 and -7
        /// / 2 gives -3. A zero divisor throws DivideByZeroException for both Int64 and decimal.
        /// </summary>
        private ValueEvalResult Div(ValueEvalResult left, ValueEvalResult right)
        {
            dynamic ret;

            switch (left.Type)
            {
                case "Integer":
                case "Int64":
                case "Int16":

                    Int64 lval = Convert.ToInt64(left.Value);

                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            ret = lval / Convert.ToInt64(right.Value);
                            break;
                        case "Real":
                            // With a Real on either side the division is in decimal, so 7 / 2.0
                            // gives 3.5.
                            ret = Convert.ToDecimal(lval) / Convert.ToDecimal(right.Value);
                            break;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left.Type}/{right.Type})");
                    }
                    break;
                case "Real":
                    decimal decLeftValue = Convert.ToDecimal(left.Value);

                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            ret = decLeftValue / Convert.ToInt64(right.Value);
                            break;
                        case "Real":
                            ret = decLeftValue / Convert.ToDecimal(right.Value);
                            break;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left.Type}/{right.Type})");
                    }
                    break;
                default:
                    throw new NotSupportedException($"Not supported lvalue type ({left.Type}/{right.Type})");
            }

            return new ValueEvalResult(ret, string.Empty);
        }

        /// <summary>
        /// The remainder takes the sign of the left operand, so -7 % 3 gives -1. A zero divisor
        /// throws DivideByZeroException.
        /// </summary>
        private ValueEvalResult Mod(ValueEvalResult left, ValueEvalResult right)
        {
            dynamic ret;

            switch (left.Type)
            {
                case "Integer":
                case "Int64":
                case "Int16":

                    Int64 lval = Convert.ToInt64(left.Value);

                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            ret = lval % Convert.ToInt64(right.Value);
                            break;
                        case "Real":
                            ret = Convert.ToDecimal(lval) % Convert.ToDecimal(right.Value);
                            break;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left.Type}%{right.Type})");
                    }
                    break;
                case "Real":
                    decimal decLeftValue = Convert.ToDecimal(left.Value);

                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            ret = decLeftValue % Convert.ToInt64(right.Value);
                            break;
                        case "Real":
                            ret = decLeftValue % Convert.ToDecimal(right.Value);
                            break;
                        default:
                            throw new NotSupportedException($"Not supported rvalue type ({left.Type}%{right.Type})");
                    }
                    break;
                default:
                    throw new NotSupportedException($"Not supported lvalue type ({left.Type}%{right.Type})");
            }

            return new ValueEvalResult(ret, string.Empty);
        }

        /// <summary>
        /// Compares two values and returns a bool typed BOOLEAN_TYPE. The operator selects which
        /// sign of the comparison counts as true.
        /// </summary>
        private ValueEvalResult CompareTo(ValueEvalResult left, ValueEvalResult right, Operation op)
        {
            dynamic ret;

            int compare;
            // The conversion is picked by the first name found on either side, in the order Real,
            // Int64, Integer, Int16, String, and otherwise the left value's own IComparable. For
            // example, Int16 7 against Integer 300 takes the Integer branch and compares 7 < 300
            // as Int32. With Real against String, the string is parsed by Convert.ToDecimal and
            // non-numeric text throws FormatException.
            if (left.Type.Equals("Real") || right.Type.Equals("Real"))
            {
                compare = Convert.ToDecimal(left.Value).CompareTo(Convert.ToDecimal(right.Value));
            }
            else if (left.Type.Equals("Int64") || right.Type.Equals("Int64"))
            {
                compare = Convert.ToInt64(left.Value).CompareTo(Convert.ToInt64(right.Value));
            }
            else if (left.Type.Equals("Integer") || right.Type.Equals("Integer"))
            {
                compare = Convert.ToInt32(left.Value).CompareTo(Convert.ToInt32(right.Value));
            }
            else if (left.Type.Equals("Int16") || right.Type.Equals("Int16"))
            {
                compare = Convert.ToInt16(left.Value).CompareTo(Convert.ToInt16(right.Value));
            }
            else if (left.Type.Equals("String") || right.Type.Equals("String"))
            {
                // This branch is reached only when neither side has a numeric name. Both values
                // are compared as text with string.CompareTo, which is culture-sensitive.
                compare = left.Value.ToString().CompareTo(right.Value.ToString());
            }
            else
            {
                // Used for pairs such as two dates or two bools. The left value must implement
                // IComparable and accept the right value's runtime type, since
                // DateTime.CompareTo(object) throws ArgumentException for a non-DateTime.
                compare = ((IComparable)left.Value).CompareTo(right.Value);
            }

            // Maps the sign of compare to the operator. For example, compare = -1 makes LT and LTE
            // true and everything else false except NOTEQUAL.
            switch (op)
            {
                case Operation.LT:
                    ret = compare < 0;
                    break;
                case Operation.LTE:
                    ret = compare <= 0;
                    break;
                case Operation.GT:
                    ret = compare > 0;
                    break;
                case Operation.GTE:
                    ret = compare >= 0;
                    break;
                case Operation.EQUAL:
                    ret = compare == 0;
                    break;
                case Operation.NOTEQUAL:
                    ret = compare != 0;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(op));
            }

            return new ValueEvalResult(ret, BOOLEAN_TYPE);
        }

        public ValueEvalResult Invoke(Operation op, ValueEvalResult left, ValueEvalResult right)
        {
            // Typing comes first, so an unsupported pair such as String * Integer throws
            // NotSupportedException from the evaluator before any value is converted.
            var retType = _operationType.EvaluateType(op, left.Type, right.Type);
            ValueEvalResult ret;
            switch (op)
            {
                case Operation.ADD:
                    ret = Add(left, right);
                    break;
                case Operation.SUB:
                    ret = Sub(left, right);
                    break;
                case Operation.MUL:
                    ret = Mul(left, right);
                    break;
                case Operation.DIV:
                    ret = Div(left, right);
                    break;
                case Operation.MOD:
                    ret = Mod(left, right);
                    break;
                case Operation.LT:
                case Operation.LTE:
                case Operation.GT:
                case Operation.GTE:
                case Operation.EQUAL:
                case Operation.NOTEQUAL:
                    ret = CompareTo(left, right, op);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(op));
            }

            // Override to return proper type.
            ret.Type = retType;
            return ret;
        }
    }
}
