// Stands in for the vendor's licensing web service host: serves RefusingLicensingService on loopback at the
// appSettings "Address" (default http://localhost:9606), endpoints "1" and "2" as LicUtil addresses them,
// WSHttpBinding without security (the DisableSecurity setting of the management service).
using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using CyriRen.Atlas6.LicensingContracts;

namespace LicensingService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : (ConfigurationManager.AppSettings["Address"] ?? "http://localhost:9606");
            var host = new ServiceHost(new RefusingLicensingService(), new Uri(address.TrimEnd('/') + "/"));
            host.AddServiceEndpoint(typeof(ILicensingService), new WSHttpBinding(SecurityMode.None), "1");
            host.AddServiceEndpoint(typeof(ILicensingService), new WSHttpBinding(SecurityMode.None), "2");
            host.Open();
            Console.WriteLine("Licensing service stand-in (always refuses) listening at {0}", address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
