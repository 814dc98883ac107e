using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.CommonClient.Compiler;
using CyriRen.Atlas6.CommonClient.Compiler.Visitors;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Visitor;
using Xunit;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// A calculated column's formula as the column editor reads it (AtlasFormulaOperations: the
    /// builder's parser and visitor cut it into the editor's field and nested-expression variables)
    /// and as a row's value is computed from it. The editor's own view models (ColumnVariable,
    /// EditorVariable, VirtualColumnBuilderController) have System.Windows.Visibility members, which
    /// Mono can't load, so they are not run here.
    /// </summary>
    public class VirtualColumnTests
    {
        [Fact]
        public void AColumnFormulaSplitsIntoTheEditorsVariablesAndIsComputedPerRow()
        {
            const string text = "%[C0]{0.00} x %([C1]*2) for @[C0]";

            FormulaParser.ParseResult parsed = new FormulaParser().ParseInnerText(text);
            var visitor = new Visitor();
            visitor.Visit(parsed.Node);

            Assert.True(parsed.Success);
            Assert.Equal(new[] { "%[C0]{0.00}", "%([C1]*2)", "@[C0]" }, visitor.Tokens.Select(t => t.FullRange.GetText(text)));
            Assert.Equal("0.00", visitor.Tokens[0].GetFormatText(text));
            Assert.Equal("[C1]*2", visitor.Tokens[1].GetNestedExpression(text));
            Assert.True(visitor.Tokens[2].IsVariable);

            var evaluator = new ValueEvaluator
            {
                ColumnLabels = new List<string> { "Amount", "Quantity" },
                ColumnTypes = new List<string> { "Real", "Integer" },
                ColumnValues = new List<object> { 12.5m, 3L }
            };
            Assert.Equal("12.50 x 6 for Amount", evaluator.VisitNode(new AtlasFormulaParser().Parse("'" + text + "'")).Value);
        }
    }
}
