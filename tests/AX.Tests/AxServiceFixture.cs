using System;
using Xunit;

namespace AX.Tests
{
    /// <summary>One in-process AX data service shared by the tests of the "AX service" collection.</summary>
    public sealed class AxServiceFixture : IDisposable
    {
        public const string ServiceName = "Atlas AX TEST Service";

        public AxServiceHost Host { get; } = new AxServiceHost(ServiceName);

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    [CollectionDefinition("AX service")]
    public class AxServiceCollection : ICollectionFixture<AxServiceFixture>
    {
    }
}
