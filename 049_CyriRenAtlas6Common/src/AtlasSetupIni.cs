/*
 * A setup INI file kept in the roaming application folder, plus the section, key and value names
 * used to read and write it. Reading and writing come from the IniFile base class; this class only
 * supplies the file path.
 */
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Common
{
    public class AtlasSetupIni : IniFile
    {
        /// <summary>
        /// Built once, from the major version.
        /// </summary>
        private static readonly string SetupIni = string.Format("CyriRen.Atlas{0}.Setup.ini", AtlasVersion.MajorVersion);

        /// <summary>
        /// These name fields are public and not readonly, so an assignment anywhere changes the
        /// name for every user of the class.
        /// </summary>
        public static string KeyClient = "Client";
        public static string KeyManagementServiceServer = "ManagementServiceServer";
        public static string KeyManagementServicePort = "ManagementServicePort";
        public static string KeyServer = "Server";

        public static string SectionClient = "Client";
        public static string SectionServer = "Server";

        public static string ManagementService = "ManagementService";
        public static string SectionSetup = "Setup";

        /// <summary>
        /// The stored flag text is uppercase.
        /// </summary>
        public static string ValueFalse = "FALSE";
        public static string ValueTrue = "TRUE";

        /// <summary>
        /// The file sits directly in the roaming application folder; for major version 6 its name
        /// is "CyriRen.Atlas6.Setup.ini".
        /// </summary>
        public AtlasSetupIni()
            : base(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.AppData) + '\\' + SetupIni)
        {
        }
    }


}
