/*
 * Shared helpers: a test for platforms handled as the 2012 family, and the folder of the running
 * program.
 */
using CyriRen.Atlas6.Common.PCL;
using System.Linq;
using System.Reflection;

namespace CyriRen.Atlas6.Common  
{
    public static class AtlasCommon
    {
        private static DataPlatform[] _ax2012Platforms = new[]
        {
            DataPlatform.Ax2012, DataPlatform.Ax2012R2, DataPlatform.Ax7, DataPlatform.Sql, DataPlatform.Ax2012R3
        };
        /// <summary>
        /// True for five platforms, including Ax7 and Sql.
        /// </summary>
        public static bool DataPlatformAx2012(DataPlatform dataPlatform)
        {
            return _ax2012Platforms.Contains(dataPlatform);
        }

        public static string CurrentPath()
        {
            // Cuts the entry assembly's path at its last backslash.
            return Assembly.GetEntryAssembly().Location.Substring(0, Assembly.GetEntryAssembly().Location.LastIndexOf('\\'));
        }
    }
}
