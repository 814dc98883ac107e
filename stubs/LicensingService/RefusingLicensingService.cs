// Stands in for the vendor's licensing web service (contract ILicensingService, reached by 049 LicUtil through
// 062 LicensingClient). It never grants a licence: activation returns no licence (LicUtil reports "Incorrect
// activation key"), an update answers with an ErrorMsg, a key is never valid and no related licences are given.
using System;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;
using CyriRen.Atlas6.LicensingContracts;

namespace LicensingService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RefusingLicensingService : ILicensingService
    {
        public const string RefusalMessage = "The licensing service refused the request: this installation cannot be licensed.";

        public bool IsValidLicense(string companyName, string licenseKey)
        {
            Log("IsValidLicense", licenseKey);
            return false;
        }

        public XmlElement ActivateLicense(string hardwareId, string licenseKey, string buildNum, object[] param)
        {
            Log("ActivateLicense", licenseKey);
            return null;
        }

        public XmlElement UpdateLicense(XmlElement licenseEle, string buildNum, object[] param)
        {
            Log("UpdateLicense", null);
            var doc = new XmlDocument();
            doc.LoadXml("<License><ErrorMsg /></License>");
            doc.DocumentElement["ErrorMsg"].InnerText = RefusalMessage;
            return doc.DocumentElement;
        }

        public XElement GetRelatedLicenses(XmlElement licenseEle)
        {
            Log("GetRelatedLicenses", null);
            return null;
        }

        private static void Log(string operation, string licenseKey)
        {
            Console.WriteLine("{0:u} {1}({2}): refused", DateTime.Now, operation, licenseKey);
        }
    }
}
