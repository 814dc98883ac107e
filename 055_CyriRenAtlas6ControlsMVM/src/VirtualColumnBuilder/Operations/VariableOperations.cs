/*
 * Changes column variables in response to edits of their field, format or operator, and creates
 * variables from parsed formula tokens. Each change is applied to the variable and then
 * invalidates the formula of the editor that owns it through the text editor operations.
 * CreateVariable turns a token into either an editor variable wrapping a new nested editor loaded
 * from the token's nested expression, or a column variable bound to a field looked up by column
 * index. The token's format is applied to either kind.
 */
using System;
using CyriRen.Atlas6.CommonClient.Compiler;
using CyriRen.Atlas6.CommonClient.Lexer;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.EditorContext;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Visitor;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations
{
    public class VariableOperations : IVariableOperations
    {
        public VariableOperations(IFactory factory, IFormulaTextEditorOperations textEditorOperations)
        {
            Factory = factory;
            TextEditorOperations = textEditorOperations;
        }
        private IFactory Factory { get;}
        private IFormulaTextEditorOperations TextEditorOperations { get;}

        public void ChangeVariableField(ColumnVariable variable, OutputFieldNode field)
        {
            var navigationHost = variable.Editor.Navigation.Host;
            // The index comes from the host, so the variable's field and column index are set
            // together and stay consistent.
            var columnIndex = navigationHost.GetFieldIndex(field);
            variable.SetField(field, columnIndex);
            // After a field change, the editor that is invalidated is the one that owns the variable.
            var editor = variable.Editor;
            InvalidateAtlasFormula(editor);
        }

        public void SetVariableFormat(CustomFormat customFormat, string customFormatText)
        {
            // The variable is read from the format before the new format text is set; its editor
            // is the one invalidated.
            var variable = customFormat.Variable;
            customFormat.SetFormat(customFormatText);
            InvalidateAtlasFormula(variable.Editor);
        }

        /// <summary>
        /// Same pattern as the field and format changes: update the variable, then invalidate its
        /// owning editor.
        /// </summary>
        public void SetOperatorValue(ColumnVariable variable, TextOperator newOperator)
        {
            variable.SetOperator(newOperator);
            var editor = variable.Editor;
            InvalidateAtlasFormula(editor);
        }

        private void InvalidateAtlasFormula(FormulaTextEditor editor)
        {
            TextEditorOperations.InvalidateAtlasFormula(editor);
        }

        public Variable CreateVariable(FormulaTextEditor editor, VisitorToken token, string text, IAtlasFormulaOperations atlasFormulaOperations)
        {
            var navigationHost = editor.Navigation.Host;
            Variable variable = null;
            // Tokens without a format get an empty format, which is still applied at the end so
            // every returned variable has its formatting set.
            string formatText = token.HasFormat ? token.GetFormatText(text) : "";
            // A nested token's expression is loaded into a new nested editor with
            // NestedValueFormula syntax, and the returned variable wraps that editor.
            if (token.IsNested)
            {
                var nestedExpression = token.GetNestedExpression(text);
                var nestedEditor = Factory.CreateEditor(editor.Navigation, editor, EditorSyntax.NestedValueFormula);
                atlasFormulaOperations.LoadEditorAtlasFormula(nestedEditor, nestedExpression, EditorSyntax.NestedValueFormula);
                variable = Factory.CreateEditorVariable(editor, nestedEditor);
            }
            else
            {
                ColumnVariableType variableType;
                TextOperator textOperator;
                int columnIndex;
                // Variable tokens take their operator and column index from the token's variable
                // node; column tokens always use Value.
                if (token.IsVariable)
                {
                    variableType = ColumnVariableType.Variable;
                    ColumnVariableNode node = token.Variable;
                    // The "@" operator maps to Label, and every other variable operator maps to
                    // Value.
                    textOperator = node.Op == "@" ? TextOperator.Label : TextOperator.Value;
                    columnIndex = node.ColumnIndex;
                }
                else if (token.IsColumn)
                {
                    variableType = ColumnVariableType.Column;
                    textOperator = TextOperator.Value;
                    columnIndex = token.Column.ColumnIndex;
                }
                else
                {
                    // Only nested, variable and column tokens are handled; any other token throws
                    // before a variable is made.
                    throw new Exception("Unsupported token type");
                }
                // Variable and column tokens both resolve their field through the host by column
                // index, and the same index is stored on the created variable.
                var field = navigationHost.GetField(columnIndex);
                var columnVariable = Factory.CreateColumnVariable(editor, field, columnIndex);
                columnVariable.Operator = textOperator;
                columnVariable.VariableType = variableType;
                variable = columnVariable;
            }
            variable.Formatting.SetFormat(formatText);
            return variable;
        }
    }
}
