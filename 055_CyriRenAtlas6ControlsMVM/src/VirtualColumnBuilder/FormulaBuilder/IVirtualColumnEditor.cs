/*
 * Notifies a virtual column editor of mode changes and asks it for error text.
 */
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
    public interface IVirtualColumnEditor
    {
         void OnEditorModeChanged(EditorMode oldMode, EditorMode newMode);

         string GetError();
    }
}
