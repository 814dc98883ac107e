/*
 * Single entry point for editing a field, described by one parameter object.
 */
namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public interface IInspectorEditField
    {
        void EditField(InspectorEditFieldParameter parameter);
    }
}
