using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceModel;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ServerServiceLibrary.OData;
using Newtonsoft.Json.Linq;
using TestSupport;

namespace OData.Tests
{
    /// <summary>
    /// The OData data service hosted in-process over net.tcp on a free loopback port, set up from the
    /// host's shipped App.config and config.xml, its OData service the endpoint stand-in
    /// (stubs/ODataEndpoint) run as a process on another free port, which asks for a bearer token, and
    /// its Azure AD the sign-in stand-in (stubs/AzureAdSignIn) on a third, which issues that token to
    /// the users of signin-data.json. The licence check is a management service double that accepts
    /// every session.
    /// </summary>
    public sealed class ODataServiceHost : IDisposable
    {
        private const string ExeConfig = "CyriRen.Atlas6.ServerWindowsService.OData.exe.config";

        /// <summary>The bearer token the sign-in stand-in issues (from its data file).</summary>
        public static readonly string Token = (string)JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "signin-data.json")))["accessToken"];

        private static bool _certificateTrusted;

        private readonly MonoProcess _endpoint;
        private readonly MonoProcess _signIn;
        private readonly ServiceHost<ODataService> _host;
        private readonly string _folder;

        public AcceptingManagement Management { get; } = new AcceptingManagement();
        public ODataService Service { get; }
        public int Port { get; }
        public int EndpointPort { get; }

        /// <param name="dataPlatform">The service's DataPlatform setting, when not the shipped one (Ax7).</param>
        public ODataServiceHost(string dataPlatform = null)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            EndpointPort = Ports.Free();
            _endpoint = new MonoProcess("mono", string.Format("ODataEndpoint.exe {0} odata-data.json {1}", EndpointPort, Token), bin).WaitForPort(EndpointPort);
            int signInPort = Ports.Free();
            _signIn = new MonoProcess("mono", string.Format("AzureAdSignIn.exe {0} signin-data.json", signInPort), bin).WaitForPort(signInPort);
            TrustSignInCertificate();

            // The service folder: the host's .exe.config and its config.xml pointing at the stand-in.
            _folder = Path.Combine(Path.GetTempPath(), "odata-service-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            File.Copy(Path.Combine(bin, "ODataService", ExeConfig), Path.Combine(_folder, ExeConfig));
            if (dataPlatform != null)
            {
                var exeConfig = XDocument.Load(Path.Combine(_folder, ExeConfig));
                exeConfig.Descendants("add").Single(e => (string)e.Attribute("key") == "DataPlatform").SetAttributeValue("value", dataPlatform);
                exeConfig.Save(Path.Combine(_folder, ExeConfig));
            }
            var config = XDocument.Load(Path.Combine(bin, "ODataService", "config.xml"));
            config.Root.Element("Url").Value = string.Format("http://localhost:{0}/data/", EndpointPort);
            config.Root.Element("Authority").Value = string.Format("https://localhost:{0}/adfs", signInPort);
            config.Root.Element("UploadBatchSize").Value = "2";
            config.Save(Path.Combine(_folder, "config.xml"));

            Port = Ports.Free();
            Service = new ODataService("Atlas 6 OData Test", Port.ToString(), _folder);
            _host = Atlas6Service.Open<ODataService>(Service, Management, Port, "AtlasServerService");
        }

        /// <summary>A client through the project's proxy, as a data client builds it.</summary>
        public AtlasServerServiceClient Client() => Atlas6Service.Client(Port, "AtlasServerService");

        /// <summary>
        /// Mono trusts the sign-in stand-in's certificate (made at its first start) once it is in Mono's
        /// user store: cert-sync --user puts it there, once per test run.
        /// </summary>
        private static void TrustSignInCertificate()
        {
            if (!_certificateTrusted)
            {
                string pem = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AzureAdSignIn", "localhost.crt");
                using (var certSync = Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user \"" + pem + "\"") { UseShellExecute = false }))
                {
                    certSync.WaitForExit();
                }
                _certificateTrusted = true;
            }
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

        public void Dispose()
        {
            Atlas6Service.Close(_host);
            _endpoint.Dispose();
            _signIn.Dispose();
            try { Directory.Delete(_folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
