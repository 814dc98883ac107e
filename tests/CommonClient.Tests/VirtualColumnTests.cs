/*
 * Parses virtual-column formulas with AtlasFormulaParser and evaluates them with ValueEvaluator
 * over two fixed rows. Columns [C0] to [C3] take their names from Labels and their types from
 * Types. The tests also check the inferred result type and the parser's error messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.CommonClient.Compiler;
using CyriRen.Atlas6.CommonClient.Compiler.Visitors;
using Xunit;

namespace CyriRen.Atlas6.CommonClient.Tests
{
    public class VirtualColumnTests
    {
        private static readonly List<string> Labels = new List<string> { "Account", "Amount", "Quantity", "Posted" };
        private static readonly List<string> Types = new List<string> { "String", "Real", "Integer", "Date" };
        private static readonly List<List<object>> Rows = new List<List<object>>
        {
            new List<object> { "c-001", 120.5m, 3, new DateTime(2024, 3, 10) },
            new List<object> { "c-002", 80m, 2, new DateTime(2024, 2, 29) }
        };

        /// <summary>
        /// One parsed node and one evaluator serve all rows; only ColumnValues changes between
        /// rows. Rows are therefore evaluated one at a time, in list order.
        /// </summary>
        private static List<object> Evaluate(string formula)
        {
            var node = new AtlasFormulaParser().Parse(formula);
            var evaluator = new ValueEvaluator { ColumnLabels = Labels, ColumnTypes = Types, IsTreatDateAsUtc = false };
            return Rows.Select(row =>
            {
                evaluator.ColumnValues = row;
                return evaluator.VisitNode(node).Value;
            }).ToList();
        }

        [Fact]
        public void ValueFormulaIsEvaluatedForEachRow()
        {
            // Worked through: row one gives 120.5*3 = 361.5, which is over 300, so the result is
            // upper("c-001") plus the month of 10 March plus one day, giving "C-001 3". Row two
            // gives 80*2 = 160, so the result is "small".
            const string formula = "if([C1] * [C2] > 300, upper([C0]) + \" \" + month([C3] + 1), \"small\")";

            Assert.Equal("String", new EvaluateTypeVisitor { ColumnTypes = Types }.VisitNode(new AtlasFormulaParser().Parse(formula)));
            Assert.Equal(new object[] { "C-001 3", "small" }, Evaluate(formula));
        }

        [Fact]
        public void TextFormulaFillsLabelsValuesAndFormattedExpressions()
        {
            // @[C0] gives the label and %[C0] gives the value. %(...) evaluates an expression,
            // with an optional {format}: for row one, 120.5*3 formatted with 0.00 gives 361.50,
            // and -[C2] gives -3.
            Assert.Equal(new object[] { "Account c-001: 361.50 (-3)%%%c-001", "Account c-002: 160.00 (-2)%%%c-002" },
                Evaluate("'@[C0] %[C0]: %([C1]*[C2]){0.00} (%(-[C2]))%%%[C0]'"));
        }

        [Fact]
        public void SyntaxErrorIsReportedWithItsPosition()
        {
            // With IsRaiseException false, Parse returns null and puts the message in ErrorMessage
            // instead of throwing.
            var parser = new AtlasFormulaParser { IsRaiseException = false };

            Assert.Null(parser.Parse("[C1] * (2 +"));
            Assert.Equal("Unexpected end of formula", parser.ErrorMessage);
            Assert.Null(parser.Parse("'total %([C1] * ) done'"));
            // The position is one-based and counts the opening quote: the ')' is the seventeenth
            // character of 'total %([C1] * ) done'.
            Assert.Equal("Unexpected ')' at position 17", parser.ErrorMessage);
        }
    }
}
