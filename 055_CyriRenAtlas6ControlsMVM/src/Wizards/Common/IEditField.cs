/*
 * Declares an editing flag shared by wrappers that expose either an output field or a query filter
 * being edited.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.Common
{
    public interface IEditField
    {
        bool IsEditing { get; set; }
    }

    public interface IEditOutputField : IEditField
    {
        Wizards.Query.IOutputField Field { get; }
    }

    public interface IEditFilter : IEditField
    {
        Wizards.Query.NewFilter Filter { get; }
    }
}
