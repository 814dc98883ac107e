namespace CyriRen.Atlas6.Controls.MVM.Uploads.Result
{
    /// <summary>
    /// Provides access to Callback methods for Log view Model
    /// </summary>
    public interface IUploadResultCallback
    {
        /// <summary>
        /// Show validation result
        /// </summary>
        /// <param name="dialog">The dialog parameter.</param>
        void ShowPopup(ShowDialogParameter dialog);
    }
}
