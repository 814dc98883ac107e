namespace CyriRen.Atlas40.AtlasServerServiceApp
{
    /// <summary>
    /// A ServerConfig with a Selected property. Used in ServerConfigSelect
    /// </summary>
    public class ServerConfigSelectable : ServerServiceResource.ServerConfig
    {
        /// <summary>
        /// Ticked in the grid; only rows with this set are handed back when OK is clicked.
        /// </summary>
        public bool Selected { get; set; }

        public bool StartAfterInstall { get; set; }
    }
}
