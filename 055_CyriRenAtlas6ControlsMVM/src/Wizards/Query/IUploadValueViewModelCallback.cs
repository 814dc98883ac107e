/*
 * Enumerates where an upload value comes from, and declares a callback that returns a value's
 * index.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public enum UploadValueType
    {
        Value,
        Incremental,
        MultiColumns,
        ParentField,
        ChildField,
        
        ReferenceField
    }

    public interface IUploadValueViewModelCallback
    {
        int GetIndex(UploadValueViewModel value);
    }
}
