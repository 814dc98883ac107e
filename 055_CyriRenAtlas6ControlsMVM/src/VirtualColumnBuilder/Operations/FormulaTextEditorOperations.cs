/*
 * Implements the editing commands of the formula builder's text editors: setting text, moving
 * focus between an editor and its nested editors, and inserting text, parentheses, field variables
 * or nested expressions at the current selection. Each insertion splits the text at the selection
 * into prefix, selected text and postfix, and rebuilds it with new content in the middle. The
 * result goes through SetTextAndOptimizeVariables, which renumbers variable placeholders, sets the
 * text, invalidates the formula on the editor and its host, and checks syntax. The caret is then
 * placed after the inserted content, counted back from the end of the new text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.CommonClient.Compiler;
using CyriRen.Atlas6.CommonClient.Lexer;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Selection;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations
{
    public class FormulaTextEditorOperations : IFormulaTextEditorOperations
    {
        public FormulaTextEditorOperations(IFactory factory)
        {
            Factory = factory;
        }

        private IFactory Factory { get; set; }

        /// <summary>
        /// Invalidation runs after the text is set, so the editor's and the host's formulas are
        /// rebuilt from the new text; the syntax check is optional and runs last.
        /// </summary>
        public void SetEditorText(FormulaTextEditor editor, string text, bool isCheckSyntax)
        {
            editor.SetText(text, true);
            InvalidateAtlasFormula(editor);
            if (isCheckSyntax)
            {
                AtlasFormulaOperations.EvaluateEditorErrors(editor);
            }
        }

        public void SetEditorSyntax(FormulaTextEditor editor, EditorSyntax syntax)
        {
            editor.Syntax = syntax;
        }

        /// <summary>
        /// Makes the editor both the navigation's active editor and the host's focused editor;
        /// ActivateEditor below sets only the focus and leaves the active editor unchanged.
        /// </summary>
        public void SetActiveEditor(FormulaTextEditor editor)
        {
            editor.Navigation.ActiveEditor = editor;
            editor.Navigation.Host.FocusedEditor = editor;
        }

        public void NavigateToParentEditor(FormulaTextEditor editor)
        {
            // Does nothing when the editor is null or has no parent, so focus stays where it is on
            // the top-level editor.
            if (editor?.ParentEditor != null)
                SetActiveEditor(editor.ParentEditor);
        }

        public void ActivateEditor(FormulaTextEditor editor)
        {
            editor.Navigation.Host.FocusedEditor = editor;
        }

        /// <summary>
        /// Both levels are cleared; clearing only the editor would leave the host's formula as it
        /// was.
        /// </summary>
        public void InvalidateAtlasFormula(FormulaTextEditor editor)
        {
            editor.InvalidateAtlasFormula();
            editor.Navigation.Host.InvalidateAtlasFormula();
        }

        public void EditNestedEditor(EditorVariable editorVariable)
        {
            var nestedEditor = editorVariable.NestedEditor;
            SetActiveEditor(nestedEditor);
        }

        /// <summary>
        /// Rebuilds the variable list in the order placeholders appear in the text. Each match
        /// looks up the old variable by its index and adds it to a fresh list, and the placeholder
        /// is replaced by what AddVariable returns for that list. Variables no placeholder refers
        /// to are not carried over. For example, if the text refers to old indexes 3 then 1, they
        /// become the first and second entries of the new list.
        /// </summary>
        public void SetTextAndOptimizeVariables(FormulaTextEditor editor, string editorText)
        {
            var variables = editor.Variables;
            var orderedVariables = new List<Variable>();
            var processedText = EditorFormula.Replace(editorText,
                match => {
                    var variableIndex = match.VariableIndex;
                    var variable = variables[variableIndex];
                    return Variable.AddVariable(orderedVariables, variable);
                });
            // The new list is set before the text, since the rewritten placeholders index into it
            // and SetEditorText checks syntax.
            editor.SetVariables(orderedVariables);
            SetEditorText(editor, processedText, true);
        }

        public void InsertSurroundingParenthesis(FormulaTextEditor editor)
        {
            var selectionRange = editor.View.GetSelectionRange();
            var selectionText = SelectionText.Create(editor.Text, selectionRange);
            var selectionTextText = selectionText.Text;

            // This holds the postfix length; subtracting it from the new text length puts the
            // caret just before the postfix. Example: prefix "a+", selection "b", postfix "*c"
            // gives "a+(b)*c", length 7, minus 2, so the caret sits at 5, right after ")".
            var prefixLength = selectionText.Postfix.Length;
            var insertedText = $"{selectionText.Prefix}({selectionTextText}){selectionText.Postfix}";
            SetTextAndOptimizeVariables(editor, insertedText);
            var offset = editor.Text.Length - prefixLength;
            editor.View.SetSelection(new SelectionRange(offset, offset));
        }

        public void InsertTextIntoSelection(FormulaTextEditor editor, string text)
        {
            var selectionRange = editor.View.GetSelectionRange();
            var selectionText = SelectionText.Create(editor.Text, selectionRange);
            var prefixLength = selectionText.Postfix.Length;
            // The selected text is dropped and replaced by the given text; the caret goes right
            // after it, as in InsertSurroundingParenthesis.
            var insertedText = $"{selectionText.Prefix}{text}{selectionText.Postfix}";
            SetTextAndOptimizeVariables(editor, insertedText);
            var offset = editor.Text.Length - prefixLength;
            editor.View.SetSelection(new SelectionRange(offset, offset));
        }

        /// <summary>
        /// Inserts into the host's focused editor, and the field's position in AvailableFields
        /// becomes the column index of the new variable. A null host returns without any change.
        /// </summary>
        public void InsertFieldInSelection(FormulaEditorBase editor, OutputFieldNodeView field)
        {
            if (editor is null)
                return;
            var textEditor = editor.FocusedEditor;
            var selectionRange = textEditor.View.GetSelectionRange();
            var index = editor.AvailableFields.IndexOf(field);
            var selectionText = SelectionText.Create(textEditor.Text, selectionRange);
            var offset = InsertFieldAtEditorSelection(editor, textEditor, selectionText, index);
            textEditor.View.SetSelection(new SelectionRange(offset, offset));
        }

        /// <summary>
        /// Returns the caret offset instead of setting it, so callers decide whether to move the
        /// selection; InsertNestedExpression calls this on a new nested editor with an empty
        /// selection and ignores the result.
        /// </summary>
        public int InsertFieldAtEditorSelection(FormulaEditorBase editor, FormulaTextEditor textEditor, SelectionText selectionText, int columnIndex)
        {
            var prefixLength = selectionText.Postfix.Length;
            ColumnVariableType variableType;
            // Inner text format editors get a Variable reference and every formula syntax gets a
            // Column reference; an unlisted syntax throws before anything is changed.
            switch (textEditor.Syntax)
            {
                case EditorSyntax.InnerTextFormat:
                    variableType = ColumnVariableType.Variable;
                    break;
                case EditorSyntax.ValueFormula:
                    variableType = ColumnVariableType.Column;
                    break;
                case EditorSyntax.NestedValueFormula:
                    variableType = ColumnVariableType.Column;
                    break;
                case EditorSyntax.RawFormula:
                    variableType = ColumnVariableType.Column;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            var field = editor.AvailableFields[columnIndex].Field;
            var variable = Factory.CreateColumnVariable(textEditor, field, columnIndex);
            variable.ColumnIndex = columnIndex;
            variable.VariableType = variableType;
            variable.Operator = TextOperator.Value;
            // The variable is appended to the editor's current list to get a placeholder; the
            // rewrite that follows renumbers it together with the others.
            var variablePlaceHolder = Variable.AddVariable(textEditor.Variables, variable);
            var insertedText = $"{selectionText.Prefix}{variablePlaceHolder}{selectionText.Postfix}";
            SetTextAndOptimizeVariables(textEditor, insertedText);
            return textEditor.Text.Length - prefixLength;
        }

        /// <summary>
        /// Builds a nested editor, seeds its text, wraps it in an editor variable whose placeholder
        /// replaces the selection, and then moves editing into the nested editor.
        /// </summary>
        public void InsertNestedExpression(FormulaTextEditor editor)
        {
            var selectionRange = editor.View.GetSelectionRange();
            var selectionText = SelectionText.Create(editor.Text, selectionRange);
            var prefixLength = selectionText.Postfix.Length;
            var nestedEditor = Factory.CreateEditor(editor.Navigation, editor, EditorSyntax.NestedValueFormula);
            // Seeding with a field needs the host to be a FormulaEditorBase, because the field
            // index and insertion go through it; otherwise the nested editor gets "0".
            var editorNavigationHost = editor.Navigation.Host as FormulaEditorBase;
            OutputFieldNode field = null;
            if (editorNavigationHost != null)
                field = nestedEditor.Fields.FirstOrDefault();
            if (field != null)
            {
                var columnIndex = editorNavigationHost.GetFieldIndex(field);
                if (columnIndex > 0)
                    InsertFieldAtEditorSelection(editorNavigationHost, nestedEditor, new SelectionText("", "", ""), columnIndex);
                else
                    nestedEditor.SetText("0", false);
            }
            else
            {
                nestedEditor.SetText("0", false);
            }

            var variable = Factory.CreateEditorVariable(editor, nestedEditor);
            var variablePlaceHolder = Variable.AddVariable(editor.Variables, variable);
            var insertedText = $"{selectionText.Prefix}{variablePlaceHolder}{selectionText.Postfix}";
            SetTextAndOptimizeVariables(editor, insertedText);

            // The caret is set in the parent before focus moves, so returning to the parent finds
            // it after the new placeholder.
            var offset = editor.Text.Length - prefixLength;
            editor.View.SetSelection(new SelectionRange(offset, offset));

            // The nested editor is activated only once the parent text holds its placeholder, and
            // its errors are evaluated last, against the text it was seeded with.
            EditNestedEditor(variable);
            AtlasFormulaOperations.EvaluateEditorErrors(nestedEditor);
        }
    }
}
