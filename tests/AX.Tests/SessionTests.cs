/*
 * Logs on and off through the shared client and checks the faults the service raises for an
 * unknown session and for a wrong password. One test starts a host of its own, so it runs on a
 * fresh service instance.
 */
using System;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.CommonServer;
using Xunit;

namespace AX.Tests
{
    [Collection("AX service")]
    public class SessionTests
    {
        private readonly AxServiceHost _host;

        public SessionTests(AxServiceFixture fixture)
        {
            _host = fixture.Host;
        }

        [Fact]
        public void LogonOpensAnAxSessionAndLogoffEndsIt()
        {
            Session session = _host.Logon("admin", "", "axpass");
            Assert.Equal("dat", _host.Client.CompanyDefaultGet(session.Id));

            _host.Client.Logoff(session.Id, true);

            // After the logoff the session id is no longer known, and the call fails with a fault
            // that carries the service's invalid-session message. A new random Guid fails the same
            // way.
            var fault = Assert.Throws<FaultException<ExceptionDetail>>(() => _host.Client.CompanyDefaultGet(session.Id));
            Assert.Equal(ServerServiceBase.INVALID_SESSION_MSG, fault.Message);
            Assert.Throws<FaultException<ExceptionDetail>>(() => _host.Client.GetSystemDate(Guid.NewGuid()));
        }

        [Fact]
        public void ALogonAfterAFailedCompanyQueryLoadsTheCompanies()
        {
            // This host is disposed at the end of the block; it, not the shared host, is both
            // queried and logged on to.
            using (var host = new AxServiceHost(AxServiceFixture.ServiceName))
            {
                // The company query of a session the service doesn't know throws.
                Assert.ThrowsAny<Exception>(() => host.Server.CompanyLoad(Guid.NewGuid()));

                host.Logon("admin", "", "axpass");

                // The companies are compared in order and in upper case, though a session's
                // default company reads back as "dat".
                Assert.Equal(new[] { "DAT", "NZL" }, host.Server.CompaniesList);
            }
        }

        [Fact]
        public void LogonWithAWrongPasswordIsRefused()
        {
            Assert.ThrowsAny<FaultException>(() => _host.Logon("hanna", "CONTOSO", "wrong"));
        }
    }
}
