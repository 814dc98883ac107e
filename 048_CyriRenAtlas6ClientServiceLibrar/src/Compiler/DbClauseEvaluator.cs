/*
 * Translates a parsed formula into a Perceiveit.Data query clause, so the formula is computed as
 * SQL expressions rather than in memory. BuildDbClause stores the column labels, fields and types
 * on the instance, parses the text with a shared parser and walks the tree. Each visit method
 * returns a DbEvalResult that pairs a clause with a type name such as "Integer", "Real", "Date" or
 * "String". Parent nodes read their children's type names to pick an operator table, number
 * promotion or a formatting wrapper, so those strings must match exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.CacheManager;
using CyriRen.Atlas6.CommonClient.Compiler;
using Perceiveit.Data;
using Perceiveit.Data.Query;

namespace CyriRen.Atlas6.ClientServiceLibrary.Compiler
{
    /// <summary>
    /// Visitor that turns each node into a DbEvalResult; it keeps the column lists as per-call
    /// state, so one instance builds one formula at a time.
    /// </summary>
    public class DbClauseEvaluator : VisitorBase<DbEvalResult>
    {
        /// <summary>
        /// One parser instance is shared by every evaluator.
        /// </summary>
        private static readonly AtlasFormulaParser Parser = new AtlasFormulaParser();

        /// <summary>
        /// Stays null until BuildDbClause fills it; column nodes index into it by position.
        /// </summary>
        public List<DBClause> ColumnFields { get; set; }

        public DbClauseEvaluator()
        {
            ColumnTypes = new List<string>();
            ColumnLabels = new List<string>();
        }

        public DBClause BuildDbClause(string formula, IEnumerable<string> labels,
            IEnumerable<DBClause> columns, IEnumerable<string> types)
        {
            // A null or empty formula yields the constant 0 without parsing, and the column lists
            // are left as they were.
            if (string.IsNullOrEmpty(formula))
                return DBConst.Int32(0);

            // Each call replaces the column lists, which the visit methods read by column index,
            // so they must be set before the tree is walked.
            ColumnLabels = labels.ToList();
            ColumnFields = columns.ToList();
            ColumnTypes = types.ToList();
            var ast = Parser.Parse(formula);
            var result = VisitNode(ast);
            return result.Value;
        }

        /// <summary>
        /// A column reference yields the stored field clause, tagged with that column's type.
        /// </summary>
        public override DbEvalResult VisitColumnValue(ColumnVariableNode columnNode, int index)
        {
            var type = GetColumnType(columnNode.ColumnIndex);
            return new DbEvalResult(GetColumnDbField(columnNode.ColumnIndex), type);
        }

        public override DbEvalResult VisitColumnLabel(ColumnVariableNode node, int index)
        {
            // Emits the column's label as a string constant, not the column's value.
            return new DbEvalResult(DBConst.String(GetColumnLabel(node.ColumnIndex)), "String");
        }

        public override DbEvalResult VisitStringNode(StringNode node)
        {
            return new DbEvalResult(DBConst.String(node.Value), "String");
        }

        public override DbEvalResult VisitBoolNode(BoolNode node)
        {
            // True and false become the integers 1 and 0, tagged BOOL.
            return new DbEvalResult(DBConst.Int32(node.Value ? 1 : 0), "BOOL");
        }

        public override DbEvalResult VisitFuncCallNode(FuncCallNode node)
        {
            Func<FuncCallNode, DbEvalResult> func;
            // Lookup ignores case, so "Today" and "TODAY" both match; a name missing from Methods
            // is reported as a NullReferenceException carrying the name.
            Methods.TryGetValue(node.Name, out func);
            if (func == null)
                throw new NullReferenceException(string.Format("Unsupported method '{0}' ", node.Name));
            return func(node);
        }

        public override DbEvalResult VisitFormatExpressionNode(FormatExpressionNode node)
        {
            var format = node.Format;
            var paramList = new List<DBClause>();
            // Each child i fills the placeholder "{i}" in the format text, and the child's type
            // decides how. Example: format "Sum {0} on {1}" with a Real child and a Date child
            // becomes "Sum {0:N2} on {1}", passed to fmt with the raw number and datefmt("d", 0,
            // date).
            for (var paramIndex = 0; paramIndex < node.Children.Count; paramIndex++)
            {
                var param = node.Children[paramIndex];
                var processed = VisitNode(param);
                var type = processed.Type;
                var output = processed.Value;
                var replacement = String.Format("{{{0}}}", paramIndex);
                // Real values keep their clause but get the N2 specifier; dates and date-times are
                // preformatted by datefmt, so their placeholder stays plain.
                if (type.Equals("Real"))
                {
                    replacement = string.Format("{{{0}:N2}}", paramIndex);
                    paramList.Add(output);
                }
                else if (type.Equals("Date"))
                {
                    var result = BuildDateFormatClause("d", false, output);
                    paramList.Add(result);
                }
                else if (type.Equals("DateTime"))
                {
                    var result = BuildDateFormatClause("G", true, output);
                    paramList.Add(result);
                }
                else
                {
                    paramList.Add(output);
                }
                // Only the bare "{i}" form is rewritten, and every occurrence of it; a placeholder
                // that already carries a specifier is left as written.
                format = format.Replace(String.Format("{{{0}}}", paramIndex), replacement);
            }
            // The rewritten format string goes first, then the parameters in child order, so
            // parameter positions line up with the placeholder indexes.
            var invocationList = (new[] { DBConst.String(format) }).Concat(paramList).ToArray();

            return new DbEvalResult(DBHelper.Call(DBFunction.Function(), "fmt").WithParameters(invocationList), "String");
        }

        public override DbEvalResult VisitCustomFormatNode(CustomFormatNode node)
        {
            var value = VisitNode(node.Children[0]);
            DBClause output;
            // Dates go to datefmt with the custom pattern; other values are wrapped as
            // "{0:pattern}" for fmt, e.g. pattern "0.00" gives "{0:0.00}".
            switch (value.Type)
            {
                case "Date":
                    output = BuildDateFormatClause(node.CustomFormat, false, value.Value);
                    break;
                case "DateTime":
                    output = BuildDateFormatClause(node.CustomFormat, true, value.Value);
                    break;
                default:
                    var format = String.Format("{{0:{0}}}", node.CustomFormat);
                    output = DBHelper.Call(DBFunction.Function(), "fmt")
                        .WithParameters(DBConst.String(format), value.Value);
                    break;
            }
            return new DbEvalResult(output, "String");
        }

        public override DbEvalResult VisitBinaryOperationNode(BinaryOperationNode node)
        {
            var op = node.Operator;
            var left = VisitNode(node.Children[0]);
            var right = VisitNode(node.Children[1]);
            // The checks run in order: number-number, date-number, number-date, date-date, and
            // otherwise the string table. An operator missing from the chosen table throws
            // KeyNotFoundException from the dictionary indexer, e.g. Date * Number or String -
            // String.
            if (IsNumeric(left) && IsNumeric(right))
            {
                // Result type promotes Real over Int64 over Integer: Integer + Int64 gives Int64,
                // and Int64 * Real gives Real.
                var isDouble = left.Type == "Real" || right.Type == "Real";
                var isLong = left.Type == "Int64" || right.Type == "Int64";
                var type = isDouble ? "Real" : isLong ? "Int64" : "Integer";
                return new DbEvalResult(NumberNumberOps[op](left.Value, right.Value), type);
            }
            if (IsDate(left) && IsNumeric(right))
            {
                return new DbEvalResult(DateNumberOps[op](left.Value, right.Value), "Date");
            }
            if (IsNumeric(left) && IsDate(right))
            {
                return new DbEvalResult(NumberDateOps[op](left.Value, right.Value), "Date");
            }
            if (IsDate(left) && IsDate(right))
            {
                // Subtracting two dates gives a day count, tagged Integer.
                return new DbEvalResult(DateDateOps[op](left.Value, right.Value), "Integer");
            }
            return new DbEvalResult(StringOps[op](left.Value, right.Value), "String");
        }

        public override DbEvalResult VisitUnaryNode(UnaryNode unary)
        {
            var operand = VisitNode(unary.Children[0]);

            // Only numeric negation is supported; it is built as 0 - operand and keeps the
            // operand's type.
            if (IsNumeric(operand) && unary.Operator == "-")
            {
                return new DbEvalResult(DBConst.Int32(0).Minus(operand.Value), operand.Type);
            }

            throw new InvalidOperationException(string.Format("Unsupported operation '{0}' on type '{1}'", unary.Operator, operand.Type));
        }


        /// <summary>
        /// Same result as VisitColumnValue, for the ColumnValueNode form of a column reference.
        /// </summary>
        public override DbEvalResult VisitColumnValueNode(ColumnValueNode columnNode)
        {
            var type = GetColumnType(columnNode.ColumnIndex);
            return new DbEvalResult(GetColumnDbField(columnNode.ColumnIndex), type);
        }

        public override DbEvalResult VisitNumberNode(NumberNode numberNode)
        {
            // The type name follows whether the literal had a decimal point, while the constant
            // itself is always built as a double.
            var type = numberNode.HasDecimal ? "Real" : "Integer";
            return new DbEvalResult(DBConst.Double(numberNode.Value), type);
        }

        public override DbEvalResult VisitNestedExpressionNode(NestedExpressionNode node)
        {
            // Parentheses add nothing to the clause; the inner expression's result is returned as
            // is.
            return VisitNode(node.Children[0]);
        }

        private DBClause GetColumnDbField(int columnIndex)
        {
            // Any failure indexing the list, such as a negative index or one past the end,
            // surfaces as IndexOutOfRangeException naming the index and the list size.
            try
            {
                return ColumnFields[columnIndex];
            }
            catch
            {
                throw new IndexOutOfRangeException(string.Format("Column index {0} out of column DBFields range ({1})", columnIndex, ColumnFields.Count));
            }
        }

        /// <summary>
        /// Builds datefmt(format, flag, value), where the flag is 1 when the value is a date-time
        /// and 0 for a plain date.
        /// </summary>
        private static DBFunction BuildDateFormatClause(string customFormat, bool showLocal, DBClause clause)
        {
            return
                DBHelper.Call(DBFunction.Function(), "datefmt")
                    .WithParameters(DBConst.String(customFormat), (showLocal ? DbTrue : DbFalse), clause);
        }

        /// <summary>
        /// Flags are passed as the integers 0 and 1; a new constant is built on each read.
        /// </summary>
        private static DBConst DbFalse
        {
            get { return DBConst.Int32(0); }
        }

        private static DBConst DbTrue
        {
            get { return DBConst.Int32(1); }
        }

        /// <summary>
        /// Folds the items left to right with BinaryOp.Concat, so Concat(a, b, c) gives (a concat
        /// b) concat c. No items returns null, and one item is returned unchanged. The cast to
        /// object makes the null test a reference check rather than any == defined on DBClause.
        /// </summary>
        private static DBClause Concat(params DBClause[] items)
        {
            DBClause result = null;
            foreach (var item in items)
            {
                if ((object)result == null)
                    result = item;
                else
                    result = DBCalc.Calculate(result, BinaryOp.Concat, item);
            }
            return result;
        }

        private static readonly Dictionary<Operation, Func<DBClause, DBClause, DBClause>> NumberNumberOps =
            new Dictionary<Operation, Func<DBClause, DBClause, DBClause>>
            {
                {Operation.Plus, (x, y) => x.Plus(y)},
                {Operation.Minus, (x, y) => x.Minus(y)},
                {Operation.Times, (x, y) => x.Times(y)},
                {Operation.Divide, (x, y) => x.Divide(y)}
            };

        /// <summary>
        /// Date plus or minus a number builds date(date(x), modifier), where the modifier is
        /// concatenated text; with y = 3, Plus produces the modifier "+3 days".
        /// </summary>
        private static readonly
            Dictionary<Operation, Func<DBClause, DBClause, DBClause>> DateNumberOps =
                new Dictionary<Operation, Func<DBClause, DBClause, DBClause>>
                {
                    {
                        Operation.Plus,
                        (x, y) =>
                            DBHelper.Call(DBFunction.Function(), "date")
                                .WithParameters(
                                    DBHelper.Call(DBFunction.Function(), "date").WithParameters(x),
                                    Concat(DBConst.String("+"), y, DBConst.String(" days")))
                    },
                    {
                        Operation.Minus,
                        (x, y) =>
                            DBHelper.Call(DBFunction.Function(), "date")
                                .WithParameters(
                                    DBHelper.Call(DBFunction.Function(), "date").WithParameters(x),
                                    Concat(DBConst.String("-"), y, DBConst.String(" days")))
                    }
                };

        /// <summary>
        /// Only Number + Date is defined; the arguments are swapped so the date goes into date()
        /// and the number into the modifier.
        /// </summary>
        private static readonly
            Dictionary<Operation, Func<DBClause, DBClause, DBClause>> NumberDateOps =
                new Dictionary<Operation, Func<DBClause, DBClause, DBClause>>
                {
                    {
                        Operation.Plus,
                        (x, y) =>
                            DBHelper.Call(DBFunction.Function(), "date")
                                .WithParameters(
                                    DBHelper.Call(DBFunction.Function(), "date").WithParameters(y),
                                    Concat(DBConst.String("+"), x, DBConst.String(" days")))
                    }
                };

        /// <summary>
        /// String "+" is mapped to Concat, so it joins the two values as text.
        /// </summary>
        private static readonly Dictionary<Operation, Func<DBClause, DBClause, DBClause>> StringOps =
            new Dictionary<Operation, Func<DBClause, DBClause, DBClause>>
            {
                {Operation.Plus, (x, y) => Concat(x, y)}
            };

        /// <summary>
        /// Only Minus is defined: each side is passed through date(), converted with julianday, and
        /// the two values subtracted, so two dates three days apart give 3.
        /// </summary>
        private static readonly
            Dictionary<Operation, Func<DBClause, DBClause, DBClause>> DateDateOps =
                new Dictionary<Operation, Func<DBClause, DBClause, DBClause>>
                {
                    {
                        Operation.Minus,
                        (x, y) =>
                        {
                            var leftParam = DBHelper.Call(DBFunction.Function(), "date").WithParameters(x);
                            var rightParam = DBHelper.Call(DBFunction.Function(), "date").WithParameters(y);
                            var leftJul = DBHelper.Call(DBFunction.Function(), "julianday").WithParameters(leftParam);
                            var rightJul = DBHelper.Call(DBFunction.Function(), "julianday").WithParameters(rightParam);
                            return leftJul.Minus(rightJul);
                        }
                    }
                };

        /// <summary>
        /// Function names for FuncCallNode, compared ignoring case; "today" reads nothing from the
        /// node and returns date('now') tagged Date.
        /// </summary>
        private static readonly Dictionary<string, Func<FuncCallNode, DbEvalResult>> Methods =
            new Dictionary<string, Func<FuncCallNode, DbEvalResult>>(StringComparer.InvariantCultureIgnoreCase)
            {
                {
                    "today", func => new DbEvalResult(
                        DBHelper.Call(DBFunction.Function(), "date").WithParameters(DBConst.String("now")), "Date")
                }
            };
    }
}
