/*
 * Backs up and restores the service's configuration files as zip archives held in a Backups folder
 * under the ServerManager folder of the common application data location. Backup and Restore each
 * first make sure that folder exists, then resolve the archive name through GetBackupFilePath,
 * which rejects names that resolve outside it. Each config file is named after a ConfigFileEnum
 * value plus the .managementservicesettings extension. An empty or null selection means every
 * value in ArchiveFileSet.AllConfigEnums for a backup and every archive entry for a restore.
 * GetArchivedFileList reports an archive's entry names, logging failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.ManagementServiceLibrary
{
    static class ServerConfigArchiver
    {
        #region Fields

        private static readonly string BackupFolderName = "Backups";
        private static readonly string ServerManagerName = "ServerManager";

        #endregion

        #region Methods

        internal static string GetServerMgrDataPath()
        {
            return Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.CommonAppData), ServerManagerName);
        }

        internal static string GetServerMgrBackupPath()
        {
            return Path.Combine(GetServerMgrDataPath(), BackupFolderName);
        }

        private static string GetBackupFilePath(string filename)
        {
            // The trailing separator makes the prefix check exact: with base "...\Backups\", a
            // name like "..\Backups2\x.zip" resolves to "...\Backups2\x.zip", fails StartsWith and
            // throws, as does "..\x.zip".
            string basePath = Path.GetFullPath(GetServerMgrBackupPath()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string result = Path.GetFullPath(Path.Combine(basePath, filename));

            // The comparison ignores case, matching how Windows paths compare.
            if (!result.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"Archive file name must refer to a file in the backup folder: {filename}", nameof(filename));
            }

            return result;
        }

        internal static void CheckBackupPathCreateDirectory()
        {
            if (!Directory.Exists(GetServerMgrBackupPath()))
            {
                Directory.CreateDirectory(GetServerMgrBackupPath());
            }
        }

        /// <summary>
        /// Archive the configuration to the given zip file
        /// </summary>
        /// <param name="fileset">Zip file name and the configuration files to include</param>
        internal static void Backup(ArchiveFileSet fileset)
        {
            CheckBackupPathCreateDirectory();

            string sSourcePath = GetServerMgrDataPath();
            string destinationPath = GetBackupFilePath(fileset.Filename);
            // Make sure the file does not already exist.
            if (File.Exists(destinationPath))
            {
                // ZipArchiveMode.Create cannot open a file that already exists, so any earlier
                // archive of the same name is overwritten by deleting it first.
                File.Delete(destinationPath);
            }
            using (var zipToCreate = ZipFile.Open(destinationPath, ZipArchiveMode.Create))
            {
                ConfigFileEnum[] includelist = fileset.ConfigFileNames;
                if (null == includelist ||
                    0 == includelist.Length)
                {
                    // A null or empty selection falls back to backing up every known config file.
                    includelist = ArchiveFileSet.AllConfigEnums;
                }
                foreach (ConfigFileEnum CfgName in includelist)
                {
                    // An enum value Foo maps to "Foo.managementservicesettings", stored at the
                    // archive root under that same name.
                    string SourceName = string.Format("{0}.managementservicesettings", CfgName);
                    string sFile = Path.Combine(sSourcePath, SourceName);
                    // Config files that do not exist on disk are skipped silently, so an archive
                    // may hold fewer entries than were requested.
                    if (File.Exists(sFile))
                        zipToCreate.CreateEntryFromFile(sFile,
                                                        SourceName,
                                                        CompressionLevel.Optimal);
                }
            }
        }

        /// <summary>
        /// Restore the configuration from the given archive file
        /// </summary>
        /// <param name="fileset">Archive file name and the configuration files to restore</param>
        internal static void Restore(ArchiveFileSet fileset)
        {
            CheckBackupPathCreateDirectory();

            string DestinationDir = GetServerMgrDataPath();

            string filepath = GetBackupFilePath(fileset.Filename);

            ConfigFileEnum[] list = fileset.ConfigFileNames;
            if (null == list ||
                0 == list.Length)
            {
                // Restore everything.
                CompressionHelpers.ImprovedExtractToDirectory(filepath, DestinationDir, CompressionHelpers.Overwrite.Always);
            }
            else
            {
                using (var archive = ZipFile.OpenRead(filepath))
                {
                    ConfigFileEnum[] cfgfilelist = list;
                    foreach (var file in archive.Entries)
                    {
                        // An entry is restored when its name contains any selected enum name as a
                        // substring; matching does not compare whole file names.
                        if ( cfgfilelist.Any(f => file.Name.Contains(f.ToString())) )
                        {
                            CompressionHelpers.ImprovedExtractToFile(file, DestinationDir, CompressionHelpers.Overwrite.Always);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get a list of the files contained within the archive.
        /// </summary>
        /// <param name="filename">The name of the archive to obtain the list from</param>
        /// <returns>List of files contained in the archive.</returns>
        internal static IList<string> GetArchivedFileList(string filename)
        {
            List<string> result = new List<string>();

            try
            {
                // The name is opened exactly as given, without passing through GetBackupFilePath.
                using (var archive = ZipFile.OpenRead(filename))
                {
                    foreach (var file in archive.Entries)
                    {
                        result.Add(file.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and whatever entries were read so far are
                // returned, which may be an empty list.
                AtlasEventLog.Write($"Unable to open file found in archive folder: {filename}", System.Diagnostics.EventLogEntryType.Error, AtlasEventLog.EventSource.Management);
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Management);
            }

            return result;
        }


        #endregion
    }
}
