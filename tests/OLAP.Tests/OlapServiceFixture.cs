using System;
using Xunit;

namespace OLAP.Tests
{
    /// <summary>One SSAS stand-in and in-process OLAP data service shared by the "OLAP service" tests.</summary>
    public sealed class OlapServiceFixture : IDisposable
    {
        public OlapServiceHost Host { get; } = new OlapServiceHost();

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    [CollectionDefinition("OLAP service")]
    public class OlapServiceCollection : ICollectionFixture<OlapServiceFixture>
    {
    }
}
