using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using CyriRen.Atlas6.Client.MVM.ViewModel;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.LicensingUtilities;
using Xunit;

namespace ClientApp.Tests
{
    public class ServiceHostTests
    {
        /// <summary>
        /// The client's settings (088's built CyriRen.Atlas6.Client.exe.config, read in an application
        /// domain of its own) give the host that ServiceHostUtility.InitializeServiceHost opens its
        /// named-pipe endpoint before the serializer and the client's binding are set on the endpoints.
        /// (The domain is not unloaded: Mono's test host aborts after unloading a domain that opened a pipe host.)
        /// </summary>
        [Fact]
        public void TheClientsSettingsGiveItsHostThePipeEndpointWithTheClientsBindingAndSerializer()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            AppDomain client = AppDomain.CreateDomain("Atlas 6 Client", null, new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, "CyriRen.Atlas6.Client.exe.config") });
            client.DoCallBack(OpenTheClientsHost);
            Assert.Equal("net.pipe IAtlasClientService 104857600 10 True", client.GetData("endpoint"));
        }

        private static void OpenTheClientsHost()
        {
            // The pipe name ends in MachineInfo.GenerateHash, which reads WMI (not there under Mono):
            // the hash it keeps for the user is given.
            typeof(MachineInfo).GetField("_userName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, MachineInfo.GetUserName());
            typeof(MachineInfo).GetField("_hashCode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Guid.NewGuid().ToString("N"));
            ServiceHost<AtlasClientService> host = ServiceHostUtility.InitializeServiceHost();
            try
            {
                ServiceEndpoint endpoint = host.Description.Endpoints.Single();
                var binding = (NetNamedPipeBinding)endpoint.Binding;
                bool serializer = endpoint.Contract.Operations.All(o => o.Behaviors.Find<DataContractSerializerOperationBehavior>()?.MaxItemsInObjectGraph == int.MaxValue);
                AppDomain.CurrentDomain.SetData("endpoint", string.Join(" ", endpoint.Address.Uri.Scheme, endpoint.Contract.Name, binding.MaxReceivedMessageSize, binding.MaxConnections, serializer));
            }
            finally
            {
                ServiceHostUtility.DisposeServiceHost(host);
            }
        }
    }
}
