/*
 * Builds version text from three constant parts: VersionNumber gives "5.REL.DEV", Release drops
 * the build part to give "5.REL", and VersionTitle("Reports") gives "Atlas Reports - 5.REL.DEV".
 */
using System;

namespace CyriRen.Atlas40.AtlasCommon
{
    public static class AtlasVersion
    {
        public static readonly DateTime BUILD_DATE = new DateTime(2000, 1, 1);
        private const string MAJORVERSION = "5";
        private const string BUILDNUMBER = "DEV";
        private const string RELEASENUMBER = "REL";

        static public string VersionNumber()
        {
            // The char '.' is added as text because the left operand is already a string.
            return MajorVersion + '.' + ReleaseNumber + '.' + BuildNumber;
        }

        static public string VersionTitle(string appName)
        {
            return string.Format("Atlas {0} - {1}", appName, VersionNumber());
        }

        static public string Release
        {
            get { return MajorVersion + '.' + ReleaseNumber; }
        }

        public static string MajorVersion
        {
            get { return MAJORVERSION; }
        }

        public static string ReleaseNumber
        {
            get { return RELEASENUMBER; }
        }

        public static string BuildNumber
        {
            get { return BUILDNUMBER; }
        }
    }
}
