/*
 * Works out what the ribbon should offer from the user's license, asking the client service for it
 * and falling back to a local license file. Each answer is stored in a nullable field on first
 * request, so later calls on the same instance reuse it instead of fetching the license again.
 */
using System;
using System.Xml;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Contracts.Contract;

namespace CyriRen.Atlas6.AddIn.Base
{
    public class AtlasRibbonCapabilities
    {
        private bool? _isExcelOnly;
        private int? _atlasLicCapability;
        private bool? _isUploadSupported;
        private readonly IAtlasClientService _client;

        public AtlasRibbonCapabilities(IAtlasClientService client)
        {
            _client = client;
        }

        protected IAtlasClientService Client
        {
            get { return _client; }
        }

        private int GetAtlasCapabilities()
        {

            // Takes the LicenseCapabilities element text, or the default "1" when no license
            // document is available. Non-numeric text makes Convert.ToInt16 throw a
            // FormatException.
            if (!_atlasLicCapability.HasValue)
            {
                // start of capability matrix
                //Full functionality       Roles Functionality   View Functionality   EXCEL only Functionality
                //AtlasLicCapability = 0   AtlasLicCapability  = 1     AtlasLicCapability = 2


                // If no license matched the server code in the client database, then the
                // license information will be unavailable for this user
                string strLicCapability = "1";
                XmlDocument licenseDoc = GetLicense();
                if (licenseDoc != null)
                {
                    strLicCapability = licenseDoc.GetElementsByTagName("LicenseCapabilities")[0].InnerText;
                }

                _atlasLicCapability = Convert.ToInt16(strLicCapability);
            }

            return _atlasLicCapability.Value;
        }

        private XmlDocument GetLicense()
        {
            XmlDocument doc;

            // A null license from the service loads the local license file and calls
            // SaveDate(false); otherwise the service's license XML string is parsed.
            License license = Client.GetLicense();
            if (license == null)
            {
                doc = LicUtil.GetLicenseFile();
                LicUtil.SaveDate(false);
            }
            else
            {
                doc = new XmlDocument();
                doc.LoadXml(license.LicenseDoc);
            }

            return doc;
        }
        public bool IsExcelClientOnly()
        {
            if (!_isExcelOnly.HasValue)
            {
                // True only when the capability value is 2, so values 0 and 1 both give false.
                _isExcelOnly = GetAtlasCapabilities() == 2;
            }
            return _isExcelOnly.Value;
        }

        public bool IsUploadEnabled()
        {
            // Cached after the first call, so this method fetches the license at most once per
            // instance.
            if (!_isUploadSupported.HasValue)
            {
                XmlDocument licenseDoc = GetLicense(); //License Capabilities
                _isUploadSupported = true;
            }
            return _isUploadSupported.Value;
        }
    }
}
