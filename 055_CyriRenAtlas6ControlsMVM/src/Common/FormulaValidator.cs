/*
 * Checks formula text with AtlasFormulaParser, which is set not to raise exceptions, so errors are
 * read from ErrorMessage after parsing. Validate only reports whether parsing succeeded.
 * EvaluateType also runs an EvaluateTypeVisitor over the parse tree with the given column types,
 * and reports failure as an empty result with the message in error.
 */
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonClient.Compiler;
using CyriRen.Atlas6.CommonClient.Compiler.Visitors;
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public static class FormulaValidator
    {
        public static bool Validate(string formula)
        {
            try
            {
                var parser = new AtlasFormulaParser { IsRaiseException = false };
                parser.Parse(formula);
                // True only when the parser left ErrorMessage null or empty. Any exception thrown
                // anyway gives false.
                return string.IsNullOrEmpty(parser.ErrorMessage);
            }
            catch (Exception)
            {
                return false;
            }
           
        }

        public static string EvaluateType(string formula, List<string> columnTypes, out string error)
        {            
            try
            {
                // Set first, so a successful evaluation returns with an empty error.
                error = "";
                var parser = new AtlasFormulaParser();
                parser.IsRaiseException = false;
                var tree = parser.Parse(formula);
                if (string.IsNullOrEmpty(parser.ErrorMessage))
                {
                    var evaluateTypeVisitor = new EvaluateTypeVisitor();
                    evaluateTypeVisitor.ColumnTypes = columnTypes;
                    return evaluateTypeVisitor.VisitNode(tree);
                }
                else
                {
                    error = parser.ErrorMessage;
                    
                    return string.Empty;
                }
                
            }
            catch (Exception ex)
            {
                // Exceptions from parsing or from the visitor are reported through error and an
                // empty type string.
                error = ex.Message;
                return string.Empty;
            }
        }
    }
}
