/*
 * Reads an editor's data and rebuilds variables from saved data, recursing into nested editors.
 * LoadEditorVariables adds one variable per saved entry, in saved order, which keeps each [[n]]
 * marker in the saved text paired with its entry. Column entries resolve their field by index
 * through the editor's host. Editor entries get a new nested editor filled from their own saved
 * data.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.DataModels;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.EditorContext;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Variables;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations
{
    public class DataOperations : IDataOperations
    {
        public DataOperations(IFactory factory)
        {
            Factory = factory;
        }

        private IFactory Factory { get; set; }

        public EditorControllerData GetEditorData(FormulaTextEditor editor)
        {
            return editor.GetData();
        }

        /// <summary>
        /// Variables are added to the existing list rather than replacing it; entries that are
        /// neither column nor editor data are skipped.
        /// </summary>
        public void LoadEditorVariables(FormulaTextEditor editor, EditorControllerData editorData)
        {
            List<VariableData> variables = editorData.Variables;

            foreach (VariableData variableData in variables)
            {
                var columnVariableData = variableData as ColumnVariableData;
                var editorVariableData = variableData as EditorVariableData;

                if (columnVariableData != null)
                {
                    ColumnVariable columnVariable = LoadColumnVariableData(editor, columnVariableData); ;
                    editor.Variables.Add(columnVariable);
                }
                else if (editorVariableData != null)
                {
                    EditorVariable editorVariable = LoadEditorVariableData(editor, editorVariableData);
                    editor.Variables.Add(editorVariable);
                }
            }
        }

        private EditorVariable LoadEditorVariableData(FormulaTextEditor editor, EditorVariableData editorVariableData)
        {
            FormulaTextEditorNavigation navigation = editor.Navigation;

            EditorControllerData editorData = editorVariableData.Editor;

            // The nested editor shares the parent's navigation and takes the saved syntax; its own
            // variables are loaded before its text is set.
            var nestedEditor = Factory.CreateEditor(navigation, editor, editorVariableData.Editor.Syntax);
            LoadEditorVariables(nestedEditor, editorData);

            nestedEditor.SetText(editorData.Text, false);

            EditorVariable editorVariable = Factory.CreateEditorVariable(editor, nestedEditor);

            editorVariable.Formatting.Load(editorVariableData.Formatting);

            return editorVariable;
        }

        private ColumnVariable LoadColumnVariableData(FormulaTextEditor editor, ColumnVariableData columnVariableData)
        {
            int columnIndex = columnVariableData.ColumnIndex;
            // The field is looked up by the saved column index, and both the field and the index
            // feed the new variable and its Load call.
            OutputFieldNode field = editor.Navigation.Host.GetField(columnIndex);
            ColumnVariable columnVariable = Factory.CreateColumnVariable(editor, field, columnIndex);
            columnVariable.Load(columnVariableData, field, columnIndex);
            columnVariable.Formatting.Load(columnVariableData.Formatting);
            return columnVariable;
        }
    }
}
