/*
 * Resolves relative names against a per-user roaming, machine-wide or per-user local base folder,
 * each with a versioned application subfolder. It offers existence checks, deletion, folder
 * creation and XML persistence there. SaveWithBak writes through a temporary file and then swaps
 * it in. Load<T> and Save<T> use DataContractSerializer and retry on IOException with a growing
 * wait. The overloads without a location use AppData, while Load<T> and Save<T> default to Common.
 */
using CyriRen.Atlas6.Common.PCL;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Xml;

namespace CyriRen.Atlas6.Common
{
    public class AtlasFile
    {
        /// <summary>
        /// GetTempDirectory resolves this under the roaming base folder and does not create it.
        /// </summary>
        private const string TempDirectoryName = "Temp";
        /// <summary>
        /// Total attempts, the first included, for Load&lt;T&gt; and Save&lt;T&gt;; the tenth
        /// IOException is rethrown.
        /// </summary>
        private const int RetryLimit = 10;

        /// <summary>
        /// Relative folder used under every base folder; for a major version of 6 it is
        /// "CyriRen\Atlas6".
        /// </summary>
        private static readonly string ApplicationName = Path.Combine("CyriRen", string.Format("Atlas{0}", AtlasVersion.MajorVersion));
        /// <summary>
        /// These three base folders are read once, when the type is initialized.
        /// </summary>
        private static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        private static readonly string LocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private static readonly string CommonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        public enum AtlasIOLocation
        {
            AppData,
            Common,
            Local,
            // Used by CyriRen.Atlas6.ManagementServiceLibrary (063): the management service's settings and
            // licence files, and the ServerManager folder its archiver backs up; all in the common folder.
            User,
            ManagementService,
            CommonAppData,
            // Used by CyriRen.Atlas6.ManagementStudio.MVM (066): the studio's saved connection settings.
            Shared,
            // Used by CyriRen.Atlas6.Client.MVM (046): the user's roaming application data folder.
            Roaming
        }

        /// <summary>
        /// Only maps a location to a folder; nothing is created. AppData and Roaming go to roaming
        /// data; Common, User, ManagementService and CommonAppData go to machine-wide data; Local,
        /// Shared and any other value go to local data.
        /// </summary>
        public static string GetPath(AtlasIOLocation location)
        {
            string dir;
            switch (location)
            {
                case AtlasIOLocation.AppData:
                case AtlasIOLocation.Roaming:
                    dir = Path.Combine(AppData, ApplicationName);
                    break;
                case AtlasIOLocation.Common:
                case AtlasIOLocation.User:
                case AtlasIOLocation.ManagementService:
                case AtlasIOLocation.CommonAppData:
                    dir = Path.Combine(CommonAppData, ApplicationName);
                    break;
                default:
                    dir = Path.Combine(LocalAppData, ApplicationName);
                    break;
            }
            return dir;
        }

        /// <summary>
        /// A rooted path returns false, because Path.Combine would otherwise drop the base folder.
        /// </summary>
        static private bool ValidateRelativePath(string path)
        {
            return !Path.IsPathRooted(path);
        }

        public static bool FileExists(string file)
        {
            return FileExists(file, AtlasIOLocation.AppData);
        }

        public static bool FileExists(string file, AtlasIOLocation location)
        {
            return ValidateRelativePath(file) && File.Exists(Path.Combine(GetPath(location), file));
        }

        public static bool DirectoryExists(string dirPath)
        {
            return DirectoryExists(dirPath, AtlasIOLocation.AppData);
        }

        private static bool DirectoryExists(string dirPath, AtlasIOLocation location)
        {
            return new DirectoryInfo(Path.Combine(GetPath(location), dirPath)).Exists;
        }

        public static void Delete(string file)
        {
            Delete(file, AtlasIOLocation.AppData);
        }

        /// <summary>
        /// A name containing '*' is a search pattern over the base folder. Directory.GetFiles
        /// returns full paths, and Path.Combine keeps a rooted second argument unchanged, so each
        /// match is deleted as found. A plain name that does not exist is ignored.
        /// </summary>
        public static void Delete(string file, AtlasIOLocation location)
        {
            if (file.Contains("*"))
            {
                // The combined path is rooted, so the nested Path.Combine inside DirectoryExists
                // uses it as given.
                if (DirectoryExists(Path.GetDirectoryName(Path.Combine(GetPath(location), file))))
                {
                    foreach (var entry in Directory.GetFiles(GetPath(location), file))
                    {
                        File.Delete(Path.Combine(GetPath(location), entry));
                    }
                }
            }
            else
            {
                if (FileExists(file, location))
                {
                    File.Delete(Path.Combine(GetPath(location), file));
                }
            }
        }

        public static DirectoryInfo GetDirectory(string path)
        {
            return GetDirectory(path, AtlasIOLocation.AppData);
        }

        public static void CreateDirectory(string dirPath)
        {
            CreateDirectory(dirPath, AtlasIOLocation.AppData);
        }

        /// <summary>
        /// Returns a DirectoryInfo without creating or checking the folder.
        /// </summary>
        public static DirectoryInfo GetDirectory(string path, AtlasIOLocation location)
        {
            return new DirectoryInfo(Path.Combine(GetPath(location), path));
        }

        private static void CreateDirectory(string dirPath, AtlasIOLocation location)
        {
            CreateDirectoryPath(Path.Combine(GetPath(location), dirPath));
        }

        /// <summary>
        /// Creates the ancestors first, then this folder. A path with no parent, such as a drive
        /// root, is never created.
        /// </summary>
        private static void CreateDirectoryPath(string path)
        {
            var dir = new DirectoryInfo(path);
            if (!dir.Exists)
            {
                if (dir.Parent != null)
                {
                    CreateDirectoryPath(dir.Parent.FullName);
                    Directory.CreateDirectory(dir.FullName);
                }
            }
        }

        public static void SaveWithBak(XmlDocument xmlDocument, string path)
        {
            SaveWithBak(xmlDocument, path, AtlasIOLocation.AppData);
        }

        /// <summary>
        /// The order keeps the previous content on disk until the new file is complete. The new XML
        /// goes to .AtlasTmp, the old file moves to .AtlasBak, and the temp file takes its name. If
        /// the save stops midway, either the backup or the temp file still holds a full copy. After
        /// a successful save only the target remains. Any failure is logged at Information level
        /// and rethrown as a new Exception that carries only the message.
        /// </summary>
        public static void SaveWithBak(XmlDocument xmlDocument, string path, AtlasIOLocation location)
        {
            var fullFilePath = string.Empty;
            try
            {
                // Rooted paths are used as given. The containing folder is created here.
                fullFilePath = FinalPathValid(path, location);
                var bakFileName = fullFilePath + ".AtlasBak";
                var tmpFileName = fullFilePath + ".AtlasTmp";

                // Remove any exisiting temp file
                if (File.Exists(tmpFileName))
                {
                    // Clears a temp file left by an earlier failed save.
                    File.Delete(tmpFileName);
                }

                // Save to temp file
                xmlDocument.Save(tmpFileName);

                // Remove any exisiting BAK file
                if (File.Exists(bakFileName))
                {
                    File.Delete(bakFileName);
                }

                // Rename exisitng file to BAK file
                if (File.Exists(fullFilePath))
                {
                    // File.Move fails when its target exists, which is why a stale backup is
                    // deleted first.
                    File.Move(fullFilePath, bakFileName);
                }

                // Rename TMP file to file name
                File.Move(tmpFileName, fullFilePath);

                // Remove BAK file
                if (File.Exists(bakFileName))
                {
                    File.Delete(bakFileName);
                }
            }
            catch (Exception ex)
            {
                // File locked or other error
                var errMsg = string.Format("Error saving file '{0}'\r\n{1}", fullFilePath, ex.Message);
                AtlasEventLog.Write(errMsg, EventLogEntryType.Information, AtlasEventLog.EventSource.Atlas6);
                throw new Exception(errMsg);
            }
        }

        public static AtlasFileStream OpenStream(string path, FileMode fileMode, FileAccess fileAccess, AtlasIOLocation location)
        {
            // The folder is created before the stream opens.
            return new AtlasFileStream(FinalPathValid(path, location), fileMode, fileAccess);
        }

        public static AtlasFileStream OpenStream(string path, FileMode fileMode, FileAccess fileAccess)
        {
            return OpenStream(path, fileMode, fileAccess, AtlasIOLocation.AppData);
        }

        /// <summary>
        /// Example: "Logs\a.txt" with AppData becomes the roaming application folder plus
        /// "Logs\a.txt", and Logs is created when it is missing.
        /// </summary>
        private static string FinalPathValid(string path, AtlasIOLocation location)
        {
            var fullFilePath = Path.IsPathRooted(path) ? path : Path.Combine(GetPath(location), path);
            CreateDirectoryPath(Path.GetDirectoryName(fullFilePath));
            return fullFilePath;
        }

        /// <summary>
        /// Returns null when the file is absent, not an empty document.
        /// </summary>
        internal static XmlDocument Load(string fileName, AtlasIOLocation location)
        {
            XmlDocument xmlDocument = null;
            var fullFilePath = Path.Combine(AtlasFile.GetPath(location), fileName);
            if (System.IO.File.Exists(fullFilePath))
            {
                xmlDocument = new XmlDocument();
                xmlDocument.Load(fullFilePath);
            }
            return xmlDocument;
        }

        /// <summary>
        /// Any file already at the new name is deleted, with a warning logged, before the move. The
        /// old file must exist for File.Move to succeed.
        /// </summary>
        public static void RenameOldLicenseFile(string oldFileNam, string newFileName, AtlasIOLocation location)
        {
            var oldFilePath = Path.Combine(AtlasFile.GetPath(location), oldFileNam);
            var newFilePath = Path.Combine(AtlasFile.GetPath(location), newFileName);

            if (File.Exists(newFilePath))
            {
                File.Delete(newFilePath);
                var msg = string.Format("{0} already exist, and will be remove before rename the old license file", newFilePath);
                AtlasEventLog.Write(msg, System.Diagnostics.EventLogEntryType.Warning, AtlasEventLog.EventSource.Atlas6);
            }
            
            File.Move(oldFilePath, newFilePath);
        }

        /// <summary>
        /// The name defaults to the type's short name with ".xml". A missing file gives a fresh new
        /// T(). FileShare.None makes the open fail with IOException while another handle is open,
        /// and that failure leads to a retry.
        /// </summary>
        public static T Load<T>(AtlasIOLocation location = AtlasIOLocation.Common, string fileName = null, string fileExtension = "xml") where T : new()
        {
            var objectToLoad = new T();
            int retry = 0;
            while (retry < RetryLimit)
            {
                try
                {
                    var serializer = new DataContractSerializer(typeof(T));

                    var filePath = GetFilePath(location, fileName ?? AtlasFile.FilenameDefault(typeof(T)), fileExtension);
                    if (File.Exists(filePath))
                    {
                        using (Stream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            objectToLoad = (T)(serializer.ReadObject(fileStream));
                        }
                    }

                    return objectToLoad;
                }
                catch (IOException)
                {
                    // With retry running 0 to 8, the code sleeps retry×100 ms and tries again. The
                    // tenth consecutive failure rethrows. Exceptions other than IOException are
                    // never retried.
                    if (retry < RetryLimit - 1)
                    {
                        RetrySleep(retry++);
                        continue;
                    }

                    throw;
                }
            }

            return objectToLoad;
        }

        /// <summary>
        /// Attempt n waits n*100 ms, so the first retry is immediate and the nine retries wait
        /// 0+100+...+800 = 3600 ms in all.
        /// </summary>
        private static void RetrySleep(int retry)
        {
            Thread.Sleep(retry * 100);
        }

        /// <summary>
        /// Writes indented XML straight to the target, which XmlWriter.Create overwrites, with no
        /// temp file or backup. Failures are retried as in Load&lt;T&gt;.
        /// </summary>
        public static void Save<T>(T obj, AtlasIOLocation location = AtlasIOLocation.Common, string fileName = null, string fileExtension = "xml")
        {
            int retry = 0;
            while (retry < RetryLimit)
            {
                try
                {
                    var serializer =
                        new DataContractSerializer(typeof(T));
                    var filePath = GetFilePath(location, fileName ?? AtlasFile.FilenameDefault(typeof(T)), fileExtension);
                    var xmlWriterSettings = new XmlWriterSettings { Indent = true };
                    using (var writer = XmlWriter.Create(filePath, xmlWriterSettings))
                    {
                        serializer.WriteObject(writer, obj);
                        writer.Flush();
                    }
                    return;
                }
                catch (IOException)
                {
                    if (retry < RetryLimit - 1)
                    {
                        RetrySleep(retry++);
                        continue;
                    }

                    throw;
                }
            }
        }

        private static string FilenameDefault(Type type)
        {
            // Keeps the text after the last '.' of Type.ToString(). A type named "A.B.Settings"
            // gives "Settings". A nested "A.B+C" gives "B+C".
            return type.ToString().Split('.')[type.ToString().Split('.').Length - 1];
        }

        /// <summary>
        /// Creates any missing folder, including subfolders named inside fileName.
        /// </summary>
        private static string GetFilePath(AtlasIOLocation location, string fileName, string fileExtension)
        {
            var result = Path.Combine(AtlasFile.GetPath(location), fileName + "." + fileExtension);
            var folderPath = Path.GetDirectoryName(result);
            if (!string.IsNullOrEmpty(folderPath) && !Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            return result;
        }

        public static void DeleteDirectory(string path)
        {
            // The path is not resolved against a base folder. Contents are removed recursively.
            Directory.Delete(path, true);
        }

        /// <summary>
        /// Returns a folder for this application of the current user for temporary files
        /// </summary>
        public static DirectoryInfo GetTempDirectory()
        {
            return AtlasFile.GetDirectory(TempDirectoryName);
        }

    }
}
