/*
 * Base for editors that have no settings of their own: mode changes are ignored and GetError
 * always returns null, so the rank and managed column editors always pass validation.
 */
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
    public abstract class CommonVirtualColumnEditor : IVirtualColumnEditor
    {
        public void OnEditorModeChanged(EditorMode oldMode, EditorMode newMode)
        {
        }

        public string GetError()
        {
            return null;
        }
    }

    public class RankColumnEditor : CommonVirtualColumnEditor
    {
    }

    public class ManagedColumnEditor : CommonVirtualColumnEditor
    {
    }
}
