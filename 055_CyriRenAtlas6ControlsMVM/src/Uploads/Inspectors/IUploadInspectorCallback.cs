/*
 * Host services for the upload inspector: controller and popups, plus two completion paths for an
 * upload query, save and run or save and return.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Inspectors
{
    /// <summary>
    /// Upload Inspector Callback interface
    /// </summary>
    public interface IUploadInspectorCallback
    {
        IAtlasController Atlas { get; }

        void ShowPopup(ShowDialogParameter dialogParameter);

        void OnSaveAndRun(UploadQuery uploadQuery);

        void OnSaveAndReturn(UploadQuery uploadQuery);
    }
}
