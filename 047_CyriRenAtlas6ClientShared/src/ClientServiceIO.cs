/*
 * Clears cache files under the relative Cache folder, either all of them or one by service ID, and
 * finds the folder that holds the running assembly.
 */
using System;
using CyriRen.Atlas6.Common;
using System.IO;
using System.Reflection;

namespace CyriRen.Atlas6.Client.Shared
{
    public static class ClientServiceIO
    {
        public static void ClearCache()
        {
            AtlasFile.Delete(string.Format("{0}{1}.cache", @"Cache\", "*"));
        }
        public static void ClearIndividualServiceCacheFile(string serviceId)
        {
            AtlasFile.Delete(string.Format("{0}{1}.cache", @"Cache\", serviceId));
        }

        public static string GetClientInstallationFolder()
        {
            string location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // A location prefixed "file:\" loses that prefix, so "file:\C:\Atlas" becomes
            // "C:\Atlas"; other paths come back unchanged.
            if (location.Substring(0, 6).Equals(@"file:\"))
                location = location.Substring(6);
            return location;
        }


    }
}
