/*
 * Moves editor data both ways: GetEditorData reads EditorControllerData from an editor, and
 * LoadEditorVariables applies such data to an editor's variables.
 */
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.DataModels;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations
{
    /// <summary>
    /// Data Operations.
    /// </summary>
    public interface IDataOperations
    {
        EditorControllerData GetEditorData(FormulaTextEditor editor);

        void LoadEditorVariables(FormulaTextEditor editor, EditorControllerData editorData);
    }
}
