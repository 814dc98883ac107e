/*
 * Wraps AtlasFormulaParser behind four entry points, one per editor syntax, each returning the
 * tree together with the parser's error message. Each call builds a fresh parser with
 * IsRaiseException false, so no ErrorMessage from one parse is read by another.
 */
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonClient.Compiler;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations
{
    public class FormulaParser
    {
        public class ParseResult
        {
            public AstNode Node { get; }
            public string Error { get; }
            /// <summary>
            /// A null tree counts as an error even when the message is blank, so Success needs both
            /// a tree and no message.
            /// </summary>
            public bool HasError => !string.IsNullOrWhiteSpace(Error) || Node == null; 
            public bool Success => !HasError;

            public ParseResult(AstNode node, string error)
            {
                Node = node;
                Error = error;
            }
        }

        private AtlasFormulaParser GetParser()
        {
            return new AtlasFormulaParser
            {
                IsRaiseException = false
            };
        }

        public ParseResult ParseRaw(string formula)
        {
            AtlasFormulaParser parser = GetParser();

            return new ParseResult(parser.Parse(formula), parser.ErrorMessage);
        }

        public ParseResult ParseValue(string formula)
        {
            AtlasFormulaParser parser = GetParser();

            return new ParseResult(parser.ParseValueFormula(formula), parser.ErrorMessage);
        }

        public ParseResult ParseInnerText(string formula)
        {
            AtlasFormulaParser parser = GetParser();

            return new ParseResult(parser.ParseInnerFormat(formula, 0), parser.ErrorMessage);
        }

        public ParseResult ParseNestedValue(string formula)
        {
            AtlasFormulaParser parser = GetParser();

            return new ParseResult(parser.ParseNestedExpression(formula, 0), parser.ErrorMessage);
        }
    }
}
