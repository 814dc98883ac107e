using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Operations
{
    /// <summary>
    /// Virtual Column Operations: Actions at the top Virtual Column Level.
    /// </summary>
    public interface IVirtualColumnOperations
    {
        /// <summary>
        /// Changes the builder mode at the top virtual column level.
        /// </summary>
        void ChangeBuilderMode(VirtualColumnBuilderController builder, EditorMode value);
    }
}
