/*
 * Holds the built-in functions of an expression language and a registry that finds them by name,
 * ignoring case. Each function works in two phases. Before evaluation, TypeCheckArguments and
 * GetReturnType work only on argument type names. At evaluation, Invoke visits the call node's
 * children through the ValueEvaluator and wraps the value with a type name in a ValueEvalResult.
 * Type names are plain strings such as "Integer", "Real", "Date", "DateTime", "String" and "BOOL",
 * and the checks compare them exactly. The static constructor fills the registry once, so each
 * name maps to one shared instance whose state, such as rand's generator, lasts across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.CommonClient.Compiler.Visitors
{
    /// <summary>
    /// Base of the built-ins. A subclass supplies a fixed Name that serves as its registry key,
    /// Invoke for evaluation, and the type-name methods used before evaluation. Usage and
    /// Description feed both the error messages and the info() listing.
    /// </summary>
    public abstract class Function
    {
        public abstract string Name { get; }

        /// <summary>
        /// Lookup ignores case through the invariant comparer, so "IF", "If" and "if" resolve to
        /// the same IfFunction instance, and that one instance serves every call.
        /// </summary>
        public static readonly Dictionary<string, Function> Functions = new Dictionary<string, Function>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Runs once, before the type is first used, so the registry is complete before any lookup
        /// can happen.
        /// </summary>
        static Function()
        {
            RegisterFunction(new TodayFunction());
            RegisterFunction(new DateFunction());
            RegisterFunction(new IfFunction());
            RegisterFunction(new FmtFunction());
            RegisterFunction(new InfoFunction());
            RegisterFunction(new DayFunction());
            RegisterFunction(new MonthFunction());
            RegisterFunction(new YearFunction());
            RegisterFunction(new AndFunction());
            RegisterFunction(new OrFunction());
            RegisterFunction(new NotFunction());
            RegisterFunction(new RandFunction());
            RegisterFunction(new AbsFunction());
            RegisterFunction(new LeftFunction());
            RegisterFunction(new RightFunction());
            RegisterFunction(new MidFunction());
            RegisterFunction(new LenFunction());
            RegisterFunction(new TrimFunction());
            RegisterFunction(new UpperFunction());
            RegisterFunction(new LowerFunction());
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, and the comparer treats names that differ only
        /// by case as duplicates. A clash here would make the type initializer fail and leave
        /// Function unusable.
        /// </summary>
        private static void RegisterFunction(Function function)
        {
            Functions.Add(function.Name, function);
        }
        public abstract ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode);
        /// <summary>
        /// The default ignores the argument types and returns the fixed type of the parameterless
        /// overload; if and abs override it to take their result type from their arguments.
        /// </summary>
        public virtual string GetReturnType(List<string> argTypes)
        {
            return GetReturnType();
        }
        protected abstract string GetReturnType();
        /// <summary>
        /// Gives the name with empty parentheses, e.g. "date()" for DateFunction.
        /// </summary>
        public override string ToString()
        {
            return Name + "()";
        }
        /// <summary>
        /// Override to specify custom argument type checking
        /// </summary>
        public virtual void TypeCheckArguments(List<string> argTypes)
        {
        }
        /// <summary>
        /// Shared error text built from Usage, e.g. "Expected usage: date(year, month, day)" for
        /// DateFunction.
        /// </summary>
        protected string GetUsageError()
        {
            return "Expected usage: " + Usage;
        }
        public abstract string Usage { get; }
        public abstract string Description { get; }
    }
    class DateFunction : Function
    {
        public override string Name => "date";

        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            // The count is checked here as well as in TypeCheckArguments, so evaluation reports
            // the usage text on its own, independent of the type check.
            if(functionNode.Children.Count != 3)
                throw new Exception(GetUsageError());
            // All three arguments are evaluated and converted before any is used. Convert.ToInt32
            // rounds a Real to the nearest integer with ties to even, so 2.5 becomes 2 and 3.5
            // becomes 4. A value that cannot be converted throws here, outside the try block.
            var intArgs = functionNode.Children.Select(sub => visitor.VisitNode(sub).Value).Select(val => Convert.ToInt32(val)).ToArray();
            var year = intArgs[0];
            var month = intArgs[1];
            var day = intArgs[2];
            // The DateTime constructor throws for out-of-range parts, such as a month of 13 or a
            // day past the month's end; the catch replaces that error with one that names the
            // arguments.
            try
            {
                var date = new DateTime(year, month, day);
                return new ValueEvalResult(date, GetReturnType());
            }
            catch
            {
                throw new Exception(($"date({day},{month},{year}): one or more invalid argument"));
            }
        }

        protected override string GetReturnType()
        {
            return "Date";
        }
        /// <summary>
        /// Only the four numeric type names pass. Each position is checked in turn and the message
        /// gives a 1-based index, so a String in the month slot reports "at argument 2".
        /// </summary>
        public override void TypeCheckArguments(List<string> argTypes)
        {
            if(argTypes.Count != 3)
                throw new Exception(GetUsageError());
            for(var i = 0; i < argTypes.Count;i++)
            {
                var arg = argTypes[i];
                if(arg != "Integer" && arg != "Int64" && arg != "Int16" && arg != "Real")
                    throw new Exception($"DATE: expects number, but was {arg} at argument {i + 1}");
            }
        }
        public override string Usage => "date(year, month, day)";

        public override string Description => "Creates a date object.";
    }

    /// <summary>
    /// Invoke reads only the first child and has no count check of its own; the one-argument rule
    /// is enforced in TypeCheckArguments.
    /// </summary>
    internal class DayFunction : Function
    {
        public override string Name => "day";

        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            var dt = visitor.VisitNode(functionNode.Children[0]).Value;
            // Convert.ToDateTime returns a DateTime value as it is, so results typed "DateTime" by
            // today() and "Date" by date() both work here. Day is in the range 1 to 31.
            return new ValueEvalResult(Convert.ToDateTime(dt).Day, GetReturnType());
        }
        protected override string GetReturnType()
        {
            return "Integer";
        }
        public override void TypeCheckArguments(List<string> argTypes)
        {
            if (argTypes.Count != 1)
                throw new Exception(GetUsageError());
            foreach(var arg in argTypes)
            {
                // Accepting both names lets the output of today() and of date() be passed in
                // directly.
                if (arg != "Date" && arg != "DateTime")
                    throw new Exception(GetUsageError());
            }
        }
        public override string Usage => "day(date)";

        public override string Description => "Returns the day of the month from a date.";
    }

    /// <summary>
    /// Same shape as day: one Date or DateTime argument, checked only in TypeCheckArguments,
    /// yielding Month in the range 1 to 12.
    /// </summary>
    class MonthFunction : Function
    {
        public override string Name => "month";
        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            var dt = visitor.VisitNode(functionNode.Children[0]).Value;

            return new ValueEvalResult(Convert.ToDateTime(dt).Month, GetReturnType());
        }
        protected override string GetReturnType()
        {
            return "Integer";
        }
        public override void TypeCheckArguments(List<string> argTypes)
        {
            if (argTypes.Count != 1)
                throw new Exception(GetUsageError());
            foreach (var arg in argTypes)
            {
                if (arg != "Date" && arg != "DateTime")
                    throw new Exception(GetUsageError());
            }
        }
        public override string Usage => "month(date)";

        public override string Description => "Returns the month from a date";
    }

    /// <summary>
    /// Same shape as day and month, yielding the Year component as an Integer.
    /// </summary>
    class YearFunction : Function
    {
        public override string Name => "year";
        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            var dt = visitor.VisitNode(functionNode.Children[0]).Value;
            return new ValueEvalResult(Convert.ToDateTime(dt).Year, GetReturnType());
        }
        protected override string GetReturnType()
        {
            return "Integer";
        }
        public override void TypeCheckArguments(List<string> argTypes)
        {
            if (argTypes.Count != 1)
                throw new Exception(GetUsageError());
            foreach (var arg in argTypes)
            {
                if (arg != "Date" && arg != "DateTime")
                    throw new Exception(GetUsageError());
            }
        }
        public override string Usage => "year(date)";
        public override string Description => "Returns the year from a date";
    }

    class FmtFunction : Function
    {
        public override string Name => "fmt";

        /// <summary>
        /// For example, fmt("{0}-{1}", 4, 7) evaluates the first child to "{0}-{1}" and the rest to
        /// [4, 7], and string.Format gives "4-7". A placeholder index with no matching argument
        /// throws FormatException.
        /// </summary>
        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            if (functionNode.Children.Count > 0)
            {
                // The format is whatever the first child evaluates to, turned into text with
                // ToString, so a null value there raises NullReferenceException instead of the
                // usage error.
                var fmtLiteral = visitor.VisitNode(functionNode.Children[0]).Value.ToString();
                var args = functionNode.Children.Skip(1).Select(arg => visitor.VisitNode(arg).Value).ToArray();
                var result = string.Format(fmtLiteral, args);
                return new ValueEvalResult(result, GetReturnType());
            }
            // Reached only with zero arguments. There is no TypeCheckArguments override, so any
            // argument types pass the check phase.
            throw new Exception(GetUsageError());
        }
        protected override string GetReturnType()
        {
            return "String";
        }
        public override string Usage => "fmt(format, arg0, arg1,...)";
        public override string Description => "Replaces a formatted text.";
    }
    /// <summary>
    /// Invoke ignores its children, and the base TypeCheckArguments accepts any count, so today(1)
    /// evaluates like today().
    /// </summary>
    class TodayFunction : Function
    {
        public override string Name
        {
            get { return "today"; }
        }
        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            // DateTime.Now carries the local time of day as well as the date. Its "DateTime" type
            // name is one that day, month and year accept.
            return new ValueEvalResult(DateTime.Now, GetReturnType());
        }
        protected override string GetReturnType()
        {
            return "DateTime";
        }
        public override string Usage => "today()";
        public override string Description => "Returns the current date.";
    }

    internal class InfoFunction : Function
    {
        public override string Name => "info";

        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            string resultValue;
            // Exactly one argument selects a single function; zero arguments, or two or more, fall
            // through to the full listing.
            if (functionNode.Children.Count == 1)
            {
                //requesting info for a particular function
                var fName = (visitor.VisitNode(functionNode.Children[0]).Value ?? "").ToString();
                Function f;
                // The registry comparer already ignores case, so the lowered name finds the same
                // entry as the name as typed.
                Functions.TryGetValue(fName.ToLowerInvariant(), out f);
                if (f != null)
                    resultValue = FormatFunction(f);
                else
                    resultValue = $"Function '{fName}' does not exist";
            }
            else
            {
                // Lists the registry in the dictionary's enumeration order, with a blank line (two
                // CRLF pairs) between entries. info itself appears in the listing.
                var functions = Functions.Values.Select(FormatFunction);
                resultValue = string.Join("\r\n" + "\r\n", functions);
            }
            return new ValueEvalResult(resultValue, GetReturnType());
        }

        /// <summary>
        /// Three CRLF-separated lines per function: name, usage and description.
        /// </summary>
        private static string FormatFunction(Function f)
        {
            return $"Name: {f.Name}\r\nUsage: {f.Usage}\r\nDescription: {f.Description}";
        }
        protected override string GetReturnType()
        {
            return "String";
        }
        public override string Usage => "info([optional]function_name)";

        public override string Description => "Returns information for a function, or if not specified, all supported functions.";
    }

    class IfFunction : Function
    {
        public override string Name
        {
            get { return "if"; }
        }
        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            if (functionNode.Children.Count != 3)
                throw new Exception(GetUsageError());
            var condNode = functionNode.Children[0];
            var trueNode = functionNode.Children[1];
            var falseNode = functionNode.Children[2];
            // The condition is evaluated first. Of the two branches only the chosen one is
            // visited, so side effects or errors in the other never occur. The branch result is
            // returned as produced, type name included.
            var condition = visitor.VisitNode(condNode);
            // Convert.ToBoolean passes bool values through, parses strings such as "True", and
            // treats nonzero numbers as true.
            if(Convert.ToBoolean(condition.Value))
                return visitor.VisitNode(trueNode);
            return visitor.VisitNode(falseNode);
        }
        protected override string GetReturnType()
        {
            return "String";
        }
        /// <summary>
        /// Takes the type from the true branch; TypeCheckArguments requires both branches to share
        /// one type. This indexes position 1, so the list needs at least two entries.
        /// </summary>
        public override string GetReturnType(List<string> argTypes)
        {
            return argTypes[1];
        }

        public override void TypeCheckArguments(List<string> argTypes)
        {
            if (argTypes.Count != 3)
                throw new Exception(GetUsageError());
            var condType = argTypes[0];
            // The condition must carry exactly the type name "BOOL", the name that and, or and not
            // report for their results.
            if (condType != "BOOL")
                throw new Exception("IF: condition argument must be conditional, but was " + argTypes[0]);
            // The comparison is ordinal and case-sensitive, so an "Integer" branch paired with an
            // "Int64" branch is rejected even though both are numeric.
            if (!argTypes[1].Equals(argTypes[2]))
                throw new Exception("IF: the true/false statements must return the same type");
        }
        public override string Usage => "if(condition, true_value, false_value)";

        public override string Description => "Checks whether a condition is met, and returns one value if TRUE, and another if FALSE";
    }

    internal class AndFunction : Function
    {
        public override string Name => "and";

        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            if(functionNode.Children.Count < 2)
                throw new Exception(GetUsageError());
            // Children are visited in order and the loop returns at the first false one, so later
            // arguments are not evaluated: and(false, x) never visits x.
            foreach (var c in functionNode.Children )
            {
                if(!Convert.ToBoolean(visitor.VisitNode(c).Value))
                    return new ValueEvalResult(false, "BOOL");
            }
            return new ValueEvalResult(true, "BOOL");
        }

        protected override string GetReturnType()
        {
            return "BOOL";            
        }

        public override void TypeCheckArguments(List<string> argTypes)
        {
            if (argTypes.Count < 2)
                throw new Exception(GetUsageError());
            for (var i = 0; i < argTypes.Count; i++)
            {
                var arg = argTypes[i];
                // Every argument must be typed "BOOL", checked position by position, and the
                // reported index is 1-based.
                if (!arg.Equals("BOOL"))
                    throw new Exception($"Expected argument {i+1} to be a condition, but was {arg}");
            }
        }
        public override string Usage => "and(condition1, condition2,...)";
        public override string Description => "Returns true only if all conditions are true";
    }


    internal class OrFunction : Function
    {
        public override string Name => "or";

        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            if (functionNode.Children.Count < 2)
                throw new Exception(GetUsageError());
            // Returns at the first true child, so or(false, true, x) visits two children and skips
            // x. The result is false only after every child has evaluated to false.
            foreach (var c in functionNode.Children)
            {
                if (Convert.ToBoolean(visitor.VisitNode(c).Value))
                    return new ValueEvalResult(true, "BOOL");
            }
            return new ValueEvalResult(false, "BOOL");
        }

        protected override string GetReturnType()
        {
            return "BOOL";
        }


        public override void TypeCheckArguments(List<string> argTypes)
        {
            if (argTypes.Count < 2)
                throw new Exception(GetUsageError());
            for (var i = 0; i < argTypes.Count; i++)
            {
                var arg = argTypes[i];
                if (!arg.Equals("BOOL"))
                    throw new Exception($"Expected argument {i + 1} to be a condition, but was {arg}");
            }
        }
        public override string Usage => "or(condition1, condition1,...)";

        public override string Description => "Returns true if one or more condition is true.";
    }


    internal class NotFunction : Function
    {
        public override string Name => "not";

        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            if (functionNode.Children.Count != 1)
                throw new Exception(GetUsageError());
            // The single child is evaluated, converted with Convert.ToBoolean and negated, so a
            // nonzero number gives false.
            return new ValueEvalResult(!Convert.ToBoolean(visitor.VisitNode(functionNode.Children[0]).Value), "BOOL");
        }

        protected override string GetReturnType()
        {
            return "BOOL";
        }

        public override void TypeCheckArguments(List<string> argTypes)
        {
            if (argTypes.Count != 1)
                throw new Exception(GetUsageError());
            for (var i = 0; i < argTypes.Count; i++)
            {
                var arg = argTypes[i];
                if (!arg.Equals("BOOL"))
                    throw new Exception(($"Expected argument {i + 1} to be a condition, but was {arg}"));
            }
        }
        public override string Usage => "not(condition)";

        public override string Description => "Changes FALSE to TRUE, or TRUE to FALSE";
    }

    class RandFunction : Function
    {
        /// <summary>
        /// One generator per instance, and the registry holds a single instance, so successive
        /// rand() calls draw from one shared sequence.
        /// </summary>
        private readonly Random _rand;

        internal RandFunction()
        {
            // The seed is the tick count cast to int, which keeps only its low 32 bits as a signed
            // value.
            _rand = new Random((int)DateTime.Now.Ticks);
        }
        public override string Name
        {
            get { return "rand"; }
        }

        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            // NextDouble yields a value from 0.0 up to, but not including, 1.0. Any arguments are
            // ignored, and with no TypeCheckArguments override any count passes.
            return new ValueEvalResult(_rand.NextDouble(), "Real");
        }

        protected override string GetReturnType()
        {
            return "Real";
        }
        public override string Usage => "rand()";

        public override string Description => "Returns a random real number between 0.0 and 1.0";
    }

    class AbsFunction : Function
    {
        public override string Name
        {
            get { return "abs"; }
        }
        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            var result = visitor.VisitNode(functionNode.Children[0]);
            // The value is converted to decimal before Math.Abs, and the result keeps the
            // argument's type name. So abs(-3) typed "Integer" yields 3 as a decimal tagged
            // "Integer".
            return new ValueEvalResult(Math.Abs(Convert.ToDecimal(result.Value)), result.Type);
        }

        public override void TypeCheckArguments(List<string> argTypes)
        {
            if (argTypes.Count != 1)
                throw new Exception(GetUsageError());
            foreach (var arg in argTypes)
            {
                if (arg != "Real" && arg != "Int64" && arg != "Int16" && arg != "Integer")
                    throw new Exception(GetUsageError());
            }
        }
        public override string Usage => "abs(value)";
        public override string Description => "Returns the absolute value of a number";

        protected override string GetReturnType()
        {
            return "Real";
        }
        /// <summary>
        /// Reports the first argument's type, the same name Invoke attaches. First throws on an
        /// empty list, which TypeCheckArguments rules out by requiring exactly one argument.
        /// </summary>
        public override string GetReturnType(List<string> argTypes)
        {
            return argTypes.First();
        }
    }

    internal class LeftFunction : Function
    {
        public override string Name => "left";

        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            // A null value becomes empty text, and other values are turned into text with
            // ToString.
            var strValue = (visitor.VisitNode(functionNode.Children[0]).Value ?? string.Empty).ToString();
            var result = strValue;
            // For empty text the count argument is never evaluated, and the empty string is
            // returned.
            if (!string.IsNullOrEmpty(strValue))
            {
                var numChars = Convert.ToInt32(visitor.VisitNode(functionNode.Children[1]).Value);
                // A count at or beyond the length returns the whole text: left("abc", 5) gives
                // "abc", while left("abcdef", 2) gives "ab".
                if (numChars < strValue.Length)
                    result = strValue.Substring(0, numChars);
            }

            return new ValueEvalResult(result, GetReturnType());
        }

        protected override string GetReturnType()
        {
            return "String";
        }
        public override void TypeCheckArguments(List<string> argTypes)
        {
            if (argTypes.Count != 2)
                throw new Exception(GetUsageError());
            // Only the count's type is checked, through TypeUtil.IsNumeric; the text argument may
            // be of any type.
            if (!TypeUtil.IsNumeric(argTypes[1]))
                throw new Exception(GetUsageError());
        }
        public override string Usage => "left(text, numchars)";

        public override string Description => "Returns the specified number of characters from the start of the string.";
    }

    internal class RightFunction : Function
    {
        public override string Name => "right";

        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            var strValue = (visitor.VisitNode(functionNode.Children[0]).Value ?? string.Empty).ToString();
            var result = strValue;
            if (!string.IsNullOrEmpty(strValue))
            {
                result = strValue;
                var numChars = Convert.ToInt32(visitor.VisitNode(functionNode.Children[1]).Value);
                // A count at or beyond the length leaves the text unchanged, so right("abc", 3)
                // gives "abc".
                if (numChars < strValue.Length)
                {
                    // For right("abcdef", 2), start is 6 - 2 = 4, and Substring(4) gives "ef".
                    var start = strValue.Length -numChars;
                    result = strValue.Substring(start);
                }
                    
            }

            return new ValueEvalResult(result, GetReturnType());
        }

        protected override string GetReturnType()
        {
            return "String";
        }
        public override void TypeCheckArguments(List<string> argTypes)
        {
            if (argTypes.Count != 2)
                throw new Exception(GetUsageError());
            if (!TypeUtil.IsNumeric(argTypes[1]))
                throw new Exception(GetUsageError());
        }
        public override string Usage => "right(text, numchars)";

        public override string Description => "Returns the specified number of characters from the end of the string.";
    }
    internal class MidFunction : Function
    {
        public override string Name => "mid";

        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            var strValue = (visitor.VisitNode(functionNode.Children[0]).Value ?? string.Empty).ToString();
            var result = strValue;
            if (!string.IsNullOrEmpty(strValue))
            {
                // The position is 1-based and shifted to 0-based here, so mid("abcdef", 2, 3)
                // gives start 1.
                var start = Convert.ToInt32(visitor.VisitNode(functionNode.Children[1]).Value) -1;
                // A position of 0 or less, or past the end, returns the whole text unchanged
                // without evaluating the count.
                if (start >= 0 && start < strValue.Length)
                {
                    // The count is clamped to the characters left after start. In mid("abcdef", 5,
                    // 10), start is 4 and the count becomes min(10, 2) = 2, giving "ef";
                    // mid("abcdef", 2, 3) gives "bcd".
                    var numChars = Math.Min(Convert.ToInt32(visitor.VisitNode(functionNode.Children[2]).Value), strValue.Length - start);
                    if (start + numChars <= strValue.Length)
                    {
                        result = strValue.Substring(start, numChars);
                    }
                }
                    
            }

            return new ValueEvalResult(result, GetReturnType());
        }

        protected override string GetReturnType()
        {
            return "String";
        }
        public override void TypeCheckArguments(List<string> argTypes)
        {
            // All three arguments are required; positions 2 and 3 must be numeric, and the text
            // may be any type.
            if (argTypes.Count != 3)
                throw new Exception(GetUsageError());
            if (!TypeUtil.IsNumeric(argTypes[1]))
                throw new Exception(GetUsageError());
            if (!TypeUtil.IsNumeric(argTypes[2]))
                throw new Exception(GetUsageError());
        }
        public override string Usage => "mid(text, startpos, numchars)";

        public override string Description => "Returns the specified number of characters from the specified start position of a string.";
    }

    internal class LenFunction : Function
    {
        public override string Name => "len";

        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            // Null counts as empty and gives 0. Other values are measured after ToString, so
            // len(123) gives 3.
            var strValue = (visitor.VisitNode(functionNode.Children[0]).Value ?? string.Empty).ToString();
            return new ValueEvalResult(strValue.Length, GetReturnType());
        }

        protected override string GetReturnType()
        {
            return "Integer";
        }
        /// <summary>
        /// Only the number of arguments is checked, so numbers and dates are accepted and measured
        /// as their text.
        /// </summary>
        public override void TypeCheckArguments(List<string> argTypes)
        {
            if (argTypes.Count != 1)
                throw new Exception(GetUsageError());
        }
        public override string Usage => "len(text)";
        public override string Description => "Returns the length of the string.";
    }

    internal class TrimFunction : Function
    {
        public override string Name => "trim";

        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            var strValue = (visitor.VisitNode(functionNode.Children[0]).Value ?? string.Empty).ToString();
            // string.Trim removes leading and trailing whitespace only; runs of spaces inside the
            // text stay as they are.
            return new ValueEvalResult(strValue.Trim(), GetReturnType());
        }

        protected override string GetReturnType()
        {
            return "String";
        }
        public override void TypeCheckArguments(List<string> argTypes)
        {
            if (argTypes.Count != 1)
                throw new Exception(GetUsageError());
        }

        public override string Usage => "trim(text)";

        public override string Description => "Removes all spaces from the text except for spaces between words";
    }

    internal class UpperFunction : Function
    {
        public override string Name => "upper";

        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            var strValue = (visitor.VisitNode(functionNode.Children[0]).Value ?? string.Empty).ToString();
            // Invariant casing gives the same result on every machine, whatever its current
            // culture; null becomes empty text first.
            return new ValueEvalResult(strValue.ToUpperInvariant(), GetReturnType());
        }

        protected override string GetReturnType()
        {
            return "String";
        }
        public override void TypeCheckArguments(List<string> argTypes)
        {
            if (argTypes.Count != 1)
                throw new Exception(GetUsageError());
        }

        public override string Usage => "upper(text)";

        public override string Description => "Converts all letters to uppercase";
    }

    internal class LowerFunction : Function
    {
        public override string Name => "lower";

        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            var strValue = (visitor.VisitNode(functionNode.Children[0]).Value ?? string.Empty).ToString();
            // Same path as upper: null becomes empty text, then invariant lowercasing is applied.
            return new ValueEvalResult(strValue.ToLowerInvariant(), GetReturnType());
        }

        protected override string GetReturnType()
        {
            return "String";
        }
        public override void TypeCheckArguments(List<string> argTypes)
        {
            // Reports its own fixed message rather than the shared GetUsageError text.
            if (argTypes.Count != 1)
                throw new Exception("LOWER: expects (text)");
        }

        public override string Usage => "lower(text)";
        public override string Description => "Converts all letters to lowercase.";
    }
}
