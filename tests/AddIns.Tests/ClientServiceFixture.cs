using TestSupport;

namespace AddIns.Tests
{
    /// <summary>
    /// The AX data service and the client service logged on to it as admin (TestSupport's
    /// AxClientHost): the add-ins reach the client service through 047's ClientService, on net.tcp.
    /// </summary>
    public sealed class ClientServiceFixture : AxClientHost
    {
        public const string Connection = "AX ADDIN TEST";

        public ClientServiceFixture()
            : base(Connection)
        {
            Client = Logon(null);
            HostClient();
        }
    }
}
