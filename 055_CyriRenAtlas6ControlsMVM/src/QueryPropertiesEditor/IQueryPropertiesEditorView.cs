using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.QueryPropertiesEditor
{
    /// <summary>
    /// Query Properties Editor View
    /// </summary>
    public interface IQueryPropertiesEditorView
    {
        /// <summary>
        /// Query properties being edited in the view.
        /// </summary>
        IQueryProperties Properties { get; }
    }
}
