/*
 * Forwards each licensing operation unchanged to the WCF channel that ClientBase opens for the
 * licensing contract, so callers reach the remote service through ordinary method calls.
 */
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using CyriRen.Atlas6.LicensingContracts;
 
namespace CyriRen.Atlas6.LicensingProxy {
    public class LicensingClient : ClientBase<ILicensingService>, ILicensingService {
        /// <summary>
        /// Takes the endpoint and binding for the contract from the application's configuration
        /// file.
        /// </summary>
        public LicensingClient() {
        }

        /// <summary>
        /// Takes the binding and address from the caller, bypassing configuration.
        /// </summary>
        public LicensingClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public bool IsValidLicense(string companyName, string licenseKey) {
            return Channel.IsValidLicense(companyName, licenseKey);
        }

        public XmlElement ActivateLicense(string hardwareId, string licenseKey, string buildNum, object[] param) {
            return Channel.ActivateLicense(hardwareId, licenseKey, buildNum, param);
        }

        /// <summary>
        /// The caller supplies the license XML element to be updated.
        /// </summary>
        public XmlElement UpdateLicense(XmlElement licenseEle, string buildNum, object[] param) {
            return Channel.UpdateLicense(licenseEle, buildNum, param);
        }

        public XElement GetRelatedLicenses(XmlElement licenseEle) {
            return Channel.GetRelatedLicenses(licenseEle);
        }
    }
}
