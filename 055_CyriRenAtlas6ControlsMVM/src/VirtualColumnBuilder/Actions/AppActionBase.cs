/*
 * Defines the actions the builder can receive. Each concrete class carries only the data its own
 * action needs, and a receiver that gets an AppActionBase turns it back into the concrete type
 * with Cast. InitializeAction carries no data, so its type alone is the message.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Selection;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Actions
{
    /// <summary>
    /// An action sent to the builder through IVirtualColumnBuilderActions.Handle.
    /// </summary>
    public abstract class AppActionBase
    {
        /// <summary>
        /// A plain cast with no check of its own, so it throws InvalidCastException when the action
        /// is not a T.
        /// </summary>
        public T Cast<T>() where T : AppActionBase
        {
            return (T)this;
        }
    }

    public class InitializeAction : AppActionBase
    {
    }

    public class ChangeEditorModeAction : AppActionBase
    {
        public EditorMode Mode { get; set; }
    }

    public class ChangeTextAction : AppActionBase
    {
        public string EditorId { get; set; }

        public string Text { get; set; }
    }

    public class LoadAtlasFormulaAction : AppActionBase
    {
        public string Formula { get; set; }
    }

    public class LoadFieldsAction : AppActionBase
    {
        public IEnumerable<OutputFieldNode> Fields { get; set; }
    }

    public class AddFieldAction : AppActionBase
    {
        public string EditorId { get; set; }

        public SelectionText SelectionText { get; set; }

        public int ColumnIndex { get; set; }
    }
}
