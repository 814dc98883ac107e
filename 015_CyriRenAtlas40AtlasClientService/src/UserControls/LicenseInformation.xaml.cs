/*
 * Shows license, version, system, path and connection details for the Atlas client. On
 * construction it records whether the user is logged in, loads the localized caption text through
 * LabelResource, and fills the named XAML text blocks. The values are reloaded each time the
 * control becomes visible. License data comes from the server's license XML when logged in and
 * available; otherwise it comes from LicUtil. The logged-in flag and captions are static, so they
 * are shared by every instance, and the most recent constructor call decides them.
 */
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasClientServiceApp.Library.Common;
using CyriRen.Atlas40.AtlasClientServiceLibrary;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasContracts;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using System;
using System.Management;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace CyriRen.Atlas40.AtlasClientServiceApp.UserControls
{
    public partial class LicenseInformation : UserControl
    {
        #region Label Resources
        /// <summary>
        /// Label resource identifiers passed to LabelResource.GetLabels. They are also the keys
        /// used to read the returned dictionary.
        /// </summary>
        private static readonly string STRAPPLICATION_ID = "@SYS59107";
        private static readonly string STRLICENSEINFO_ID = "@SYS5916"; //License Information
        private static readonly string STRFIRSTNAME_ID = "@SYS79838"; //First Name
        private static readonly string STRLASTNAME_ID = "@SYS79844"; //Last Name
        private static readonly string STRVERSIONINFO_ID = "@SYS40867"; //Version Info
        private static readonly string STRCOMPANY_ID = "@SYS13342"; //Company
        private static readonly string STRVERSION_ID = "@SYS41323"; //Version
        private static readonly string STRBUILDNUMBER_ID = "@SYS26234"; //Build No.
        private static readonly string STRWEBSITE_ID = "@SYS60060"; //Website
        private static readonly string STRSYSTEMINFORMATION_ID = "@SYS40147"; //System Information
        private static readonly string STROS_ID = "@SYS52522"; //OS
        private static readonly string STRMEMORY_ID = "@SYS67926"; //Memory
        private static readonly string STRPATH_ID = "@SYS7406"; //Path
        private static readonly string STRDISCLAIMERINFO_ID = "@SYS108988"; //Disclaimer text
        private static readonly string STRCONNECTION_ID = "@SYS74754"; //Connection
        private static readonly string STRCONFIGURATION_ID = "@SYS53395"; //Configuration
        private static readonly string STRSERVERNAME_ID = "@SYS74334"; //Server Name
        private static readonly string STRPORTNUMBER_ID = "@SYS89470"; //Port Number

        /// <summary>
        /// Localized captions filled by SetLabels, only when logged in. Until then they stay null.
        /// </summary>
        private static string _strApplication;
        private static string _strLicenseInfo;
        private static string _strFirstName;
        private static string _strLastName;
        private static string _strVersionInfo;
        private static string _strCompany;
        private static string _strVersion;
        private static string _strBuildNumber;
        private static string _strWebsite;
        private static string _strSystemInformation;
        private static string _strOs;
        private static string _strMemory;
        private static string _strPath;
        private static string _strDisclaimerInfo;
        /// <summary>
        /// Fixed English captions, used without a label lookup.
        /// </summary>
        private static readonly string strHardDisk = "Hard disks";
        private static readonly string strLocalPath = "Local path";
        private static readonly string strSharedPath = "Shared path";
        private static readonly string strDisclaimer = "Disclaimer";
        private static string _strConnection;
        private static string _strConfiguration;
        private static string _strServerName;
        private static string _strPortNumber;

        /// <summary>
        /// Total installed memory in gigabytes, computed once per process in the static
        /// constructor.
        /// </summary>
        private static double _physicalMemory;
        private static bool _loggedIn;
        #endregion

        protected static bool LoggedIn { get { return _loggedIn; } set { _loggedIn = value; } }

        /// <summary>
        /// Fetches all eighteen identifiers in one GetLabels call and then indexes the result by
        /// each identifier. When LoggedIn is false the cached captions are left as they were.
        /// </summary>
        private static void SetLabels()
        {
            if (LoggedIn)
            {
                var labels = LabelResource.GetLabels(new System.Collections.Generic.List<string>() { STRAPPLICATION_ID, STRLICENSEINFO_ID, STRFIRSTNAME_ID, STRLASTNAME_ID, STRVERSIONINFO_ID, STRCOMPANY_ID, STRVERSION_ID, STRBUILDNUMBER_ID, STRWEBSITE_ID, STRSYSTEMINFORMATION_ID, STROS_ID, STRMEMORY_ID, STRPATH_ID, STRDISCLAIMERINFO_ID, STRCONNECTION_ID, STRCONFIGURATION_ID, STRSERVERNAME_ID, STRPORTNUMBER_ID });
                _strApplication = labels[STRAPPLICATION_ID];
                _strLicenseInfo = labels[STRLICENSEINFO_ID];
                _strFirstName = labels[STRFIRSTNAME_ID];
                _strLastName = labels[STRLASTNAME_ID];
                _strVersionInfo = labels[STRVERSIONINFO_ID];
                _strCompany = labels[STRCOMPANY_ID];
                _strVersion = labels[STRVERSION_ID];
                _strBuildNumber = labels[STRBUILDNUMBER_ID];
                _strWebsite = labels[STRWEBSITE_ID];
                _strSystemInformation = labels[STRSYSTEMINFORMATION_ID];
                _strOs = labels[STROS_ID];
                _strMemory = labels[STRMEMORY_ID];
                _strPath = labels[STRPATH_ID];
                _strDisclaimerInfo = labels[STRDISCLAIMERINFO_ID];
                _strConnection = labels[STRCONNECTION_ID];
                _strConfiguration = labels[STRCONFIGURATION_ID];
                _strServerName = labels[STRSERVERNAME_ID];
                _strPortNumber = labels[STRPORTNUMBER_ID];
            }
        }

        static LicenseInformation()
        {
            SetLabels();
            // Converts bytes to gigabytes by dividing by 1024 three times. For example, 8589934592
            // bytes gives 8.0. If the memory query fails it returns -1, which becomes a tiny
            // negative value here.
            _physicalMemory = GetTotalPhysicalMemory() / 1024.0 / 1024.0 / 1024.0;
        }

        /// <summary>
        /// Shows the wait cursor during setup and restores the previous cursor at the end.
        /// InitializeComponent must run first, because the later steps write into the named XAML
        /// elements. SetLabels runs again here because LoggedIn has only now been set.
        /// </summary>
        public LicenseInformation(bool loggedin)
        {
            Cursor previousCursor = Cursor;
            Cursor = Cursors.Wait;
            _loggedIn = loggedin;
            InitializeComponent();
            SetLabels();
            InitializeInfoLabels();
            InitializeInfoValue();
            Cursor = previousCursor;
        }

        #region Properties

        public virtual AtlasUserSettings UserSettings
        {
            get { return _userSettings; }
            set { _userSettings = value; }
        }
        private AtlasUserSettings _userSettings;

        #endregion

        #region UserControl Events

        /// <summary>
        /// Reads the client settings and uses the installation folder when the local custom path is
        /// null or empty. The server version is filled only when logged in and the server returns
        /// one; otherwise it is cleared.
        /// </summary>
        private void InitializeInfoValue()
        {
            UserSettings = ClientService.GetSettings();
            string sharedPath = UserSettings.GeneralSettings.SharedPath;
            string localPath = UserSettings.GeneralSettings.LocalCustomPath;

            if (string.IsNullOrEmpty(localPath))
            {
                localPath = AtlasClientServiceAppConfigIO.GetClientInstallationFolder();
            }

            lblInfoSharedPath.Text = sharedPath;
            lblInfoLocalPath.Text = localPath;
            lblInfoOSName.Text = GetOSName();
            lblInfoMemory.Text = _physicalMemory.ToString("0.00 GB");
            lblInfoBuildNumber.Text = AtlasVersion.VersionNumber();

            if (LoggedIn && ClientService.Client().GetServerVersionNumber() != null)
            {
                lblInfoServerVersionNumber.Text = ClientService.Client().GetServerVersionNumber();
            }
            else
            {
                lblInfoServerVersionNumber.Text = "";
            }

            #region Atlas Licensing

            string firstName, lastName;
            int licCapabilities;
            string licenseKey;
            DateTime? licExpirationDate = null;
            License atlasLicense = null;
            // A license is requested from the server only when logged in. A null result falls back
            // to the LicUtil values below.
            if (LoggedIn)
            {
                atlasLicense = ClientService.Client().GetLicense();
            }

            if (atlasLicense != null)
            {
                XmlDocument licenseDoc = new XmlDocument();
                licenseDoc.LoadXml(atlasLicense.LicenseDoc);
                // Takes the first element of each tag, so each of these tags must be present in
                // the license XML.
                firstName = licenseDoc.GetElementsByTagName("FirstName")[0].InnerText;
                lastName = licenseDoc.GetElementsByTagName("LastName")[0].InnerText;
                licCapabilities = Convert.ToInt16(licenseDoc.GetElementsByTagName("LicenseCapabilities")[0].InnerText);
                licenseKey = licenseDoc.GetElementsByTagName("LicenseKey")[0].InnerText;
                if (licenseDoc.GetElementsByTagName("ExpiryDate")[0] != null)
                {
                    // ExpiryDate holds a tick count, turned into a DateTime through the ticks
                    // constructor. Without the element, the expiry label ends up empty.
                    licExpirationDate = new DateTime(long.Parse(licenseDoc.GetElementsByTagName("ExpiryDate")[0].InnerText));
                }
            }
            else
            {
                firstName = LicUtil.GetFirstName();
                lastName = LicUtil.GetLastName();
                licCapabilities = LicUtil.GetLicCapabilities();
                licenseKey = LicUtil.GetLicenseKey();
                licExpirationDate = LicUtil.GetExpiryDate();
            }

            lblInfoFirstName.Text = firstName;
            lblInfoLastName.Text = lastName;
            // A capability value matching none of the three cases leaves the label showing its
            // previous text.
            switch (licCapabilities)
            {
                case (int)Enum_LicCapabilities.FullOfficeClient: lblInfoLicCapabilities.Text = "Atlas 4.0 Full Office Client"; break;
                case (int)Enum_LicCapabilities.RuntimeClientOnly: lblInfoLicCapabilities.Text = "Atlas 4.0 Runtime Client only"; break;
                case (int)Enum_LicCapabilities.ExcelClientOnly: lblInfoLicCapabilities.Text = "Atlas 4.0 Microsoft Excel Client only"; break;
            }
            lblInfoLicKey.Text = licenseKey;
            lblInfoExpiryDate.Text = licExpirationDate.HasValue ? licExpirationDate.Value.ToShortDateString() : string.Empty;

            // Only the first data connection of the active configuration is shown. Any exception
            // puts its message into all three connection labels.
            try
            {
                var atlasConfig = ClientServiceIO.GetActiveConnection();
                if (atlasConfig != null)
                {
                    lblInfoConfigName.Text = atlasConfig.Title;
                    lblInfoServerName.Text = atlasConfig.DataConnections[0].ServerName;
                    lblInfoPortNumber.Text = atlasConfig.DataConnections[0].PortNumber;
                }
                else
                {
                    lblInfoConfigName.Text = lblInfoServerName.Text = lblInfoPortNumber.Text = "No active configuration found";
                }
            }
            catch (Exception ex)
            {
                lblInfoConfigName.Text = ex.Message;
                lblInfoServerName.Text = ex.Message;
                lblInfoPortNumber.Text = ex.Message;
            }

            #endregion
        }

        #region Initialize label and values

        /// <summary>
        /// Captions are set only when ClientService reports a login, which is checked separately
        /// from the LoggedIn flag. Otherwise the XAML defaults stay.
        /// </summary>
        private void InitializeInfoLabels()
        {
            if (ClientService.IsLoggedIn())
            {
                lblLicenseInfo.Text = _strLicenseInfo;
                lblFirstName.Text = _strFirstName;
                lblLastName.Text = _strLastName;
                lblCompany.Text = _strCompany;
                lblVersionInfo.Text = _strVersionInfo;
                lblBuildNumber.Text = _strBuildNumber;
                lblWebsite.Text = _strWebsite;
                lblSystemInformation.Text = _strSystemInformation;
                lblOSName.Text = _strOs;
                lblMemory.Text = _strMemory;
                lblHardDisk.Text = strHardDisk;
                lblPaths.Text = _strPath;
                lblLocalPath.Text = strLocalPath;
                lblSharedPath.Text = strSharedPath;
                lblDisclaimer.Text = strDisclaimer;
                lblInfoDisclaimer.Text = _strDisclaimerInfo;
                lblConnection.Text = _strConnection;
                lblConfigName.Text = _strConfiguration;
                lblServerName.Text = _strServerName;
                lblPortNumber.Text = _strPortNumber;
            }
        }

        #endregion
        #endregion

        #region Private

        /// <summary>
        /// Maps Environment.OSVersion to a name by platform and version number, then appends the
        /// service pack string. For example, NT 6.1 with Service Pack 1 gives "Windows 7 Service
        /// Pack 1". Any other 6.x minor version is named Windows Vista. Unmatched platforms or
        /// versions keep the XXXX placeholder.
        /// </summary>
        private static string GetOSName()
        {
            OperatingSystem osinfo = Environment.OSVersion;
            string os = "XXXX";

            switch (osinfo.Platform)
            {
                case PlatformID.Win32Windows:
                    switch (osinfo.Version.Minor)
                    {
                        case 0:
                            os = "Windows 95";
                            break;
                        case 10:
                            if (osinfo.Version.Revision.ToString() == "2222A")
                                os = "Windows 98 Second Edition";
                            else os = "Windows 98";
                            break;
                        case 90:
                            os = "Windows Me";
                            break;
                    }
                    break;
                case PlatformID.Win32NT:
                    switch (osinfo.Version.Major)
                    {
                        case 3:
                            os = "Windows NT 3.51";
                            break;
                        case 4:
                            os = "Windows NT 4.0";
                            break;
                        case 5:
                            if (osinfo.Version.Minor == 0)
                                os = "Windows 2000";
                            else
                                os = "Windows XP";
                            break;
                        case 6:
                            if (osinfo.Version.Minor == 1)
                                os = "Windows 7";
                            else
                                os = "Windows Vista";
                            break;
                    }
                    break;
            }
            return string.Format("{0} {1}", os, System.Environment.OSVersion.ServicePack);
        }

        /// <summary>
        /// Sums the Capacity property of every Win32_PhysicalMemory instance from WMI. Any
        /// exception during the query or parsing makes the result -1.
        /// </summary>
        private static long GetTotalPhysicalMemory()
        {
            long totalPhysicalMemory = 0;
            try
            {
                ManagementClass getPhysicalMemory = new ManagementClass("Win32_PhysicalMemory");
                ManagementObjectCollection physicalMemory = getPhysicalMemory.GetInstances();
                foreach (ManagementObject obj in physicalMemory)
                {
                    totalPhysicalMemory += long.Parse(obj.Properties["Capacity"].Value.ToString());
                }
            }
            catch (Exception)
            {
                totalPhysicalMemory = -1;
            }
            return totalPhysicalMemory;
        }
        # endregion

        /// <summary>
        /// Starts the clicked TextBlock's text as a process, so a URL opens through the shell.
        /// Errors are shown in a message box and written to the Atlas event log.
        /// </summary>
        private void Hyperlink_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start((sender as TextBlock).Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
                AtlasEventLog.Write(ex);
            }
        }

        private void AtlasUserContentControlBase_Loaded(object sender, RoutedEventArgs e)
        {
        }

        bool _isUpdatingInfo;
        /// <summary>
        /// Every time the control becomes visible the displayed values are reloaded, so settings or
        /// license changes made elsewhere show up.
        /// </summary>
        private void AtlasUserContentControlBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // the _isUpdatingInfo flag prevents re-entrant updates
            if (IsVisible && !_isUpdatingInfo)
            {
                _isUpdatingInfo = true;
                InitializeInfoValue();
                _isUpdatingInfo = false;
            }
        }

        /// <summary>
        /// Copies the license key currently displayed, not a fresh value from the service,
        /// replacing the clipboard's contents.
        /// </summary>
        private void cmdLicenseCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.Clear();
            Clipboard.SetText(lblInfoLicKey.Text);
        }

    }
}
