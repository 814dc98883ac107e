/*
 * Logs on twice with one LogonCredential to a minimal ServerServiceBase whose Unity container
 * holds a management proxy double. It checks that the second session replaces the first and that
 * nothing is sent to the management side for removal.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using Unity;
using Xunit;

namespace CyriRen.Atlas6.CommonServer.Tests
{
    public class SessionTests
    {
        /// <summary>Management proxy that accepts every session and records removals.</summary>
        private class AcceptingManagementProxy : ManagementResilientProxy
        {
            /// <summary>
            /// Collects every id list passed to RemoveUsers, so the test can assert that none was
            /// sent.
            /// </summary>
            public readonly List<Guid> Removed = new List<Guid>();

            /// <summary>
            /// Returning without throwing accepts every session.
            /// </summary>
            public override void ValidateSession(string userName, string userDomainName, string serverName, string portNumber, Guid clientSessionId, Guid serviceId, string deviceName = null)
            {
            }

            public override void RemoveUsers(List<Guid> clientSessionIdList)
            {
                Removed.AddRange(clientSessionIdList);
            }
        }

        private class DataService : ServerServiceBase
        {
            public DataService(IManagementService management)
            {
                // The proxy is registered under IManagementService, the constructor's parameter
                // type, and that is the type under which the container holds it.
                Container = new UnityContainer();
                Container.RegisterInstance(management);
            }
        }

        [Fact]
        public void SecondLogonWithSameClientSessionReplacesTheFirst()
        {
            var management = new AcceptingManagementProxy();
            var service = new DataService(management);
            var credential = new LogonCredential { MachineUserName = "ann", MachineUserDomainName = "corp", ClientSessionId = Guid.NewGuid() };

            Session first = service.Logon(credential);
            Session second = service.Logon(credential);

            // The first session's id is no longer known, so looking it up faults.
            Assert.Throws<FaultException<ExceptionDetail>>(() => service.GetServerSession(first.Id));
            Assert.Equal(second.Id, service.GetServerSession(second.Id).Id);
            // Only one user remains, so the second logon replaced the first instead of adding to
            // it.
            Assert.Single(service.GetValidUsers());
            // The licensing server keeps the live session under that client id.
            Assert.Empty(management.Removed);
        }
    }
}
