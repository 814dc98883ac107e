// The vendor's licensing web service contract (the CyriRen.Atlas40.LicensingContracts assembly is not
// part of this tree); written from the calls LicensingClient makes on its channel.
using System.ServiceModel;
using System.Xml;

namespace CyriRen.Atlas40.LicensingContracts
{
    [ServiceContract]
    public interface ILicensingService
    {
        [OperationContract]
        bool IsValidLicense(string companyName, string licenseKey);

        [OperationContract]
        XmlElement ActivateLicense(string hardwareId, string licenseKey, string buildNum, object[] param);

        [OperationContract]
        XmlElement UpdateLicense(XmlElement licenseEle, string buildNum, object[] param);
    }
}
