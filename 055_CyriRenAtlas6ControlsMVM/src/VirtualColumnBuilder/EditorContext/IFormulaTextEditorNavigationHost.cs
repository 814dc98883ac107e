/*
 * Host of formula text editor navigation: it lists available fields, maps between fields and
 * column indexes, tracks the focused editor, and invalidates the Atlas formula. GetField and
 * GetFieldIndex convert in opposite directions.
 */
using System.Collections.ObjectModel;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.EditorContext
{
    /// <summary>
    /// FormulaTextEditor Navigation Host
    /// </summary>
    public interface IFormulaTextEditorNavigationHost
    {
        ObservableCollection<OutputFieldNodeView> AvailableFields { get; }

        OutputFieldNode GetField(int columnIndex);

        int GetFieldIndex(OutputFieldNode field);

        FormulaTextEditor FocusedEditor { get; set; }

        void InvalidateAtlasFormula();
    }
}
