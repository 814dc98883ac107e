using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using CyriRen.Atlas6.ServerServiceLibrary.OData;
using Newtonsoft.Json.Linq;
using Unity;

namespace OData.Tests
{
    /// <summary>
    /// The OData data service hosted in-process over net.tcp on a free loopback port, set up from the
    /// host's shipped App.config and config.xml, its OData service the endpoint stand-in
    /// (stubs/ODataEndpoint) run as a process on another free port, which asks for a bearer token.
    /// Two things are replaced, both outside reach here: a management service double that accepts
    /// every session (the licence check), and the Azure AD sign-in, which hands out the tokens given.
    /// </summary>
    public sealed class ODataServiceHost : IDisposable
    {
        public const string Token = "test-bearer-token";
        private const string ExeConfig = "CyriRen.Atlas6.ServerWindowsService.OData.exe.config";

        /// <summary>Management proxy that accepts every session and records removals.</summary>
        public class AcceptingManagementProxy : ManagementResilientProxy
        {
            public readonly List<Guid> Removed = new List<Guid>();

            public override void ValidateSession(string userName, string userDomainName, string serverName, string portNumber, Guid clientSessionId, Guid serviceId, string deviceName = null)
            {
            }

            public override void RemoveUsers(List<Guid> clientSessionIdList)
            {
                Removed.AddRange(clientSessionIdList);
            }
        }

        /// <summary>
        /// The service with its Azure AD sign-in replaced: each sign-in takes the next token given
        /// (a null one is a refused sign-in), then the endpoint's token.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
        public class SignInReplacedODataService : ODataService
        {
            public readonly Queue<string> Tokens = new Queue<string>();
            public int SignIns;

            public SignInReplacedODataService(string serviceName, string portNumber, string serviceDir)
                : base(serviceName, portNumber, serviceDir)
            {
            }

            public override void UpdateAuthorizationToken(ODataSession session)
            {
                SignIns++;
                session.AuthorizationToken = Tokens.Count > 0 ? Tokens.Dequeue() : Token;
                if (session.AuthorizationToken == null)
                {
                    throw new InvalidOperationException("AADSTS50126: Invalid username or password.");
                }
            }
        }

        private readonly Process _endpoint;
        private readonly ServiceHost<ODataService> _host;
        private readonly string _folder;

        public AcceptingManagementProxy Management { get; } = new AcceptingManagementProxy();
        public SignInReplacedODataService Service { get; }
        public int Port { get; }
        public int EndpointPort { get; }

        public ODataServiceHost()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            EndpointPort = FreePort();
            _endpoint = Process.Start(new ProcessStartInfo("mono", string.Format("ODataEndpoint.exe {0} odata-data.json {1}", EndpointPort, Token))
            {
                UseShellExecute = false,
                WorkingDirectory = bin,
                RedirectStandardOutput = true,
            });
            _endpoint.OutputDataReceived += (s, e) => { };
            _endpoint.BeginOutputReadLine();
            WaitForPort(EndpointPort);

            // The service folder: the host's .exe.config and its config.xml pointing at the stand-in.
            _folder = Path.Combine(Path.GetTempPath(), "odata-service-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            File.Copy(Path.Combine(bin, "ODataService", ExeConfig), Path.Combine(_folder, ExeConfig));
            var config = XDocument.Load(Path.Combine(bin, "ODataService", "config.xml"));
            config.Root.Element("Url").Value = string.Format("http://localhost:{0}/data/", EndpointPort);
            config.Root.Element("UploadBatchSize").Value = "2";
            config.Save(Path.Combine(_folder, "config.xml"));

            Port = FreePort();
            Service = new SignInReplacedODataService("Atlas 6 OData Test", Port.ToString(), _folder);
            Service.Container.RegisterInstance<IManagementService>(Management);

            _host = new ServiceHost<ODataService>(Service, new Uri(string.Format("net.tcp://localhost:{0}/", Port)));
            _host.AddServiceEndpoint(typeof(IAtlasServerService), Binding(), "AtlasServerService");
            CyriRen.Atlas6.Common.CustomWCFAttributes.DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_host.Description);
            _host.AddErrrHandler(new ErrorHandler());
            _host.Open();
        }

        private static NetTcpBinding Binding()
        {
            return new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 104857600 };
        }

        /// <summary>A client through the project's proxy, as a data client builds it.</summary>
        public AtlasServerServiceClient Client()
        {
            var client = new AtlasServerServiceClient(Binding(), new EndpointAddress(string.Format("net.tcp://localhost:{0}/AtlasServerService", Port)));
            CyriRen.Atlas6.Common.CustomWCFAttributes.DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(client.ChannelFactory);
            return client;
        }

        public static LogonCredential Credential()
        {
            return new LogonCredential { UserName = "ana@contoso.example", Password = "secret", MachineUserName = "ana", MachineUserDomainName = "corp", ClientSessionId = Guid.NewGuid(), ServiceDataPlatform = DataPlatform.Ax7 };
        }

        /// <summary>The stand-in's records of an entity set, read straight from it.</summary>
        public JArray Records(string entitySet)
        {
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                var records = new JArray();
                string next = string.Format("http://localhost:{0}/data/{1}", EndpointPort, entitySet);
                while (next != null)
                {
                    var page = JObject.Parse(http.GetStringAsync(next).Result);
                    foreach (var record in page["value"]) records.Add(record);
                    next = (string)page["@odata.nextLink"];
                }
                return records;
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void WaitForPort(int port)
        {
            DateTime until = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < until && !_endpoint.HasExited)
            {
                try
                {
                    using (var client = new TcpClient()) { client.Connect(IPAddress.Loopback, port); return; }
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }

            Dispose();
            throw new InvalidOperationException("The OData endpoint stand-in did not start on port " + port);
        }

        public void Dispose()
        {
            try { _host?.Close(); } catch (CommunicationException) { _host.Abort(); } catch (TimeoutException) { _host.Abort(); }
            if (!_endpoint.HasExited)
            {
                _endpoint.Kill();
            }

            _endpoint.WaitForExit(10000);
            try { Directory.Delete(_folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
