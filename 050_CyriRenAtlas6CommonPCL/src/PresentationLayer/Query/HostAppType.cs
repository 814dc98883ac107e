namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    public enum HostAppType
    {
        /// <summary>
        /// The application that hosts the presentation layer.
        /// </summary>
        Word, Excel, Powerpoint, Outlook, DesktopClient,
        // Used by CyriRen.Atlas6.Controls.MVM (055): hosts without Office.
        HTML, SpreadsheetGear,
        // Used by CyriRen.Atlas6.Controls.MVM (055) inspectors: a relational SQL host.
        RelationalSql,
        // Used by CyriRen.Atlas6.DesktopClient.MVM (060): the desktop client's own host.
        FifthClient
    }
}
