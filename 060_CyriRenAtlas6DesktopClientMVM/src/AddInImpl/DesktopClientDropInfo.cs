namespace CyriRen.Atlas6.DesktopClient.MVM.AddInImpl
{
    using CyriRen.Atlas6.Controls.MVM;
    using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;
    /// <summary>
    /// Storage for information regarding drop location and data
    /// </summary>
    public class DesktopClientDropInfo
        : IDropInfo
    {
        /// <summary>
        /// Content container where drop was registered
        /// </summary>
        public IContentContainer ContentContainer { get; private set; }

        /// <summary>
        /// The container may be null. DropRunQuery then skips both the write and the error.
        /// </summary>
        public DesktopClientDropInfo(IContentContainer contentContainer)
        {
            this.ContentContainer = contentContainer;
        }
    }
}
