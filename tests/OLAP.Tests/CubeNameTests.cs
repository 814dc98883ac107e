using System;
using Xunit;
using CyriRen.Atlas6.ServerServiceLibrary.OLAP;

namespace OLAP.Tests
{
    [Collection("OLAP service")]
    public class CubeNameTests
    {
        private readonly OlapServiceHost _host;

        public CubeNameTests(OlapServiceFixture fixture)
        {
            _host = fixture.Host;
        }

        [Theory]
        [InlineData("NoSuchCube")]
        [InlineData("")]
        public void AWrongOrEmptyCubeNameStopsTheServiceFromBeingBuilt(string cubeName)
        {
            // The constructor logs the failure and rethrows it to the host's OnStart.
            Assert.Throws<NullReferenceException>(() => new OLAPService("Atlas OLAP TEST Service", "1", _host.ServiceFolder(cubeName)));
        }
    }
}
