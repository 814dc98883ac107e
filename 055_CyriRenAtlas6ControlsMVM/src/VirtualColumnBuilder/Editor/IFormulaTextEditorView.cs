/*
 * Lets the formula text editor read the current selection as a SelectionRange and set it back.
 */
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Selection;
using System.ComponentModel;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor
{
    /// <summary>
    /// Formula Text Editor View.
    /// </summary>
    public interface IFormulaTextEditorView
    {
        SelectionRange GetSelectionRange();

        void SetSelection(SelectionRange range);
    }
}
