/*
 * Gathers the fixed strings the management service library shares: the names of the files its
 * settings are saved under, and the messages, XML node names and format patterns used in server
 * licensing. Every member is const, so its value is copied into each assembly that uses it at
 * compile time. A changed value takes effect in a caller only after that caller is rebuilt.
 */
namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared
{
    public static class Constants
    {
        /// <summary>
        /// Takes its value from the common library's XML namespace constant, so both libraries use
        /// one namespace string.
        /// </summary>
        public const string Namespace = CyriRen.Atlas6.Common.PCL.Constants.XML_NAMESPACE;

        public static class File
        {
            public const string CONNECTION_SETTINGS_FILE_NAME = "LicenseServer.connectionsettings";
            /// <summary>
            /// Unlike the other file names here, this one has no extension, so code that builds a
            /// path from it gets exactly this name.
            /// </summary>
            public const string USER_GROUP_FILE_NAME = "UserGroups";
            public const string LICENSE_POOL_FILENAME = "LicensePool.managementservicesettings";
            public const string USER_LICENSE_KEY_ALLOCATION_FILE_NAME = "UserKeysAllocation.managementservicesettings";
        }

        public static class ServerLicensing
        {
            public const string SERVER_LICENSING_CONFIG_FILENAME = "Config.xml";
            public const string SERVER_NOT_IN_LIST_EXCEPTION_MSG = "The Atlas Server that you are connected to is not in the list of servers defined in the Management Studio." +
                                                                       "Please add the server using the Management Studio.";

            public const string USER_NOT_ALLOCATED_LICENSE_KEY_EXCEPTION_MSG = "A license has not been allocated to you. Please contact your administrator.";
            public const string USER_ALLOCATED_A_DIFFERENT_LICENSE_KEY_EXCEPTION_MSG = "You have been allocated a different license key. Please reactivate.";
            public const string CONCURRENT_KEY_MISMATCH_EXCEPTION_MSG = "Your concurrent key must match the concurrent license key in the Management Studio.";
            public const string CONCURRENT_LICENSE_LIMIT_REACHED_EXCEPTION_MSG = "You have reached the concurrent license limit. Please purchase more concurrent licenses or log other users off.";

            public const string LICENSE_KEY_ENTERED_IS_NOT_A_VALID_CONCURRENT_KEY_MSG = "The license key entered in the Management Studio is not a valid concurrent key.";
            public const string LICENSE_KEY_ENTERED_IS_NOT_MEANT_FOR_MANAGEMENT_SERVICE = "Please use a license key intended for the management service.";
            /// <summary>
            /// Format pattern with one {0} placeholder for string.Format; formatting it with
            /// "Reports" gives "Please use a license key intended for Reports.".
            /// </summary>
            public const string LICENSE_KEY_ENTERED_IS_NOT_MEANT_FOR_0_SERVICE = "Please use a license key intended for {0}.";
            public const string LICENSE_KEY_NOT_ALLOCATED_TO_SERVICE = "A license key has not been allocated to {0}.";

            public const string ACTIVATION_REQUIRED = "Your copy of Atlas requires activation.";

            /// <summary>
            /// Element names looked up in XML. XML names are case-sensitive, so each must match the
            /// markup letter for letter.
            /// </summary>
            public const string ATLAS_CONFIGURATION_NODE = "AtlasConfiguration";
            public const string CLIENT_SIDE_AUTHENTICATION_NODE = "ClientSideAuthentication";
            public const string DISABLE_SECURITY_NODE = "DisableSecurity";
            public const string MOBILE_PUBLISH_LOCATION = "MobilePublishLocation";
            public const string INACTIVITY_TIMEOUT = "InactivityTimeout";

            /// <summary>
            /// Joins two values with an @: string.Format(SERVER_NAME_AND_PORT, "host1", "8080")
            /// gives "host1@8080".
            /// </summary>
            public const string SERVER_NAME_AND_PORT = "{0}@{1}";

            public const string LICENSE_KEY_ALREADY_ALLOCATED = "License key is already allocated to another service.";
            public const string SERVICE_ID_NOT_FOUND = "Service ID not found.";
        }
    }
}
