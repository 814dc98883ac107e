/*
 * Carries licence data between client, server service and licensing server as a data contract. One
 * constructor makes a default trial licence stamped with the running build number. One wraps a
 * licence document and reads its details from it. One takes every activation field directly.
 * FillObject reads each known element of the XML document and keeps the property's current value
 * when that element is missing.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;

namespace CyriRen.Atlas40.AtlasCommon.LicensingUtilities
{
    /// <summary>
    /// A licence as it travels between client, server service and licensing server: the details
    /// sent for activation or validation, and on the way back the signed licence document with
    /// the error message (null when the licence passed every check).
    /// </summary>
    [Serializable]
    [DataContract]
    public class License
    {
        /// <summary>
        /// These are the defaults a new licence request starts from: an empty company name, a trial
        /// type, and the build number of the running version.
        /// </summary>
        public License()
        {
            CompanyName = string.Empty;
            LicenseType = LicType.Trial;
            BuildNum = AtlasVersion.VersionNumber();
        }

        /// <summary>
        /// Wraps a licence document returned by LicUtil; the details it carries are read from it.
        /// </summary>
        public License(string licenseDoc, string errorMsg)
        {
            LicenseDoc = licenseDoc;
            ErrorMsg = errorMsg;
            // FillObject must run after LicenseDoc is set, since it reads that property. Every
            // other property starts unset, so a missing string element leaves that property null.
            FillObject();
        }

        /// <summary>
        /// Builds the details a client sends for activation.
        /// </summary>
        public License(string errorMsg, string companyName, DateTime dateCreated, int numActivation, int maxActivation,
                       bool enabled, string hardwareId, string licenseKey, DateTime expiryDate, LicType licenseType,
                       string buildNum, bool isInVirtualMachine, bool disableUpload, bool serverBasedLicensing,
                       bool cloudBasedLicensing, string machineUserName, int concurrentUserLimit)
        {
            ErrorMsg = errorMsg;
            CompanyName = companyName;
            DateCreated = dateCreated;
            NumActivation = numActivation;
            MaxActivation = maxActivation;
            Enabled = enabled;
            HardwareId = hardwareId;
            LicenseKey = licenseKey;
            ExpiryDate = expiryDate;
            LicenseType = licenseType;
            BuildNum = buildNum;
            IsInVirtualMachine = isInVirtualMachine;
            DisableUpload = disableUpload;
            ServerBasedLicensing = serverBasedLicensing;
            CloudBasedLicensing = cloudBasedLicensing;
            MachineUserName = machineUserName;
            ConcurrentUserLimit = concurrentUserLimit;
        }

        private void FillObject()
        {
            // A null or empty document skips parsing, and the licence carries only the document
            // and the error message.
            if (string.IsNullOrEmpty(LicenseDoc)) return;

            XmlDocument doc = new XmlDocument();
            // Malformed XML makes LoadXml throw an XmlException, which leaves the constructor.
            doc.LoadXml(LicenseDoc);
            // The ?? keeps the current value only when the element is absent. An element that is
            // present but empty gives "", and that replaces the value.
            HardwareId = Text(doc, LicUtil.HARDWARE_ID_XML_ELEMENT) ?? HardwareId;
            LicenseKey = Text(doc, LicUtil.LICENSE_KEY_XML_ELEMENT) ?? LicenseKey;
            FirstName = Text(doc, LicUtil.FIRST_NAME_XML_ELEMENT) ?? FirstName;
            LastName = Text(doc, LicUtil.LAST_NAME_XML_ELEMNET) ?? LastName;
            Email = Text(doc, LicUtil.EMAIL_XML_ELEMENT) ?? Email;
            BuildNum = Text(doc, LicUtil.BUILD_NO_XML_ELEMENT) ?? BuildNum;
            MachineUserName = Text(doc, LicUtil.MACHINE_USER_NAME) ?? MachineUserName;
            string value = Text(doc, LicUtil.LICENSE_TYPE_XML_ELEMENT);
            // Enum.Parse matches a LicType member name case-sensitively and also accepts a numeric
            // string. An unknown name throws an ArgumentException.
            if (value != null) LicenseType = (LicType)Enum.Parse(typeof(LicType), value);
            value = Text(doc, LicUtil.EXPIRY_DATE_XML_ELEMENT);
            // The expiry date is stored as a tick count, so "0" gives DateTime.MinValue. Text that
            // is not a number throws a FormatException.
            if (value != null) ExpiryDate = new DateTime(long.Parse(value));
            value = Text(doc, LicUtil.DISABLE_UPLOAD);
            // bool.Parse accepts "true" or "false" in any case, while "1" or "yes" throw a
            // FormatException.
            if (value != null) DisableUpload = bool.Parse(value);
            value = Text(doc, LicUtil.CONCURRENT_USER_LIMIT);
            if (value != null) ConcurrentUserLimit = int.Parse(value);
        }

        private static string Text(XmlDocument doc, string element)
        {
            // Takes the first element with this tag name anywhere in the document, at any depth.
            // The indexer yields null when there is no such element, which Text returns as null.
            XmlNode node = doc.GetElementsByTagName(element)[0];
            return node == null ? null : node.InnerText;
        }

        [DataMember] public string LicenseDoc { get; set; }
        [DataMember] public string ErrorMsg { get; set; }
        [DataMember] public string CompanyName { get; set; }
        [DataMember] public DateTime DateCreated { get; set; }
        [DataMember] public int NumActivation { get; set; }
        [DataMember] public int MaxActivation { get; set; }
        [DataMember] public bool Enabled { get; set; }
        [DataMember] public string HardwareId { get; set; }
        [DataMember] public string LicenseKey { get; set; }
        [DataMember] public DateTime ExpiryDate { get; set; }
        [DataMember] public LicType LicenseType { get; set; }
        [DataMember] public string BuildNum { get; set; }
        [DataMember] public bool IsInVirtualMachine { get; set; }
        [DataMember] public bool DisableUpload { get; set; }
        [DataMember] public bool ServerBasedLicensing { get; set; }
        [DataMember] public bool CloudBasedLicensing { get; set; }
        [DataMember] public string MachineUserName { get; set; }
        [DataMember] public int ConcurrentUserLimit { get; set; }
        [DataMember] public string FirstName { get; set; }
        [DataMember] public string LastName { get; set; }
        [DataMember] public string Email { get; set; }
    }
}
