// Stand-in for the HubSpot REST API host (api.hubapi.com): serves the legacy properties v1,
// contacts v1, companies v2 and deals v1 endpoints that the HubSpot data service reads, on
// loopback, from a JSON data file.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading;

namespace HubSpotApi
{
    internal static class Program
    {
        /// <summary>
        /// HubSpotApi.exe [port] [datafile]; missing arguments come from the Port / DataFile settings.
        /// </summary>
        private static int Main(string[] args)
        {
            string portText = args.Length > 0 ? args[0] : (ConfigurationManager.AppSettings["Port"] ?? "5077");
            string dataFile = args.Length > 1 ? args[1] : (ConfigurationManager.AppSettings["DataFile"] ?? "hubspot-data.json");
            if (!int.TryParse(portText, out int port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine("Invalid port: " + portText);
                return 2;
            }

            if (!Path.IsPathRooted(dataFile) && !File.Exists(dataFile))
            {
                // A relative name that is not in the working folder is looked for beside the program.
                dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dataFile);
            }

            DataStore store;
            try
            {
                store = DataStore.Load(dataFile);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Cannot load data file " + dataFile + ": " + ex.Message);
                return 3;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            var router = new Router(store);
            Console.WriteLine("HubSpot API stand-in listening on http://127.0.0.1:" + port + "/ (data: " + dataFile + ")");

            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    break;
                }

                ThreadPool.QueueUserWorkItem(_ => router.Handle(context));
            }

            return 0;
        }
    }
}
