/*
 * Exposes the licensing service's three operations as a WCF client, forwarding each call's
 * arguments unchanged over the ClientBase channel and returning the service's reply.
 */
using System.ServiceModel;
using System.Xml;

using CyriRen.Atlas40.LicensingContracts;

namespace CyriRen.Atlas40.LicensingProxy
{
    public class LicensingClient : ClientBase<ILicensingService>
    {
        /// <summary>
        /// Takes binding and address from the application's configured endpoint for this contract.
        /// </summary>
        public LicensingClient() { }
        /// <summary>
        /// Uses the supplied binding and address instead of configuration.
        /// </summary>
        public LicensingClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public bool IsValidLicense(string companyName, string licenseKey)
        {
            return Channel.IsValidLicense(companyName, licenseKey);
        }

        public XmlElement ActivateLicense(string hardwareId, string licenseKey, string buildNum, object[] param)
        {
            return Channel.ActivateLicense(hardwareId, licenseKey, buildNum, param);
        }

        public XmlElement UpdateLicense(XmlElement licenseEle, string buildNum, object[] param)
        {
            return Channel.UpdateLicense(licenseEle, buildNum, param);
        }
    }
}
