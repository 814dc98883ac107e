using System;
using System.Collections.Generic;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using Unity;

namespace TestSupport
{
    /// <summary>Management proxy that accepts every session and records removals.</summary>
    public sealed class AcceptingManagement : ManagementResilientProxy
    {
        public readonly List<Guid> Removed = new List<Guid>();

        public override void ValidateSession(string userName, string userDomainName, string serverName, string portNumber, Guid clientSessionId, Guid serviceId, string deviceName = null)
        {
        }

        public override void RemoveUsers(List<Guid> clientSessionIdList)
        {
            Removed.AddRange(clientSessionIdList);
        }

        public override void ResetInactivityTimeout(Guid sessionId)
        {
        }
    }

    /// <summary>
    /// An Atlas 6 data service hosted in-process as its Windows service hosts it (the Atlas error
    /// handler, the serializer's item limit), net.tcp without security on localhost, and 053's
    /// AtlasServerServiceClient for it. The licence check is the management service registered in the
    /// service's Unity container, which a test replaces by a double.
    /// </summary>
    public static class Atlas6Service
    {
        public static NetTcpBinding Binding()
        {
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 104857600, MaxBufferSize = 104857600 };
            binding.ReaderQuotas.MaxStringContentLength = 104857600;
            binding.ReaderQuotas.MaxArrayLength = 104857600;
            return binding;
        }

        public static ServiceHost<T> Open<T>(T service, IManagementService management, int port, string path) where T : ServiceBase
        {
            service.Container.RegisterInstance(management);
            var host = new ServiceHost<T>(service, new Uri(string.Format("net.tcp://localhost:{0}/", port)));
            host.AddServiceEndpoint(typeof(IAtlasServerService), Binding(), path);
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(host.Description);
            host.AddErrrHandler(new ErrorHandler());
            host.Open();
            return host;
        }

        public static AtlasServerServiceClient Client(int port, string path)
        {
            var client = new AtlasServerServiceClient(Binding(), new EndpointAddress(string.Format("net.tcp://localhost:{0}/{1}", port, path)));
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(client.ChannelFactory);
            return client;
        }

        public static Session Logon(this AtlasServerServiceClient client, string user, string domain, string password)
        {
            return client.Logon(new LogonCredential
            {
                UserName = user,
                Domain = domain,
                Password = password,
                MachineUserName = user,
                MachineUserDomainName = domain,
                ClientSessionId = Guid.NewGuid()
            });
        }

        /// <summary>Closes each client or host, aborting the ones that can't close.</summary>
        public static void Close(params ICommunicationObject[] objects)
        {
            foreach (ICommunicationObject item in objects)
            {
                try { item?.Close(); } catch (Exception) { item.Abort(); }
            }
        }
    }
}
