using System.IO;
using System.IO.Compression;

namespace CyriRen.Atlas6.ManagementServiceLibrary
{
    /// <summary>
    /// Extracts configuration archives, replacing files that are already there (ZipFile's own
    /// extract methods refuse to overwrite).
    /// </summary>
    static class CompressionHelpers
    {
        internal enum Overwrite
        {
            Always
        }

        internal static void ImprovedExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName, Overwrite overwriteMethod)
        {
            using (var archive = ZipFile.OpenRead(sourceArchiveFileName))
            {
                foreach (var entry in archive.Entries)
                {
                    ImprovedExtractToFile(entry, destinationDirectoryName, overwriteMethod);
                }
            }
        }

        internal static void ImprovedExtractToFile(ZipArchiveEntry file, string destinationPath, Overwrite overwriteMethod)
        {
            string destinationFileName = Path.Combine(destinationPath, file.FullName);
            Directory.CreateDirectory(Path.GetDirectoryName(destinationFileName));
            // A folder entry has an empty name and holds no data.
            if (file.Name.Length > 0)
            {
                file.ExtractToFile(destinationFileName, overwriteMethod == Overwrite.Always);
            }
        }
    }
}
