/*
 * Loads an Atlas formula string either into one text editor under a chosen syntax or into a whole
 * virtual column builder.
 */
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations
{
    /// <summary>
    /// Atlas Formula Operations.
    /// </summary>
    public interface IAtlasFormulaOperations
    {
        void LoadEditorAtlasFormula(FormulaTextEditor editor, string atlasFormula, EditorSyntax syntax);

        void LoadAtlasFormula(VirtualColumnBuilderController builder, string atlasFormula);
    }
}
