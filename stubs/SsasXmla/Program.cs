// Stand-in for a SQL Server Analysis Services XMLA endpoint over HTTP (msmdpump.dll): answers the
// XMLA Discover and Execute (MDX) requests that ADOMD.NET sends, on loopback, from a cube data file.
// Plain SOAP/XML only (no binary XML, no compression); sessions are handed out and ended.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace SsasXmla
{
    internal static class Program
    {
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string XmlaNs = "urn:schemas-microsoft-com:xml-analysis";

        private static Catalog _catalog;
        private static readonly HashSet<string> Sessions = new HashSet<string>();

        /// <summary>SsasXmla.exe [port] [datafile]: serves http://localhost:port/ (any path) until killed.</summary>
        private static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 9621;
            string dataFile = args.Length > 1 ? args[1] : "cube.xml";
            if (!Path.IsPathRooted(dataFile) && !File.Exists(dataFile))
                dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dataFile);
            _catalog = Catalog.Load(dataFile);

            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("SSAS stand-in: catalog {0} on http://localhost:{1}/", _catalog.Name, port);
            while (true)
            {
                var context = listener.GetContext();
                System.Threading.ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            byte[] answer;
            try
            {
                answer = Answer(body);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                answer = Fault(ex is XmlaException ? ex.Message : "SSAS stand-in: " + ex.Message);
            }
            try
            {
                context.Response.StatusCode = 200;
                context.Response.ContentType = "text/xml";
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.OutputStream.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
        }

        internal static byte[] Answer(string body)
        {
            if (Environment.GetEnvironmentVariable("SSAS_STANDIN_TRACE") != null) Console.WriteLine("<<< " + body);
            var envelope = XDocument.Parse(body);
            XNamespace soap = SoapNs, xmla = XmlaNs;
            var header = envelope.Root.Element(soap + "Header");
            var request = envelope.Root.Element(soap + "Body").Elements().First();

            string sessionId = null;
            if (header != null)
            {
                if (header.Elements().Any(e => e.Name.LocalName == "EndSession"))
                {
                    var end = header.Elements().First(e => e.Name.LocalName == "EndSession");
                    lock (Sessions) Sessions.Remove((string)end.Attribute("SessionId") ?? "");
                }
                if (header.Elements().Any(e => e.Name.LocalName == "BeginSession"))
                {
                    sessionId = Guid.NewGuid().ToString().ToUpperInvariant();
                    lock (Sessions) Sessions.Add(sessionId);
                }
                var session = header.Elements().FirstOrDefault(e => e.Name.LocalName == "Session");
                if (session != null)
                {
                    string id = (string)session.Attribute("SessionId");
                    lock (Sessions)
                        if (!Sessions.Contains(id)) throw new XmlaException("The session '" + id + "' was not found.");
                    sessionId = id;
                }
            }

            var properties = request.Descendants(xmla + "PropertyList").Elements()
                .GroupBy(e => e.Name.LocalName).ToDictionary(g => g.Key, g => g.Last().Value, StringComparer.OrdinalIgnoreCase);
            string catalogName;
            if (properties.TryGetValue("Catalog", out catalogName) && !string.IsNullOrEmpty(catalogName)
                && !string.Equals(catalogName, _catalog.Name, StringComparison.OrdinalIgnoreCase))
                throw new XmlaException("Either the user does not have access to the '" + catalogName + "' database, or the database does not exist.");

            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false) };
            var stream = new MemoryStream();
            using (var w = XmlWriter.Create(stream, settings))
            {
                w.WriteStartElement("soap", "Envelope", SoapNs);
                if (sessionId != null)
                {
                    // No empty Header: ADOMD.NET reads an empty one past the Body.
                    w.WriteStartElement("Header", SoapNs);
                    w.WriteStartElement("Session", XmlaNs);
                    w.WriteAttributeString("SessionId", sessionId);
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                w.WriteStartElement("Body", SoapNs);
                if (request.Name.LocalName == "Discover")
                {
                    string requestType = (string)request.Element(xmla + "RequestType") ?? "";
                    var restrictions = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                    var list = request.Descendants(xmla + "RestrictionList").FirstOrDefault();
                    if (list != null)
                        foreach (var r in list.Elements())
                        {
                            var values = r.HasElements ? r.Elements().Select(v => v.Value).ToList() : new List<string> { r.Value };
                            restrictions[r.Name.LocalName] = values;
                        }
                    var rowset = Rowsets.Build(_catalog, requestType, restrictions);
                    w.WriteStartElement("DiscoverResponse", XmlaNs);
                    w.WriteStartElement("return", XmlaNs);
                    rowset.Write(w);
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                else if (request.Name.LocalName == "Execute")
                {
                    string statement = (string)request.Descendants(xmla + "Statement").FirstOrDefault() ?? "";
                    w.WriteStartElement("ExecuteResponse", XmlaNs);
                    w.WriteStartElement("return", XmlaNs);
                    if (statement.Trim().Length == 0)
                    {
                        // An empty command (sent when a session is begun or ended) answers an empty result.
                        w.WriteStartElement("root", "urn:schemas-microsoft-com:xml-analysis:empty");
                        w.WriteEndElement();
                    }
                    else
                    {
                        string format;
                        properties.TryGetValue("Format", out format);
                        var cellSet = Mdx.Execute(_catalog, statement, string.Equals(format, "Tabular", StringComparison.OrdinalIgnoreCase));
                        cellSet.Write(w);
                    }
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                else
                {
                    throw new XmlaException("The '" + request.Name.LocalName + "' XMLA method is not supported by the SSAS stand-in.");
                }
                w.WriteEndElement();
                w.WriteEndElement();
            }
            if (Environment.GetEnvironmentVariable("SSAS_STANDIN_TRACE") != null) Console.WriteLine(">>> " + Encoding.UTF8.GetString(stream.ToArray()));
            return stream.ToArray();
        }

        /// <summary>An XMLA error as SSAS sends it: a SOAP fault whose detail holds the Error element.</summary>
        private static byte[] Fault(string message)
        {
            // Every error is sent with the same faultcode and ErrorCode, whatever went wrong,
            // whereas SSAS sends a code that matches each error.
            var doc = new XDocument(
                new XElement(XName.Get("Envelope", SoapNs), new XAttribute(XNamespace.Xmlns + "soap", SoapNs),
                    new XElement(XName.Get("Body", SoapNs),
                        new XElement(XName.Get("Fault", SoapNs),
                            new XElement("faultcode", "XMLAnalysisError.0xc10a0004"),
                            new XElement("faultstring", message),
                            new XElement("detail",
                                new XElement(XName.Get("Error", "urn:schemas-microsoft-com:xml-analysis:exception"),
                                    new XAttribute("ErrorCode", "3238658052"),
                                    new XAttribute("Description", message),
                                    new XAttribute("Source", "SSAS stand-in"),
                                    new XAttribute("HelpFile", "")))))));
            var stream = new MemoryStream();
            using (var w = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                doc.Save(w);
            return stream.ToArray();
        }
    }
}
