/*
 * Kinds of new upload: append, update, find and replace, journal, batch.
 */
namespace CyriRen.Atlas6.Controls.MVM.Uploads.NewOptions
{
    public enum NewUploadType
    {
        Append,
        Update,
        FindReplace,
        Journal,
        Batch
    }
}
