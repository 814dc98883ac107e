namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    public enum HostAppType
    {
        /// <summary>
        /// The application that hosts the presentation layer.
        /// </summary>
        Word, Excel, Powerpoint, Outlook, DesktopClient
    }
}
