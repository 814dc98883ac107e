/*
 * Full set of actions the virtual column builder view invokes and also uses internally. They cover
 * loading fields and an Atlas formula into a builder, editor text changes, undo and redo,
 * insertion of text, parentheses, fields, functions and nested expressions, variable edits,
 * navigation between nested and parent editors, copy and paste, builder mode changes and syntax
 * checks. Most take a builder or an editor as their target.
 */
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables;
using System.Collections.Generic;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Actions;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations
{
    /// <summary>
    /// Virtual Column Builder Actions.
    /// All actions used by the VirtualColumnBuilder View and also internally.
    /// </summary>
    public interface IVirtualColumnBuilderActions
    {
        void LoadFields(VirtualColumnBuilderController builder, IEnumerable<OutputFieldNode> fields);

        void LoadAtlasFormula(VirtualColumnBuilderController builder, string atlasFormula);

        void ChangeEditorText(FormulaTextEditor editor, string text);

        void Undo();

        void Redo();

        void InsertNestedExpression(FormulaTextEditor editor);

        void InsertTextIntoSelection(FormulaTextEditor editor, string text);

        void InsertSurroundingParenthesis(FormulaTextEditor editor);

        /// <summary>
        /// Unlike the editor-level operation, no editor is passed here, so the implementation
        /// chooses the target editor.
        /// </summary>
        void InsertFieldInSelection(OutputFieldNodeView field);

        void ActivateEditor(FormulaTextEditor editor);

        void ChangeVariableField(ColumnVariable variable, OutputFieldNode field);

        void SetVariableFormat(CustomFormat customFormat, string value);

        void SetOperatorValue(ColumnVariable variable, TextOperator value);

        void EditNestedEditor(EditorVariable editorVariable);

        void NavigateToParentEditor(FormulaTextEditor editor);

        /// <summary>
        /// Copy returns CopyData, which Paste takes back, while PasteText inserts plain text
        /// instead.
        /// </summary>
        CopyData Copy(FormulaTextEditor editor);

        void Paste(FormulaTextEditor editor, CopyData data);

        void PasteText(FormulaTextEditor editor, string text);

        void ChangeBuilderMode(VirtualColumnBuilderController builder, EditorMode value);

        void Initialize(VirtualColumnBuilderController builder);

        void LoadNumericColumn(VirtualColumnBuilderController builder, EditorMode mode, OutputFieldNode numericField);

        void Handle(VirtualColumnBuilderController builder, AppActionBase action);

        IList<OutputFieldNodeView> GetAvailableFields(FormulaTextEditor editor);

        void SetBuilderFormulaModes(VirtualColumnBuilderController builder, CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.FormulaType formulaType,
            bool linkSupported);

        void SetBuilderVirtualColumnModes(VirtualColumnBuilderController builder, bool isManagedColumnSupported);

        void InsertFunctionCommand(FormulaTextEditor editor);

        /// <summary>
        /// The parameter is named rootEditor, so callers pass the top editor of a nested chain.
        /// </summary>
        void CheckEditorSyntax(FormulaTextEditor rootEditor);

        void SurroundEditorTextWithQuotes(FormulaTextEditor editor);
    }
}
