/*
 * Reports a chosen new-upload option as a title plus its NewUploadType.
 */
namespace CyriRen.Atlas6.Controls.MVM.Uploads.NewOptions
{
    public interface INewUploadOptionsCallback
    {
        void OnSelectNew(string title, NewUploadType newUploadType);
    }
}
