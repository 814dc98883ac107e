/*
 * Turns a flat list of License objects into a LicensePool XML tree and back again. ToXml sorts
 * each license into a container element chosen by its LicenseCapabilities, and for Designer and
 * Standard also by whether it has a concurrent user limit. Each container carries one shared
 * ConcurrentLimit attribute instead of per-license limits. FromXml reads the same container names
 * and hands each one to ExtractLicenseKeysFromNode, which rebuilds License objects that hold only
 * the key, capability, type, limit and two restriction flags. Every other License property is lost
 * on a round trip.
 */
namespace CyriRen.Atlas6.Common.LicensingUtilities
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    using CyriRen.Atlas6.Common.Exceptions;
    using CyriRen.Atlas6.Common.PCL;

    /// <summary>
    /// Holding class for converting a collection of licenses to xml and vise versa
    /// </summary>
    public static class LicensePool
    {
        /// <summary>
        /// Converts the licenses to xml
        /// </summary>
        /// <param name="licenses">The licenses.</param>
        /// <returns></returns>
        public static XElement ToXml(IList<License> licenses)
        {
            // One container per bucket; the element names here must match those FromXml looks up,
            // or licenses in a renamed container are silently dropped when read back.
            var root = new XElement("LicensePool");
            var designerNamedUser = new XElement("DesignerNamedUser");
            var designerConcurrent = new XElement("DesignerConcurrent");
            var standardNamedUser = new XElement("StandardNamedUser");
            var standardConcurrent = new XElement("StandardConcurrent");
            var mobileConcurrent = new XElement("MobileConcurrent");
            var dynamicsAx = new XElement("DynamicsAx");
            var database = new XElement("Database");
            var ssasCubes = new XElement("SSASCubes");
            var crm = new XElement("Crm");
            var hubSpot = new XElement("HubSpot");
            var onlineAnalytics = new XElement("OData");
            // Each bucket keeps a single limit, not a sum: a later license in the same bucket
            // overwrites it. Two Designer licenses with limits 5 and 10 give ConcurrentLimit="10",
            // and both come back from FromXml with 10.
            var designerConcurrentLimit = 0;
            var standardConcurrentLimit = 0;
            var mobileConcurrentLimit = 0;

            foreach (var license in licenses)
            {
                // XAttribute rejects a null value, so a license with a null LicenseKey throws here
                // instead of being skipped.
                var licenseNode = new XElement("License", new XAttribute("Key", license.LicenseKey));
                licenseNode.Add(new XAttribute("LicenseType", license.LicenseType));

                // A capability value with no case below falls through the switch, so that license
                // is left out of the output.
                switch (license.LicenseCapabilities)
                {
                    case LicenseCapabilities.Designer:
                        
                        // Only Designer and Standard licenses get the DisableUpload and
                        // DisableAutomation attributes; other buckets read back with both flags
                        // false.
                        licenseNode.Add(new XAttribute("DisableUpload", license.DisableUpload));
                        licenseNode.Add(new XAttribute("DisableAutomation", license.DisableAutomation));
                        // A positive limit marks a concurrent license; zero or a negative value
                        // puts it in the named-user bucket.
                        if (license.ConcurrentUserLimit > 0)
                        {
                            designerConcurrent.Add(licenseNode);
                            designerConcurrentLimit = license.ConcurrentUserLimit;
                        }
                        else
                        {
                            designerNamedUser.Add(licenseNode);    
                        }
                        
                        break;

                    case LicenseCapabilities.Standard:

                        licenseNode.Add(new XAttribute("DisableUpload", license.DisableUpload));
                        licenseNode.Add(new XAttribute("DisableAutomation", license.DisableAutomation));
                        if (license.ConcurrentUserLimit > 0)
                        {
                            standardConcurrent.Add(licenseNode);
                            standardConcurrentLimit = license.ConcurrentUserLimit;
                        }
                        else
                        {
                            standardNamedUser.Add(licenseNode);
                        }
                        
                        break;

                    case LicenseCapabilities.MobileOnly:
                        
                        // Mobile licenses always go in the concurrent bucket, whatever their
                        // limit, and the limit is copied even when it is zero.
                        mobileConcurrent.Add(licenseNode);
                        mobileConcurrentLimit = license.ConcurrentUserLimit;
                        break;

                    case LicenseCapabilities.DynamicsAx:
                        
                        dynamicsAx.Add(licenseNode);
                        break;

                    case LicenseCapabilities.Database:
                        
                        database.Add(licenseNode);
                        break;

                    case LicenseCapabilities.SSASCubes:
                        
                        ssasCubes.Add(licenseNode);
                        break;

                    case LicenseCapabilities.CRM:
                        crm.Add(licenseNode);
                        break;

                    case LicenseCapabilities.HubSpot:
                        hubSpot.Add(licenseNode);
                        break;

                    case LicenseCapabilities.OData:
                        onlineAnalytics.Add(licenseNode);
                        break;
                }
            }
            // The limit attribute is written only when positive, so a bucket with no concurrent
            // licenses carries no ConcurrentLimit.
            if (designerConcurrentLimit > 0)
            {
                designerConcurrent.Add(new XAttribute("ConcurrentLimit", designerConcurrentLimit));
            }
            if (standardConcurrentLimit > 0)
            {
                standardConcurrent.Add(new XAttribute("ConcurrentLimit", standardConcurrentLimit));
            }
            // Unlike the designer and standard buckets, the mobile container always gets
            // ConcurrentLimit, even with 0; FromXml treats 0 as no limit.
            mobileConcurrent.Add(new XAttribute("ConcurrentLimit", mobileConcurrentLimit));

            // These five containers are always emitted, even when empty, so a consumer can rely on
            // them being present.
            root.Add(designerNamedUser);
            root.Add(designerConcurrent);
            root.Add(standardNamedUser);
            root.Add(standardConcurrent);
            root.Add(mobileConcurrent);
            // The remaining buckets appear only when they hold at least one license.
            if (dynamicsAx.HasElements)
            {
                root.Add(dynamicsAx);
            }
            if (database.HasElements)
            {
                root.Add(database);
            }
            if (ssasCubes.HasElements)
            {
                root.Add(ssasCubes);
            }
            if (crm.HasElements)
            {
                root.Add(crm);
            }
            if (hubSpot.HasElements)
            {
                root.Add(hubSpot);
            }
            if (onlineAnalytics.HasElements)
            {
                root.Add(onlineAnalytics);
            }
            return root;
        }

        /// <summary>
        /// Converts the xml to a collection of licenses.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <returns></returns>
        public static IList<License> FromXml(XElement root)
        {
            // Output order follows container order, not the order ToXml received, so callers
            // should not rely on list position.
            IList<License> licenses = new List<License>();
            var designerNamedUserContainer = root.Element("DesignerNamedUser");
            // A missing or empty container is skipped, so an empty LicensePool element yields an
            // empty list.
            if ((designerNamedUserContainer != null) && (designerNamedUserContainer.HasElements))
            {
                // Named-user containers are read before the concurrent ones, unlike the order
                // ToXml writes them.
                ExtractLicenseKeysFromNode(licenses, designerNamedUserContainer, LicenseCapabilities.Designer);
            }
            var standardNamedUserContainer = root.Element("StandardNamedUser");
            if ((standardNamedUserContainer != null) && (standardNamedUserContainer.HasElements))
            {
                ExtractLicenseKeysFromNode(licenses, standardNamedUserContainer, LicenseCapabilities.Standard);
            }
            var designerConcurrentContainer = root.Element("DesignerConcurrent");
            if ((designerConcurrentContainer != null) && (designerConcurrentContainer.HasElements))
            {
                ExtractLicenseKeysFromNode(licenses, designerConcurrentContainer, LicenseCapabilities.Designer);
            }
            var standardConcurrentContainer = root.Element("StandardConcurrent");
            if ((standardConcurrentContainer != null) && (standardConcurrentContainer.HasElements))
            {
                ExtractLicenseKeysFromNode(licenses, standardConcurrentContainer, LicenseCapabilities.Standard);
            }
            var mobileConcurrentContainer = root.Element("MobileConcurrent");
            if ((mobileConcurrentContainer != null) && (mobileConcurrentContainer.HasElements))
            {
                ExtractLicenseKeysFromNode(licenses, mobileConcurrentContainer, LicenseCapabilities.MobileOnly);
            }
            var dynamicsAxContainer = root.Element("DynamicsAx");
            if ((dynamicsAxContainer != null) && (dynamicsAxContainer.HasElements))
            {
                ExtractLicenseKeysFromNode(licenses, dynamicsAxContainer, LicenseCapabilities.DynamicsAx);
            }
            var databaseContainer = root.Element("Database");
            if ((databaseContainer != null) && (databaseContainer.HasElements))
            {
                ExtractLicenseKeysFromNode(licenses, databaseContainer, LicenseCapabilities.Database);
            }
            var ssasCubesContainer = root.Element("SSASCubes");
            if ((ssasCubesContainer != null) && (ssasCubesContainer.HasElements))
            {
                ExtractLicenseKeysFromNode(licenses, ssasCubesContainer, LicenseCapabilities.SSASCubes);
            }
            var crmContainer = root.Element("Crm");
            if ((crmContainer != null) && (crmContainer.HasElements))
            {
                ExtractLicenseKeysFromNode(licenses, crmContainer, LicenseCapabilities.CRM);
            }
            var hubSpotContainer = root.Element("HubSpot");
            if ((hubSpotContainer != null) && (hubSpotContainer.HasElements))
            {
                ExtractLicenseKeysFromNode(licenses, hubSpotContainer, LicenseCapabilities.HubSpot);
            }
            var onlineAnalyticsContainer = root.Element("OData");
            if ((onlineAnalyticsContainer != null) && (onlineAnalyticsContainer.HasElements))
            {
                ExtractLicenseKeysFromNode(licenses, onlineAnalyticsContainer, LicenseCapabilities.OData);
            }
            return licenses;
        }

        /// <summary>
        /// Extracts the license keys from node.
        /// </summary>
        /// <param name="licenses">The licenses collection.</param>
        /// <param name="licenseContainer">The license container.</param>
        /// <param name="licenseCapabilities">The license capabilities.</param>
        private static void ExtractLicenseKeysFromNode(IList<License> licenses, XElement licenseContainer, LicenseCapabilities licenseCapabilities)
        {
            // The container's ConcurrentLimit applies to every license inside it; without the
            // attribute each license gets 0.
            var concurrentUserLimit = 0;

            var concurrentUserLimitAttribute = licenseContainer.Attribute("ConcurrentLimit");
            // int.Parse throws on a non-numeric limit; a zero or negative value leaves the limit
            // at 0.
            if ((concurrentUserLimitAttribute != null) && (int.Parse(concurrentUserLimitAttribute.Value) > 0))
            {
                concurrentUserLimit = int.Parse(concurrentUserLimitAttribute.Value);
            }

            foreach (var license in licenseContainer.Elements("License"))
            {
                var disableUpload = false;
                var disableAutomation = false;

                var licenseIdAttribute = license.Attribute("Key");
                var licenseTypeAttribute = license.Attribute("LicenseType");
                // A missing LicenseType falls back to the enum default; an unknown name makes
                // Enum.Parse throw.
                var licType = licenseTypeAttribute != null ? (LicType)System.Enum.Parse(typeof(LicType), licenseTypeAttribute.Value) : default(LicType);

                var disableUploadAttribute = license.Attribute("DisableUpload");
                // The flag is set only when the attribute parses as true; a missing attribute or
                // "false" leaves it false, and text that is not a boolean throws.
                if (disableUploadAttribute != null && bool.Parse(disableUploadAttribute.Value))
                {
                    disableUpload = bool.Parse(disableUploadAttribute.Value);
                }

                var disableAutomationAttribute = license.Attribute("DisableAutomation");
                if (disableAutomationAttribute != null && bool.Parse(disableAutomationAttribute.Value))
                {
                    disableAutomation = bool.Parse(disableAutomationAttribute.Value);
                }
                
                // Entries with no Key or an empty Key are dropped, and so are their other
                // attributes.
                if (licenseIdAttribute != null && !string.IsNullOrEmpty(licenseIdAttribute.Value))
                {
                    // The parameterless constructor first sets a Trial type, an empty company name
                    // and the current build number; the initializer then replaces the type with
                    // the parsed value.
                    licenses.Add(
                        new License()
                        {
                            LicenseKey = licenseIdAttribute.Value,
                            LicenseCapabilities = licenseCapabilities,
                            ConcurrentUserLimit = concurrentUserLimit,
                            LicenseType = licType,
                            DisableUpload = disableUpload,
                            DisableAutomation = disableAutomation
                        });
                }
            }
        }
    }
}
