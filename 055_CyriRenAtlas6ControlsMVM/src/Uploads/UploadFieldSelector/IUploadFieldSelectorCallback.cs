/*
 * Host services for the upload field selector: controller, popups, and a flag for snippet support.
 */
namespace CyriRen.Atlas6.Controls.MVM.Uploads.UploadFieldSelector
{
    /// <summary>
    /// Upload Field Callback interface
    /// </summary>
    public interface IUploadFieldSelectorCallback
    {
        IAtlasController Atlas { get; }

        bool IsSnippetsSupported { get; }

        void ShowPopup(ShowDialogParameter parameter);
    }
}
