/*
 * Declares what a field node can ask of its host: the application state, Atlas, and add, remove,
 * browse-main-table and edit-properties actions for a FieldNode.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.Common
{
    public interface IFieldNodeCallback
    {
        ApplicationState State { get; }
        IAtlasController Atlas { get; }

        void OnAddField(FieldNode fieldNode);
        void OnRemoveField(FieldNode fieldNode);
        void OnBrowseMainTable(FieldNode fieldNode);        
        void OnEditProperties(FieldNode fieldNode);
    }
}
