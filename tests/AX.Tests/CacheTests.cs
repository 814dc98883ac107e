using System;
using System.Threading;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.ServerServiceLibrary.AX;
using Xunit;

namespace AX.Tests
{
    [Collection("AX service")]
    public class CacheTests
    {
        private readonly AxServiceHost _host;

        public CacheTests(AxServiceFixture fixture)
        {
            _host = fixture.Host;
        }

        /// <summary>
        /// The cache holds only name-to-id maps here: Mono's NetDataContractSerializer can't read back
        /// dictionaries keyed with StringComparer.OrdinalIgnoreCase (tables, entity fields), so a
        /// cache with entities is saved but fails to load under Mono (logged; the service starts empty).
        /// </summary>
        [Fact]
        public void SavedServerCacheIsLoadedByTheNextServiceStart()
        {
            string cacheFile = AxServiceFixture.ServiceName + ".cache";
            Guid id = _host.Logon("admin", "", "axpass").Id;
            // The logon loads the table list in the background; let it finish before the cache is emptied.
            for (int i = 0; i < 100 && ServerCache.Instance.TableList == null; i++) Thread.Sleep(50);
            ServerCache.Instance.ClearCache();
            int blocked = _host.Client.EnumNameToId(id, "CustVendorBlocked");

            _host.Client.SaveServerCache();
            ServerCache.Instance.ClearCache();
            try
            {
                new AtlasServerService(AxServiceFixture.ServiceName, TestSupport.Ports.Free().ToString(), AppDomain.CurrentDomain.BaseDirectory);

                Assert.Equal(1052, blocked);
                Assert.Equal(blocked, ServerCache.Instance.GetEnumIdBasedOnEnumName("CustVendorBlocked"));
            }
            finally
            {
                AtlasFile.Delete(cacheFile, AtlasFile.AtlasIOLocation.Common);
            }
        }
    }
}
