/*
 * Copies the selected part of a formula editor together with its variables, and pastes it into an
 * editor of the same syntax. On paste the [[n]] markers are renumbered so they point at the newly
 * added variables.
 */
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.DataModels;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Selection;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations
{
    public class CopyPasteOperations
    {
        public CopyPasteOperations(IDataOperations dataOperations, IFormulaTextEditorOperations textEditorOperations)
        {
            DataOperations = dataOperations;
            TextEditorOperations = textEditorOperations;
        }

        private IDataOperations DataOperations { get; }
        private IFormulaTextEditorOperations TextEditorOperations { get; }

        /// <summary>
        /// The copied data holds every variable of the editor but only the selected text, so
        /// markers keep their original indices.
        /// </summary>
        public CopyData Copy(FormulaTextEditor editor)
        {
            SelectionRange selection = editor.View.GetSelectionRange();
            string text = SelectionText.Create(editor.Text, selection).Text;

            EditorControllerData editorData = DataOperations.GetEditorData(editor);

            editorData.Text = text;

            return new CopyData(editorData)
            {
                Data = editorData
            };
        }

        public void Paste(FormulaTextEditor editor, CopyData data)
        {
            EditorControllerData copiedEditorData = data.Data;
            
            // Pasting across syntaxes returns without any change.
            if (copiedEditorData.Syntax != editor.Syntax)
                return;

            // Copied variables are appended after the existing ones, so each marker shifts by the
            // old count: with 3 variables present, [[0]]+[[1]] becomes [[3]]+[[4]].
            int variableIndexOffset = editor.Variables.Count;
            DataOperations.LoadEditorVariables(editor, copiedEditorData);
            string text = EditorFormula.Replace(copiedEditorData.Text, match => $"[[{match.VariableIndex + variableIndexOffset}]]");

            SelectionText selectedText = SelectionText.Create(editor.Text, editor.View.GetSelectionRange());
            string finalText = selectedText.Prefix + text + selectedText.Postfix;
            TextEditorOperations.SetTextAndOptimizeVariables(editor, finalText);

            // The caret goes to the end of the pasted text, measured in finalText: prefix ab,
            // pasted [[3]] and postfix cd give position 7.
            int selectionStart = finalText.Length - selectedText.Postfix.Length;
            editor.View.SetSelection(new SelectionRange(selectionStart, selectionStart));
        }

        public void PasteText(FormulaTextEditor editor, string text)
        {
            TextEditorOperations.InsertTextIntoSelection(editor, text);
        }
    }
}
