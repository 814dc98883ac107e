/*
 * Gives the upload runtime the controller and a way to run an upload query.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Runtime
{
    /// <summary>
    /// Upload Runtime Callback Interface.
    /// </summary>
    public interface IUploadRuntimeCallback
    {
        IAtlasController Atlas { get; }

        void RunUpload(UploadQuery uploadQuery);
    }
}
