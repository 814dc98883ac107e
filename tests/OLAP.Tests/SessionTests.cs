/*
 * Logs on with a full credential and uses the session. It then logs off and checks that the same
 * session id is refused afterwards. It also checks that the host's Management object recorded the
 * client session as removed.
 */
using System;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonServer;
using Xunit;

namespace OLAP.Tests
{
    [Collection("OLAP service")]
    public class SessionTests
    {
        private readonly OlapServiceHost _host;

        public SessionTests(OlapServiceFixture fixture)
        {
            _host = fixture.Host;
        }

        [Fact]
        public void LogonOpensACubeSessionAndLogoffEndsIt()
        {
            var credential = new LogonCredential { UserName = "ann", Domain = "corp", Password = "secret", MachineUserName = "ann", MachineUserDomainName = "corp", ClientSessionId = Guid.NewGuid() };
            Session session = _host.Client.Logon(credential);
            Assert.NotNull(_host.Client.Entity(session.Id, "Internet Sales", false));

            _host.Client.Logoff(session.Id, true);

            // Reusing the id after logoff must fault with the service's invalid-session message,
            // which shows the logoff ended the session rather than just returning.
            var fault = Assert.Throws<FaultException<ExceptionDetail>>(() => _host.Client.RunQuery(session.Id, new ServerQuery()));
            Assert.Equal(ServerServiceBase.INVALID_SESSION_MSG, fault.Message);
            Assert.Contains(credential.ClientSessionId, _host.Management.Removed);
        }
    }
}
