using System;
using System.IO;
using System.ServiceModel;
using CyriRen.Atlas40.AtlasCommon;
using Xunit;

namespace AtlasServer40.Tests
{
    /// <summary>
    /// SaveServerCache (what the Windows service does on stop) ends every AX session and writes the
    /// server cache to "&lt;service name&gt;.cache" in the shared data folder, from which the next
    /// service of that name starts. It gets a service of its own, since it logs everyone off.
    /// </summary>
    public class SaveServerCacheTests
    {
        [Fact]
        public void SaveServerCacheWritesTheCacheAndEndsTheAxSessions()
        {
            string serviceName = "Atlas AX2009 CACHETEST" + Guid.NewGuid().ToString("N") + " Service";
            string cacheFile = Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.SharedData), serviceName + ".cache");
            try
            {
                using (var host = new AtlasServerHost(serviceName))
                {
                    Guid id = host.Logon("admin", "", "axpass").Id;
                    host.Client.AotTable(id, "CustTable", false);

                    host.Client.SaveServerCache();

                    Assert.True(new FileInfo(cacheFile).Length > 0);
                    var fault = Assert.Throws<FaultException<ExceptionDetail>>(() => host.Client.CompanyDefaultGet(id));
                    Assert.Contains("not logged on", fault.Message);
                }

                // A service of the same name starts from the saved cache.
                using (var host = new AtlasServerHost(serviceName))
                    Assert.Equal("dat", host.Client.CompanyDefaultGet(host.Logon("admin", "", "axpass").Id));
            }
            finally
            {
                File.Delete(cacheFile);
            }
        }
    }
}
