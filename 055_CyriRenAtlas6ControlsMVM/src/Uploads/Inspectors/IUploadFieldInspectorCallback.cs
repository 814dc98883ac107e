namespace CyriRen.Atlas6.Controls.MVM.Uploads.Inspectors
{
    /// <summary>
    /// The upload inspector that the upload field editors report back to.
    /// </summary>
    public interface IUploadFieldInspectorCallback
    {
    }
}
