namespace CyriRen.Atlas6.Atlas5Upgrade.MVM.Upgrader
{
    /// <summary>
    /// Represents an Atlas 4.0/5.0 upgrader.
    /// </summary>
    public interface IAtlasUpgrader
    {
        #region IAtlasUpgrader Properties
        /// <summary>
        /// The indicator for Upgrader to use &quot;OverrideDBConnectionString&quot;
        /// </summary>
        /// <value>True if using Override connection. False is using Remote connection</value>
        bool IsOverrideConnection { get; set; }
        /// <summary>
        /// the connection name to use for Remote connection
        /// </summary>
        string ConnectionName { get; set; }
        #endregion IAtlasUpgrader Properties
    }
}
