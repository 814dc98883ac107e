/*
 * Wraps a License from the licence pool with its allocation state (whether it is allocated and to
 * whom) and adds read-only properties that classify it. Every classifying property reads License
 * directly, so License must be set, by the constructor or by deserialization, before any of them
 * is used; a null License makes them throw NullReferenceException. LicenseType takes its text from
 * a static dictionary built by reflection over the LicenseCapabilities enum's public static
 * fields. Each entry uses the field's LicenseLabel attribute when present and otherwise its
 * EnumLabel attribute.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.Attributes;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared
{
    /// <summary>
    /// Only members marked DataMember go over the wire, so the computed properties below are
    /// recalculated on each side from License.
    /// </summary>
    [DataContract(Namespace = Constants.Namespace)]
    public class LicensePoolLicense
    {
        [DataMember] public License License { get; set; }

        [DataMember] public bool Allocated { get; set; }
        [DataMember] public string AllocatedTo { get; set; }

        #region LABELS
        /// <summary>
        /// Dictionary containing mapping of License Capabilities to labels
        /// </summary>
        public static Dictionary<LicenseCapabilities, string> LicenseCapabilitiesLabel = typeof(LicenseCapabilities).GetFields(BindingFlags.Static | BindingFlags.Public)
                            .ToDictionary(field => ((CyriRen.Atlas6.Common.PCL.LicenseCapabilities)field.GetValue(null)),
                                field => field.GetCustomAttribute<LicenseLabelAttribute>() == null ? (field.GetCustomAttribute<EnumLabelAttribute>().Label) : (field.GetCustomAttribute<LicenseLabelAttribute>().Label));

        #endregion

        #region PROPERTIES

        public bool Designer => License.LicenseCapabilities == LicenseCapabilities.Designer;

        public bool Standard => License.LicenseCapabilities == LicenseCapabilities.Standard;

        /// <summary>
        /// Any positive ConcurrentUserLimit counts as concurrent; zero or a negative limit does
        /// not.
        /// </summary>
        public bool Concurrent => License.ConcurrentUserLimit > 0;

        /// <summary>
        /// True only when the capability is one of the eight values in Servers, found by a linear
        /// scan of the array.
        /// </summary>
        public bool Server => Servers.Contains(License.LicenseCapabilities);

        /// <summary>
        /// Every LicType other than Trial counts as production.
        /// </summary>
        public bool IsProductionLiense => License.LicenseType != LicType.Trial;

        public string LicenseType
        {
            get
            {
                // A capability value with no entry in the label dictionary gives null instead of
                // throwing KeyNotFoundException.
                if (LicenseCapabilitiesLabel.ContainsKey(License.LicenseCapabilities))
                {
                    return LicenseCapabilitiesLabel[License.LicenseCapabilities];
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion

        #region PRIVATE METHODS
        private static readonly LicenseCapabilities[] Servers =
        {
            LicenseCapabilities.Development,
            LicenseCapabilities.DevelopmentAndProduction,
            LicenseCapabilities.DevelopmentNFR,
            LicenseCapabilities.DevelopmentTrial,
            LicenseCapabilities.RDComplete,
            LicenseCapabilities.Runtime,
            LicenseCapabilities.RuntimeNFR,
            LicenseCapabilities.RuntimeTrial,
        };
        #endregion

        /// <summary>
        /// Allocated stays false and AllocatedTo stays null until a caller sets them.
        /// </summary>
        public LicensePoolLicense(License license)
        {
            License = license;
        }
    }
}
