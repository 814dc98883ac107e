/*
 * Tells whether a DataPlatform value is one of the three AX 2012 releases, by checking membership
 * in a fixed static array.
 */
using System.Linq;

namespace CyriRen.Atlas40.AtlasCommon
{
    public static class AtlasCommon
    {
        private static DataPlatform[] _ax2012Platforms = new[]
                                                    {
                                                        DataPlatform.Ax2012,
                                                        DataPlatform.Ax2012R2,
                                                        DataPlatform.Ax2012R3
                                                    };

        /// <summary>
        /// Uses Linq Contains, so any value other than Ax2012, Ax2012R2 or Ax2012R3 yields false.
        /// </summary>
        public static bool DataPlatformAx2012(DataPlatform dataPlatform)
        {
            return _ax2012Platforms.Contains(dataPlatform);
        }
    }
}
