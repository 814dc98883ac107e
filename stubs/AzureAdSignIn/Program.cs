// Stand-in for Azure AD's sign-in service, as ADAL (Microsoft.IdentityModel.Clients.ActiveDirectory) reaches
// it when part 078 (CyriRen.Atlas6.ServerServiceLibrary.OData) signs a user in with a name and a password:
// the OAuth2 token endpoint of the authority, on loopback over https (ADAL takes only an https authority).
//   AzureAdSignIn.exe [port, default 5079] [data file, default signin-data.json beside the exe]
//   POST {authority path}/oauth2/token   grant_type=password&username=..&password=..&resource=..&client_id=..
// A user and password found in the data file get its access token as a bearer token (the token the OData
// endpoint stand-in is started with); any other gets Azure AD's refusal: 400 invalid_grant, AADSTS50126.
// The server's certificate is the one Certificate makes; Mono trusts it once given to `cert-sync --user`.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AzureAdSignIn
{
    internal static class Program
    {
        private static JObject _data;
        private static X509Certificate2 _certificate;

        private static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 5079;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "signin-data.json");
            _data = JObject.Parse(File.ReadAllText(dataFile));
            _certificate = Certificate.LoadOrMake();

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("AzureAdSignIn listening on https://localhost:{0}/ ({1} users from {2}); its certificate: {3}", port, _data["users"].Count(), dataFile, Certificate.PemFile);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        /// <summary>One request on one TLS connection, answered and closed.</summary>
        private static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var tls = new SslStream(client.GetStream(), false))
                {
                    // Only TLS 1.2 is offered here, and each connection carries one request before
                    // it is closed.
                    tls.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12, false);
                    string[] head = ReadHead(tls).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string[] requestLine = head[0].Split(' ');
                    var headers = head.Skip(1).Where(h => h.Contains(':'))
                        .ToDictionary(h => h.Substring(0, h.IndexOf(':')).Trim(), h => h.Substring(h.IndexOf(':') + 1).Trim(), StringComparer.OrdinalIgnoreCase);
                    string value;
                    var body = new byte[headers.TryGetValue("Content-Length", out value) ? int.Parse(value, CultureInfo.InvariantCulture) : 0];
                    for (int read = 0; read < body.Length;)
                    {
                        int n = tls.Read(body, read, body.Length - read);
                        if (n == 0) throw new IOException("The client closed the connection in the request body.");
                        read += n;
                    }

                    string correlationId;
                    headers.TryGetValue("client-request-id", out correlationId);
                    int status;
                    JObject answer;
                    if (requestLine[0] == "POST" && requestLine[1].Split('?')[0].EndsWith("/oauth2/token", StringComparison.OrdinalIgnoreCase))
                    {
                        answer = Token(Form(Encoding.UTF8.GetString(body)), correlationId, out status);
                    }
                    else
                    {
                        status = 404;
                        answer = Refusal("invalid_request", 90002, "The request path '" + requestLine[1] + "' is not a token endpoint.", correlationId);
                    }
                    byte[] json = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                    Write(tls, Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture,
                        "HTTP/1.1 {0} {1}\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                        status, status == 200 ? "OK" : status == 400 ? "Bad Request" : "Not Found", json.Length)));
                    Write(tls, json);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AzureAdSignIn: connection dropped: {0}", ex.GetBaseException().Message);
            }
        }

        /// <summary>The resource owner password grant: the user's password checked against the data file.</summary>
        private static JObject Token(Dictionary<string, string> form, string correlationId, out int status)
        {
            string userName, password, resource;
            form.TryGetValue("username", out userName);
            form.TryGetValue("password", out password);
            form.TryGetValue("resource", out resource);
            // Only the password grant is accepted, and client_id and resource are never checked;
            // Azure AD also serves other grants such as refresh_token and client_credentials, and
            // it refuses a client_id it doesn't know.
            bool known = form.ContainsKey("grant_type") && form["grant_type"] == "password"
                && _data["users"].Any(u => string.Equals((string)u["userName"], userName, StringComparison.OrdinalIgnoreCase) && (string)u["password"] == password);
            if (!known)
            {
                Console.WriteLine("AzureAdSignIn: refused {0}", userName);
                status = 400;
                return Refusal("invalid_grant", 50126, "Error validating credentials due to invalid username or password.", correlationId);
            }

            Console.WriteLine("AzureAdSignIn: signed in {0} for {1}", userName, resource);
            status = 200;
            // Every known user gets the same access token from the data file, and the answer has
            // no refresh or id token; Azure AD issues a signed token for each user and resource
            // and adds those further fields.
            return new JObject
            {
                ["token_type"] = "Bearer",
                ["expires_in"] = (long)_data["expiresIn"],
                ["resource"] = resource,
                ["access_token"] = (string)_data["accessToken"],
            };
        }

        /// <summary>An error as Azure AD words one: the AADSTS code leads the description.</summary>
        private static JObject Refusal(string error, int code, string description, string correlationId)
        {
            string traceId = Guid.NewGuid().ToString();
            string timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            return new JObject
            {
                ["error"] = error,
                ["error_description"] = string.Format(CultureInfo.InvariantCulture, "AADSTS{0}: {1}\r\nTrace ID: {2}\r\nCorrelation ID: {3}\r\nTimestamp: {4}", code, description, traceId, correlationId, timestamp),
                ["error_codes"] = new JArray(code),
                ["timestamp"] = timestamp,
                ["trace_id"] = traceId,
                ["correlation_id"] = correlationId,
            };
        }

        private static Dictionary<string, string> Form(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&').Where(p => p.Length > 0))
            {
                int eq = pair.IndexOf('=');
                string name = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
                form[name] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return form;
        }

        /// <summary>The request line and headers, up to the empty line.</summary>
        private static string ReadHead(Stream stream)
        {
            var head = new List<byte>();
            while (head.Count < 4 || head[head.Count - 4] != '\r' || head[head.Count - 3] != '\n' || head[head.Count - 2] != '\r' || head[head.Count - 1] != '\n')
            {
                int b = stream.ReadByte();
                if (b < 0) throw new IOException("The client closed the connection in the request head.");
                head.Add((byte)b);
            }
            return Encoding.ASCII.GetString(head.ToArray(), 0, head.Count - 4);
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
