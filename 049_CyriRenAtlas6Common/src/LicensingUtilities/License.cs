namespace CyriRen.Atlas6.Common.LicensingUtilities
{
    using System;
    using System.ComponentModel;
    using System.Linq;

    using CyriRen.Atlas6.Common.Exceptions;
    using CyriRen.Atlas6.Common.PCL;

    using System.Xml.Linq;

    /// <summary>
    /// Wraps an XML license document
    /// </summary>
    public class License
    {
        /// <summary>
        /// Constructs the object.
        /// </summary>
        public License()
            : base()
        {
            // Only these three members get defaults. The other strings stay null and ExpiryDate
            // stays DateTime.MinValue.
            CompanyName = string.Empty;
            LicenseType = LicType.Trial;
            BuildNum = AtlasVersion.VersionNumber();
        }
        /// <summary>
        /// Constructs the object using an XML license document.
        /// </summary>
        /// <param name="licenseDoc"></param>
        /// <param name="errorMsg"></param>
        public License(string licenseDoc, string errorMsg = null)
        {
            // This constructor sets no defaults. Members the document does not supply keep null,
            // or the enum's zero value, which need not be Trial.
            LicenseDoc = licenseDoc;
            ErrorMsg = errorMsg;
            // Parse errors escape the constructor. Malformed XML throws XmlException, and bad
            // values throw FormatException or ArgumentException.
            FillObject();
        }

        /// <summary>
        /// Parses the xml doc and populates the local properties.
        /// </summary>
        private void FillObject()
        {
            // A null or empty document leaves every member at its default.
            if (!string.IsNullOrEmpty(LicenseDoc))
            {
                // Only an unqualified root named License is read; any other root leaves everything
                // unset. DateCreated, DateActivated, NumActivation, MaxActivation and Enabled are
                // never read here.
                var document = XDocument.Parse(LicenseDoc).Element("License");
                if (document != null)
                {
                    if (document.Element("HardwareId") != null) HardwareId = document.Element("HardwareId").Value;
                    if (document.Element("LicenseKey") != null) LicenseKey = document.Element("LicenseKey").Value;
                    if (document.Element("LicenseCompany") != null) CompanyName = document.Element("LicenseCompany").Value;
                    // Parsed by name, case-sensitively. An unknown name throws ArgumentException.
                    if (document.Element("LicenseType") != null) LicenseType = (LicType)Enum.Parse(typeof(LicType), document.Element("LicenseType").Value);
                    // The element holds a tick count of 100-nanosecond units since 0001-01-01,
                    // with an unspecified Kind. For example, "864000000000" gives 0001-01-02.
                    // Values outside the DateTime range throw ArgumentOutOfRangeException.
                    if (document.Element("ExpiryDate") != null) ExpiryDate = new DateTime(long.Parse(document.Element("ExpiryDate").Value));
                    if (document.Element("FirstName") != null) FirstName = document.Element("FirstName").Value;
                    if (document.Element("LastName") != null) LastName = document.Element("LastName").Value;
                    if (document.Element("Email") != null) Email = document.Element("Email").Value;
                    if (document.Element("BuildNumber") != null) BuildNum = document.Element("BuildNumber").Value;
                    // Stored as an integer, unlike LicenseType, which is stored by name. A name
                    // here throws FormatException, and an undefined number is cast without a
                    // check.
                    if (document.Element("LicenseCapabilities") != null) LicenseCapabilities = (LicenseCapabilities)int.Parse(document.Element("LicenseCapabilities").Value);
                    if (document.Element("MachineUserName") != null) MachineUserName = document.Element("MachineUserName").Value;
                    if (document.Element("MachineUserDomainName") != null) MachineUserDomainName = document.Element("MachineUserDomainName").Value;
                    if (document.Element("ConcurrentUserLimit") != null) ConcurrentUserLimit = int.Parse(document.Element("ConcurrentUserLimit").Value);
                    // bool.Parse accepts "true" and "false" in any case and throws FormatException
                    // on anything else.
                    if (document.Element("DisableUpload") != null) DisableUpload = bool.Parse(document.Element("DisableUpload").Value);
                    if (document.Element("DisableAutomation") != null) DisableAutomation = bool.Parse(document.Element("DisableAutomation").Value);

                }
            }
        }

        /// <summary>
        /// Gets or sets the license document xml.
        /// </summary>
        public string LicenseDoc { get; set; }

        /// <summary>
        /// Gets or sets the license error message (if any).
        /// </summary>
        public string ErrorMsg { get; set; }

        #region Serialized from XML license doc
        /// <summary>
        /// Gets or sets the date created.
        /// </summary>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Gets or sets the type of license.
        /// </summary>
        public LicType LicenseType { get; set; }

        /// <summary>
        /// Gets or sets the build number.
        /// </summary>
        public string BuildNum { get; set; }

        /// <summary>
        /// Gets or sets the name of the company.
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Gets or sets the license key.
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        /// Gets or sets the hardware id.
        /// </summary>
        public string HardwareId { get; set; }

        /// <summary>
        /// Gets or sets the date activated.
        /// </summary>
        public DateTime? DateActivated { get; set; }

        /// <summary>
        /// Gets or sets the expiry date.
        /// </summary>
        public DateTime ExpiryDate { get; set; }

        /// <summary>
        /// Gets or sets the num activation.
        /// </summary>
        public int NumActivation { get; set; }

        /// <summary>
        /// Gets or sets the max activation.
        /// </summary>
        public int MaxActivation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this license is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the first name of the license owner.
        /// </summary>
        public String FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name of the license owner.
        /// </summary>
        public String LastName { get; set; }

        /// <summary>
        /// Gets or sets the email of the license owner.
        /// </summary>
        public String Email { get; set; }

        /// <summary>
        /// Whether a license restricts content upload using this license
        /// </summary>
        public bool DisableUpload { get; set; }

        /// <summary>
        /// Whether a license restricts automation
        /// </summary>
        public bool DisableAutomation { get; set; }

        /// <summary>
        /// Gets or sets the license capabilities
        /// </summary>
        public LicenseCapabilities LicenseCapabilities { get; set; }
        /// <summary>
        /// Gets or sets the machine user name
        /// </summary>
        public string MachineUserName { get; set; }
        /// <summary>
        /// Gets or sets the machine user domain name
        /// </summary>
        public string MachineUserDomainName { get; set; }
        /// <summary>
        /// Gets or sets the number of concurrent users (if applicable)
        /// </summary>
        public int ConcurrentUserLimit { get; set; }
        #endregion
    }
}
