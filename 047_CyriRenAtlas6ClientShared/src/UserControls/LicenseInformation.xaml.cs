/*
 * Shows an about panel: license holder, capability and key, client and server build, OS name,
 * installed memory, saved-query paths and connection fields. Label texts are fetched from the
 * label service as one batch keyed by ID and cached in static fields shared by every instance.
 * Values are filled on construction and again each time the control becomes visible. When logged
 * in, the license comes from the server as an XML document; otherwise it comes from LicUtil
 * locally. The logged-in flag is static too, so the argument of the last constructed instance
 * governs all instances.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Xml;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Common.LicensingUtilities;

namespace CyriRen.Atlas6.Client.Shared.UserControls
{
    /// <summary>
    /// Interaction logic for LicenseInformation.xaml
    /// </summary>
    public partial class LicenseInformation : UserControl
    {
        /// <summary>
        /// These are keys sent to the label service; SetLabels requests all eighteen in one call
        /// and indexes the result by them.
        /// </summary>
        static readonly string STRAPPLICATION_ID = "@LBL199";
        static readonly string STRLICENSEINFO_ID = "@LBL42";
        static readonly string STRFIRSTNAME_ID = "@LBL287";
        static readonly string STRLASTNAME_ID = "@LBL288";
        static readonly string STRVERSIONINFO_ID = "@LBL168";
        static readonly string STRCOMPANY_ID = "@LBL77";
        static readonly string STRVERSION_ID = "@LBL172";
        static readonly string STRBUILDNUMBER_ID = "@LBL116";
        static readonly string STRWEBSITE_ID = "@LBL203";
        static readonly string STRSYSTEMINFORMATION_ID = "@LBL160";
        static readonly string STROS_ID = "@LBL174";
        static readonly string STRMEMORY_ID = "@LBL223";
        static readonly string STRPATH_ID = "@LBL48";
        static readonly string STRDISCLAIMERINFO_ID = "@LBL362";
        static readonly string STRCONNECTION_ID = "@LBL270";
        static readonly string STRCONFIGURATION_ID = "@LBL178";
        static readonly string STRSERVERNAME_ID = "@LBL265";
        static readonly string STRPORTNUMBER_ID = "@LBL319";



        /// <summary>
        /// These hold the resolved texts for the keys above. Only SetLabels writes them, and only
        /// while logged in, so otherwise they stay null.
        /// </summary>
        static string _strApplication;
        static string _strLicenseInfo;
        static string _strFirstName;
        static string _strLastName;
        static string _strVersionInfo;
        static string _strCompany;
        static string _strVersion;
        static string _strBuildNumber;
        static string _strWebsite;
        static string _strSystemInformation;
        static string _strOs;
        static string _strMemory;
        static string _strPath;
        static string _strDisclaimerInfo;
        /// <summary>
        /// These are fixed English texts shown beside their values without a label-service lookup.
        /// </summary>
        static readonly string strHardDisk = "Hard disks";
        static readonly string strLocalPath = "Local path";
        static readonly string strSharedPath = "Shared path";
        static readonly string strDisclaimer = "Disclaimer";
        static string _strConnection;
        static string _strConfiguration;
        static string _strServerName;
        static string _strPortNumber;

        /// <summary>
        /// Installed memory in gigabytes, computed once per process by the static constructor.
        /// </summary>
        static double _physicalMemory;
        /// <summary>
        /// This is static, so it is shared by all instances and overwritten by every constructor
        /// call.
        /// </summary>
        static bool _loggedIn;

        AtlasUserSettings _userSettings;
        /// <summary>
        /// Keeps the visibility handler from starting a second refresh while one is still running.
        /// </summary>
        bool _isUpdatingInfo = false;

        /// <summary>
        /// _loggedIn still holds its default false here, so SetLabels fetches nothing; the instance
        /// constructor calls it again after setting the flag.
        /// </summary>
        static LicenseInformation()
        {
            SetLabels();
            // Dividing bytes by 1024 three times gives gigabytes: two 4294967296-byte modules sum
            // to 8589934592, which is shown as 8.00 GB.
            _physicalMemory = GetTotalPhysicalMemory() / 1024.0 / 1024 / 1024;
        }

        static void SetLabels()
        {
            // When not logged in this does nothing, and the cached texts keep whatever they held.
            if (LoggedIn)
            {
                // Sends an empty connection name and no language; if the service fails, each ID
                // comes back mapped to itself, so the indexers below still find their keys and the
                // raw IDs are displayed.
                var labels = LabelResource.GetLabels(string.Empty, new List<string> { 
                    STRAPPLICATION_ID ,STRLICENSEINFO_ID, STRFIRSTNAME_ID ,STRLASTNAME_ID ,STRVERSIONINFO_ID,STRCOMPANY_ID,STRVERSION_ID,STRBUILDNUMBER_ID,
                STRWEBSITE_ID,STRSYSTEMINFORMATION_ID,STROS_ID,STRMEMORY_ID,STRPATH_ID,STRDISCLAIMERINFO_ID,STRCONNECTION_ID,STRCONFIGURATION_ID,STRSERVERNAME_ID,STRPORTNUMBER_ID });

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
        public LicenseInformation(bool loggedin)
        {
            // The caller's cursor is kept and restored after the wait cursor, which stays on
            // through the label and license calls below.
            var cur = this.Cursor;
            this.Cursor = Cursors.Wait;
            _loggedIn = loggedin;
            
            // Named text blocks exist only after InitializeComponent, so it must come before the
            // label and value setters.
            InitializeComponent();
            
            // The flag is set first so that this call can fetch labels when logged in.
            SetLabels();
            InitializeInfoLabels();
            InitializeInfoValue();
            this.Cursor = cur;
        }

        protected static bool LoggedIn { get { return _loggedIn; } set { _loggedIn = value; } }

        public virtual AtlasUserSettings UserSettings { get { return _userSettings; } set { _userSettings = value; } }

        void InitializeInfoValue()
        {
            // The saved-query paths come from the client configuration whether or not the client
            // is logged in.
            var cc = ClientService.GetClientConfig();
            var sharedPath = cc.SharedSavedQueriesPath;
            var localPath = cc.PrivateSavedQueriesPath;

            lblInfoSharedPath.Text = sharedPath;
            lblInfoLocalPath.Text = localPath;
            lblInfoOSName.Text = GetOSName();
            lblInfoMemory.Text = _physicalMemory.ToString("0.00 GB");
            lblInfoBuildNumber.Text = AtlasVersion.VersionNumber();

            // The server version is requested twice, once to test for null and once to display it;
            // when logged out, the field is cleared.
            if (LoggedIn && ClientService.Client(true).GetServerVersionNumber() != null)
            {
                lblInfoServerVersionNumber.Text = ClientService.Client(true).GetServerVersionNumber();
            }
            else
            {
                lblInfoServerVersionNumber.Text = "";
            }

            string strFirstName = null;
            string strLastName = null;
            int licCapa = 0;
            string license_key = null;
            DateTime? expiryDate = null;

            License lic = null;

            if (LoggedIn)
            {
                // Only a logged-in client asks the server; a null license from the server also
                // falls back to LicUtil's local values.
                lic = ClientService.Client(true).GetLicense();
            }
            
            if (lic != null)
            {


                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources referred to by the license XML are not
                // fetched during loading.
                doc.XmlResolver = null;
                doc.LoadXml(lic.LicenseDoc);

                // The first element of each tag is taken; FirstName, LastName, LicenseCapabilities
                // and LicenseKey are expected in every license document.
                strFirstName = doc.GetElementsByTagName("FirstName")[0].InnerText;
                strLastName = doc.GetElementsByTagName("LastName")[0].InnerText;
                // The capability text is parsed as a 16-bit integer and compared below with
                // LicUtil.LicenseCapabilities values.
                licCapa = Convert.ToInt16(doc.GetElementsByTagName("LicenseCapabilities")[0].InnerText);
                license_key = doc.GetElementsByTagName("LicenseKey")[0].InnerText;

                // An XmlNodeList indexer returns null for a missing element, so ExpiryDate is
                // optional; its text is a tick count (100-nanosecond units) for the DateTime(long)
                // constructor.
                if(doc.GetElementsByTagName("ExpiryDate")[0]!=null)
                    expiryDate = new DateTime(Int64.Parse(doc.GetElementsByTagName("ExpiryDate")[0].InnerText));
            }
            else 
            {


                strFirstName = LicUtil.GetFirstName();
                strLastName = LicUtil.GetLastName();
                licCapa = LicUtil.GetLicCapabilities();
                license_key = LicUtil.GetLicenseKey();
                expiryDate = LicUtil.GetExpiryDate();
            }
            lblInfoFirstName.Text = strFirstName;
            lblInfoLastName.Text = strLastName;

            // A value matching none of the three cases leaves the previous text in place, which
            // matters when the visibility handler refreshes.
            switch (licCapa)
            {
                case ((int)LicUtil.LicenseCapabilities.Full):
                    lblInfoLicCapabilities.Text = string.Format("Atlas {0} Full Office Client", AtlasVersion.Release);
                    break;

                case ((int)LicUtil.LicenseCapabilities.Runtime):
                    lblInfoLicCapabilities.Text = string.Format("Atlas {0} Runtime Client only", AtlasVersion.Release);
                    break;

                case ((int)LicUtil.LicenseCapabilities.ExcelClient):
                    lblInfoLicCapabilities.Text = string.Format("Atlas {0} Microsoft Excel Client only", AtlasVersion.Release);
                    break;
            }

            lblInfoLicKey.Text = license_key;


            // With no expiry the field is empty; otherwise it shows the short date in the current
            // culture.
            lblInfoExpiryDate.Text = expiryDate.HasValue ? expiryDate.Value.ToShortDateString() : string.Empty;

            try
            {
                // All three connection fields share one text: the placeholder, or in the catch the
                // exception message.
                lblInfoConfigName.Text = lblInfoServerName.Text = lblInfoPortNumber.Text = "No active configuration found";
            }
            catch (Exception ex)
            {
                lblInfoConfigName.Text = lblInfoServerName.Text = lblInfoPortNumber.Text = ex.Message;
            }
        }

        void InitializeInfoLabels()
        {
            // Gated on the service's own login state rather than the LoggedIn flag; when logged
            // out, the text blocks keep whatever they already held.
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
                // These four use the fixed English strings, not service labels.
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


        /// <summary>
        /// Unmatched platforms or versions fall through to the placeholder; Windows 10 and later
        /// reporting 6.2 without a manifest are recognised from the registry.
        /// </summary>
        static string GetOSName()
        {
            OperatingSystem os = Environment.OSVersion;
            String osext = "XXXX";
            switch (os.Platform)
            {
                // The Win32Windows family is told apart by minor version.
                case PlatformID.Win32Windows:
                    switch (os.Version.Minor)
                    {
                        case 0:
                            osext = "Windows 95";
                            break;
                        case 10:

                            if (os.Version.Revision.ToString() == "2222A")
                                osext = "Windows 98 Second Edition";
                            else
                                osext = "Windows 98";
                            break;
                        case 90:
                            osext = "Windows Me";
                            break;
                    }
                    break;
                // The NT family is chosen by major version; for example, version 6.1 yields
                // "Windows 7".
                case PlatformID.Win32NT:
                    switch (os.Version.Major)
                    {
                        case 3:
                            osext = "Windows NT 3.51";
                            break;
                        case 4:
                            osext = "Windows NT 4.0";
                            break;
                        case 5:
                            if (os.Version.Minor == 0)
                                osext = "Windows 2000";
                            else
                                osext = "Windows XP";
                            break;
                        // Minor 0 and 1 are tested before the registry, so Vista and 7 never read
                        // it; minor 3 without the registry value becomes Windows 8.1.
                        case 6:
                            if (os.Version.Minor == 0)
                                osext = "Windows Vista";
                            else if (os.Version.Minor == 1)
                                osext = "Windows 7";
                            else if (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", null) is int)
                                osext = "Windows 10";
                            else if (os.Version.Minor == 2)
                                osext = "Windows 8";
                            else
                                osext = "Windows 8.1";
                            break;
                        case 10:
                            osext = "Windows 10";
                            break;
                    }
                    break;
            }
            // The service pack string follows after a space, for example "Windows 7 Service Pack
            // 1"; with no service pack the name ends in a trailing space.
            return string.Format("{0} {1}", osext, Environment.OSVersion.ServicePack);
        }

        static long GetTotalPhysicalMemory()
        {
            long val = 0;
            try
            {
                // Sums the Capacity property, in bytes, of every WMI Win32_PhysicalMemory
                // instance, one per installed module.
                ManagementClass managementClass = new ManagementClass("Win32_PhysicalMemory");
                foreach (ManagementObject managementObject in managementClass.GetInstances())
                    val += long.Parse(managementObject.Properties["Capacity"].Value.ToString());

                return val;

            }
            catch (Exception)
            {
                // Any failure, including WMI being unavailable, yields -1 rather than a partial
                // sum.
                val = -1;
                return -1;
            }
        }


        void Hyperlink_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The clicked TextBlock's text is handed to the shell to open; a bad target, or a
                // sender that is not a TextBlock, ends in the catch, which shows and logs the
                // error.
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


        private void AtlasUserContentControlBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Values are refreshed each time the control becomes visible; label texts are not
            // re-read.
            if (this.IsVisible && !_isUpdatingInfo)
            {
                _isUpdatingInfo = true;
                InitializeInfoValue();
                _isUpdatingInfo = false;
            }
        }

        private void cmdLicenseCopy_Click(object sender, RoutedEventArgs e)
        {
            // The clipboard is cleared before the license key is placed on it as text.
            Clipboard.Clear();
            Clipboard.SetText(lblInfoLicKey.Text);
        }
    }
}
