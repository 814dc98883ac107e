/*
 * Implements the callback contract so tests can watch the licensing service. Only the pool change
 * is recorded: the dictionary is stored first and then PoolChanged is set, so a waiting test wakes
 * to the new value. All other callbacks are ignored.
 */
using System.Collections.Generic;
using System.Threading;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasContracts.Contract;

namespace Licensing40.Tests
{
    /// <summary>
    /// Receives the licensing service's callbacks as the licensing app's view model does.
    /// </summary>
    public sealed class Receiver : IAtlasServerLicensingEvents
    {
        public Dictionary<string, bool> LicensePool;
        /// <summary>
        /// Auto-reset: one Set releases one WaitOne and then closes again, so each wait needs a new
        /// callback.
        /// </summary>
        public readonly AutoResetEvent PoolChanged = new AutoResetEvent(false);

        public void OnOnlineUserListChanged(List<User> onlineUsers) { }
        public void OnErrorMsg(string errorMsg) { }
        public void OnInfoMsg(string infoMsg) { }
        public void OnLicensePoolChange(Dictionary<string, bool> licensePool) { LicensePool = licensePool; PoolChanged.Set(); }
        public void OnDesignerConcurrentUserCountChange(int count) { }
        public void OnDesignerMaxConcurrentUserLimitChange(int max) { }
        public void OnRuntimeConcurrentUserCountChange(int count) { }
        public void OnRuntimeMaxConcurrentUserLimitChange(int max) { }
    }
}
