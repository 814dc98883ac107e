/*
 * Host navigation from the upload hub: open inspector or runtime views for a batch task or an
 * upload query, or start the new upload wizard.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Hub
{
    /// <summary>
    /// Upload Hub callback interface
    /// </summary>
    public interface IUploadHubCallback
    {
        void ShowBatchInspector(BatchTask batchTask);
        void ShowBatchRuntime(BatchTask batchTask);
        void ShowUploadInspector(UploadQuery upload);
        void ShowUploadRuntime(UploadQuery upload);
        void ShowNewUploadWizard();
    }
}
