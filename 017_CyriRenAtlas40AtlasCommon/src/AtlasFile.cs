/*
 * Resolves per-user and machine-wide storage folders under an application subfolder, and performs
 * file and directory operations relative to them. Callers pass relative paths plus an
 * AtlasIOLocation; overloads without a location default to AppData. GetPath maps the location to a
 * base folder, and most helpers combine it with the caller's path before touching the file system.
 * SaveWithBak and OpenStream go through FinalPathValid, which accepts rooted paths and creates
 * missing parent folders first, while FileExists rejects rooted paths outright.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;

namespace CyriRen.Atlas40.AtlasCommon
{
    public class AtlasFile
    {
        #region Private Members
        /// <summary>
        /// Subfolder appended to every base folder, so AppData resolves to &lt;roaming app
        /// data&gt;\CyriRen\Atlas4.
        /// </summary>
        private static readonly string ApplicationName = Path.Combine("CyriRen", "Atlas4");
        private static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        private static readonly string LocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private static readonly string CommonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        #endregion

        public enum AtlasIOLocation
        {
            AppData,
            Common,
            Pre2200,
            Server,
            SharedData,
            Configuration,
            Local
        }

        #region Public Static Methods

        /// <summary>
        /// Only AppData and Common get their own base; Pre2200, Server, SharedData, Configuration
        /// and Local all take the default branch and resolve to the local, non-roaming application
        /// data folder.
        /// </summary>
        public static string GetPath(AtlasIOLocation location)
        {
            string path;

            switch (location)
            {
                case AtlasIOLocation.AppData:
                    path = Path.Combine(AppData, ApplicationName);
                    break;
                case AtlasIOLocation.Common:
                    path = Path.Combine(CommonAppData, ApplicationName);
                    break;
                default:
                    path = Path.Combine(LocalAppData, ApplicationName);
                    break;
            }

            return path;
        }

        #region File functions
        /// <summary>
        /// Returns false for rooted paths such as C:\x.xml, which keeps FileExists limited to names
        /// under the location folder.
        /// </summary>
        private static bool ValidateRelativePath(string path)
        {
            return !Path.IsPathRooted(path);
        }

        public static bool FileExists(string file)
        {
            return FileExists(file, AtlasIOLocation.AppData);
        }

        public static bool FileExists(string file, AtlasIOLocation location)
        {
            // A rooted path makes this return false even when the file exists, and the non-pattern
            // branch of Delete then skips it.
            if (!ValidateRelativePath(file)) return false;

            return File.Exists(Path.Combine(GetPath(location), file));
        }

        #endregion

        #region Directory functions

        public static bool DirectoryExists(string dirPath)
        {
            return DirectoryExists(dirPath, AtlasIOLocation.AppData);
        }

        /// <summary>
        /// There is no rooted-path check here: Path.Combine returns a rooted dirPath unchanged, so
        /// absolute directories are tested as given, which Delete relies on when it passes an
        /// already absolute folder.
        /// </summary>
        private static bool DirectoryExists(string dirPath, AtlasIOLocation location)
        {
            return new DirectoryInfo(Path.Combine(GetPath(location), dirPath)).Exists;
        }
        #endregion

        #region Delete functions
        public static void Delete(string file)
        {
            Delete(file, AtlasIOLocation.AppData);
        }

        public static void Delete(string file, AtlasIOLocation location)
        {
            // A '*' switches to pattern mode: the whole argument, e.g. 'Logs\*.log', is the search
            // pattern for Directory.GetFiles under the base folder, and because each returned path
            // is rooted, the Path.Combine on it yields that path unchanged.
            if (file.Contains("*"))
            {
                var dir = Path.GetDirectoryName(Path.Combine(GetPath(location), file));
                if (DirectoryExists(dir))
                {
                    foreach (var f in Directory.GetFiles(GetPath(location), file))
                    {
                        File.Delete(Path.Combine(GetPath(location), f));
                    }
                }
            }
            else if (FileExists(file, location))
            {
                // Names without '*' go through FileExists, so a missing file or a rooted name is a
                // silent no-op rather than an error.
                File.Delete(Path.Combine(GetPath(location), file));
            }
        }
        #endregion

        #region GetDirectory functions
        public static DirectoryInfo GetDirectory(string path)
        {
            return GetDirectory(path, AtlasIOLocation.AppData);
        }
        public static void CreateDirectory(string dirPath)
        {
            CreateDirectory(dirPath, AtlasIOLocation.AppData);
        }

        private static DirectoryInfo GetDirectory(string path, AtlasIOLocation location)
        {
            return new DirectoryInfo(Path.Combine(GetPath(location), path));
        }

        private static void CreateDirectory(string dirPath, AtlasIOLocation location)
        {
            CreateDirectoryPath(Path.Combine(GetPath(location), dirPath));
        }

        /// <summary>
        /// Builds missing folders top-down by recursing to the parent first; an existing path does
        /// nothing, and a missing path with no parent (a drive root) is never created.
        /// </summary>
        private static void CreateDirectoryPath(string path)
        {
            var outputDir = new DirectoryInfo(path);
            if (!outputDir.Exists)
            {
                if (outputDir.Parent != null)
                {
                    CreateDirectoryPath(outputDir.Parent.FullName);
                    Directory.CreateDirectory(outputDir.FullName);
                }
            }
        }
        #endregion

        #region Save/write functions
        public static void SaveWithBak(XmlDocument xmlDocument, string path)
        {
            SaveWithBak(xmlDocument, path, AtlasIOLocation.AppData);
        }

        public static void SaveWithBak(XmlDocument xmlDocument, string path, AtlasIOLocation location)
        {
            var filePath = string.Empty;

            try
            {
                filePath = FinalPathValid(path, location);
                var tempFile = filePath + ".AtlasTmp";
                var bakFile = filePath + ".AtlasBak";

                //delete existing TEMP file
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }

                //save new data into TEMP file
                xmlDocument.Save(tempFile);

                //delete existing BAK file
                if (File.Exists(bakFile))
                {
                    // File.Move throws if the destination exists, so a stale backup must be
                    // removed before the current file is renamed onto it.
                    File.Delete(bakFile);
                }

                //rename actual file into BAK file
                if (File.Exists(filePath))
                {
                    // From here until the next Move, the old content exists only as the backup
                    // file.
                    File.Move(filePath, bakFile);
                }

                //rename TEMP file into actual file
                File.Move(tempFile, filePath);

                //delete BAK file
                if (File.Exists(bakFile))
                {
                    File.Delete(bakFile);
                }
            }
            catch (Exception ex)
            {
                // Logs, then throws a plain Exception carrying only the path and the original
                // message; filePath is still empty if resolving the path itself failed.
                var errmsg = string.Format("Error saving file '{0}'\r\n{1}", filePath, ex.Message);
                AtlasEventLog.Write(errmsg);
                throw new Exception(errmsg);
            }
        }
        #endregion

        public static AtlasFileStream OpenStream(string path, FileMode fileMode, FileAccess fileAccess, AtlasIOLocation location)
        {
            return new AtlasFileStream(FinalPathValid(path, location), fileMode, fileAccess);
        }

        public static AtlasFileStream OpenStream(string path, FileMode fileMode, FileAccess fileAccess)
        {
            return OpenStream(path, fileMode, fileAccess, AtlasIOLocation.AppData);
        }

        /// <summary>
        /// Unlike FileExists, rooted paths are used as is; the parent folder is created as a side
        /// effect, even when the caller only opens for reading.
        /// </summary>
        private static string FinalPathValid(string path, AtlasIOLocation location)
        {
            var filePath = Path.IsPathRooted(path) ? path : Path.Combine(GetPath(location), path);
            CreateDirectoryPath(Path.GetDirectoryName(filePath));
            return filePath;
        }

        /// <summary>
        /// Returns null rather than throwing when the file is missing.
        /// </summary>
        internal static XmlDocument Load(string fileName, AtlasIOLocation location)
        {
            XmlDocument doc = null;
            var fullFile = Path.Combine(GetPath(location), fileName);
            if (File.Exists(fullFile))
            {
                doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(fullFile);

            }

            return doc;
        }
        #endregion
    }
}
