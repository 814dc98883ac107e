using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommonClient;
namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Utility to get Atlas licensing details
    /// </summary>
    public static class AtlasLicence
    {
        /// <summary>
        /// License capabilites available in Atlas
        /// </summary>
        public enum AtlasLicenceCaps
        {
            Full,
            Runtime,
            Excel
        }

        /// <summary>
        /// Returns the license capabilities currently available
        /// </summary>
        public static AtlasLicenceCaps GetLicenceCapabilities(ClientServiceResilientProxy client)
        {
            // The licence value is matched to the enum's implicit values, Full = 0, Runtime = 1
            // and Excel = 2. Any other number throws.
            int licCaps;
            License licence = client.GetLicense();
            if (licence != null)
            {
                var licDoc = new System.Xml.XmlDocument();
                // With no resolver, LoadXml does not fetch any DTD or external entity the licence
                // document refers to.
                licDoc.XmlResolver = null;
                licDoc.LoadXml(licence.LicenseDoc);
                // Convert.ToInt16 throws on non-numeric text or values outside the short range.
                licCaps = Convert.ToInt16(licDoc.GetElementsByTagName("LicenseCapabilities")[0].InnerText);
            }
            else
            {
                //fall back to the licensing utility
                licCaps = LicUtil.GetLicCapabilities();
            }

            switch (licCaps)
            {
                case (int)AtlasLicenceCaps.Full:
                    return AtlasLicenceCaps.Full;
                case (int)AtlasLicenceCaps.Runtime:
                    return AtlasLicenceCaps.Runtime;
                case (int)AtlasLicenceCaps.Excel:
                    return AtlasLicenceCaps.Excel;
            }
            throw new Exception("Unknown licence type");
        }

        /// <summary>
        /// Returns if the current license is runtime only
        /// </summary>
        public static bool IsRuntimeLicence(ClientServiceResilientProxy client)
        {
            var caps = GetLicenceCapabilities(client);
            return caps == AtlasLicenceCaps.Runtime;
        }
    }


    /// <summary>
    /// A wrapper class for atlas label resource
    /// </summary>
    public static class AtlasLabelResource
    {
        private static string _language = "";

        private static Dictionary<string, Dictionary<string, string>> _labels = new Dictionary<string, Dictionary<string, string>>();

        private static ClientServiceResilientProxy _client;

        public static void Logon()
        {
        }

       
       /// <summary>
        /// Returns Atlas Label with the specified Key in the current language
        /// </summary>
        /// <param name="key">Atlas Label Key</param>
        /// <returns>The Atlas Label translation if one exist else the key itself</returns>
        public static string GetLabel(string key)
        {
            return GetLabel(key, _language);
        }

        /// <summary>
        /// Returns Atlas Label with the specified Key and language code
        /// </summary>
        /// <param name="key">Atlas Label Key</param>
        /// <param name="language">Atlas Label Language code</param>
        /// <returns>The Atlas Label translation if one exist else the key itself</returns>
        public static string GetLabel(string key, string language)
        {
            try
            {
                // If the service call fails, the failure is logged and the key itself is returned
                // as the label.
                return ClientService.Client(true).GetLabelByLanguage(key, language);
            }
            catch( Exception ex)
            {
                AtlasCommon.AtlasEventLog.Write("Get Label failed", ex);
            }
            return key;
        }

        public static Dictionary<string, string> GetLabels(string connectionName, List<string> labels, string language)
        {
            Dictionary<string, string> labelDictionary = null;
            try
            {
                // The service is called only if its endpoint is running. Otherwise the identity
                // fallback below is used.
                if (ClientService.Client(false).IsEndPointRunning())
                {
                    labelDictionary = ClientService.Client(false).GetLabelsByLanguage(connectionName, labels, language);
                }
            }
            catch (Exception ex)
            {
                AtlasCommon.AtlasEventLog.Write("Get Labels failed", ex);
            }
            finally
            {
                // This runs after a failed call, a stopped endpoint or a null result. Each key
                // maps to itself, so ["Save"] gives {"Save": "Save"}, and repeated keys collapse
                // into one entry.
                if (labelDictionary == null)
                {
                    labelDictionary = new Dictionary<string, string>();
                    foreach (string s in labels)
                    {
                        labelDictionary[s] = s;
                    }
                }
            }
            return labelDictionary;
        }

        public static Dictionary<string, string> GetLabels(List<string> labels)
        {
            return GetLabels(string.Empty, labels, null);
        }
        
    }
}
