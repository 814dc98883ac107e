/*
 * Declares forward and backward stepping for the field properties editor.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor
{
    public interface IFieldPropertiesEditorNavigation
    {
        void Next();
        void Back();
    }
}
