/*
 * Splits field editing into two contracts: one lets an EditFieldNode browse its table, with
 * CanBrowseFieldTable as the matching query, and the other adds or removes a NewField.
 */
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.DataField
{
    public interface IEditFieldNodeCallback
    {
        void OnBrowseFieldTable(EditFieldNode fieldNode);
        bool CanBrowseFieldTable(EditFieldNode fieldNode);
    }

    public interface IEditFieldNodeOperations
    {
        void OnRemoveField(NewField field);
        void OnAddField(NewField info);
    }
}
