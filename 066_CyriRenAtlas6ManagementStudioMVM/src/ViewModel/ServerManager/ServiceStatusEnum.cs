namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager
{
    /// <summary>
    /// Wraps service apply status IDs
    /// </summary>
    public enum ServiceStatusEnum
    {
        /// <summary>
        /// Initial value, indicates that service has not been pinged yet
        /// </summary>
        Untested = 0,

        /// <summary>
        /// Service has not responded to request
        /// </summary>
        Unreachable = 1,

        /// <summary>
        /// Service has responded, queried for access
        /// </summary>
        Online = 2,

        /// <summary>
        /// Service did not come back after a start or restart
        /// </summary>
        Offline = 3,
    }
}
