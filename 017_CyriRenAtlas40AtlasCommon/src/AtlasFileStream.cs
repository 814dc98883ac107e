/*
 * Opens files like FileStream, but lets other handles read and write them too.
 */
using System.IO;

namespace CyriRen.Atlas40.AtlasCommon
{
    public class AtlasFileStream : FileStream
    {
        /// <summary>
        /// Sharing is fixed; callers choose only path, mode and access.
        /// </summary>
        public AtlasFileStream(string path, FileMode fileMode, FileAccess fileAccess)
            : base(path, fileMode, fileAccess, FileShare.ReadWrite)
        { }
    }
}
