using System.IO;

namespace CyriRen.Atlas6.Common
{
    /// <summary>
    /// Settings file names (relative to their AtlasFile location, without extension) shared by the management
    /// service and the tools that read its files.
    /// </summary>
    public static class FileNames
    {
        public static class ManagementService
        {
            /// <summary>
            /// ServerManager\ServersList, the name ConfigFileEnum.ServersList gives it in a configuration archive.
            /// </summary>
            public static readonly string ServerList = Path.Combine("ServerManager", ConfigFileEnum.ServersList.ToString());
        }
    }
}
