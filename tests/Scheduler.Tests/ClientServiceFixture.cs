using TestSupport;
using Xunit;

namespace Scheduler.Tests
{
    [CollectionDefinition("Client service")]
    public class ClientServiceCollection : ICollectionFixture<ClientServiceFixture>
    {
    }

    /// <summary>
    /// The AX data service and the client service object logged on to it as admin (TestSupport's
    /// AxClientHost): the scheduler takes the client service from a callback, and its net.pipe
    /// channel has no client under Mono, so the object itself is handed in.
    /// </summary>
    public sealed class ClientServiceFixture : AxClientHost
    {
        public const string Connection = "AX SCHEDULER TEST";

        public ClientServiceFixture()
            : base(Connection)
        {
            Client = Logon(null);
        }
    }
}
