/*
 * Opens a FileStream with the caller's mode and access, always letting other handles read and
 * write the file.
 */
using System.IO;
using CyriRen.Atlas6.Common.LicensingUtilities;

namespace CyriRen.Atlas6.Common
{
    public class AtlasFileStream : FileStream
    {
        public AtlasFileStream(string path, FileMode fileMode, FileAccess fileAccess)
            : base(path, fileMode, fileAccess, FileShare.ReadWrite)
        {
        }
    }
}
