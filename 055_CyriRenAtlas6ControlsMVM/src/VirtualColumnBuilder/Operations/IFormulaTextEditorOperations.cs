/*
 * Editor-level operations on formula text editors: setting text and syntax, moving between nested
 * and parent editors, invalidating the formula, and inserting text, parentheses, fields and nested
 * expressions. Field insertion takes a FormulaEditorBase, while the other operations take a
 * FormulaTextEditor or an editor variable.
 */
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Selection;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations
{
    /// <summary>
    /// Formula Text Editor Operations: Handles actions at the Editor Level.
    /// </summary>
    public interface IFormulaTextEditorOperations
    {
        /// <summary>
        /// Syntax checking is on unless isCheckSyntax is passed as false.
        /// </summary>
        void SetEditorText(FormulaTextEditor editor, string text, bool isCheckSyntax = true);

        void SetEditorSyntax(FormulaTextEditor editor, EditorSyntax syntax);

        void SetActiveEditor(FormulaTextEditor editor);

        void NavigateToParentEditor(FormulaTextEditor editor);

        void ActivateEditor(FormulaTextEditor editor);

        void InvalidateAtlasFormula(FormulaTextEditor editor);

        void EditNestedEditor(EditorVariable editorVariable);

        void SetTextAndOptimizeVariables(FormulaTextEditor editor, string editorText);

        void InsertSurroundingParenthesis(FormulaTextEditor editor);

        void InsertTextIntoSelection(FormulaTextEditor editor, string text);

        void InsertFieldInSelection(FormulaEditorBase editor, OutputFieldNodeView field);

        /// <summary>
        /// Unlike InsertFieldInSelection, this takes both a base editor and a text editor plus a
        /// selection text and column index, and returns an int.
        /// </summary>
        int InsertFieldAtEditorSelection(FormulaEditorBase editor, FormulaTextEditor textEditor, SelectionText selectionText, int columnIndex);


        void InsertNestedExpression(FormulaTextEditor editor);
    }
}
