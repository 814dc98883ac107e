/*
 * Shared base for style inspectors. It fixes the inspector tab to Style and passes the controller
 * and callback to the edit-field base.
 */
namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Style
{
    public abstract class StyleInspectorBaseViewModel: InspectorEditFieldsViewModelBase, IQueryStyleInspector
    {
        protected StyleInspectorBaseViewModel(IAtlasController atlas, IInspectorEditField editFieldCallback) : base(atlas, editFieldCallback, InspectorTab.Style)
        {
        }
    }
}
