/*
 * Manages a workspace folder on disk and converts date filter strings in server queries. Workspace
 * creates a root folder with Snippets and Presentations subfolders. It lists, saves and loads
 * snippet files through AtlasIO, stores presentations as indented DataContract XML with the
 * .atlas6proj extension, and can copy, rename or delete the whole folder. RangeDateConverter
 * rewrites Date and DateTime range field values of a query: each comma-separated entry is either
 * replaced by the dates of a matching date interval code, or parsed in the client culture and
 * reformatted in the target culture. The other classes are small holders for file names,
 * expressions and notification messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using GalaSoft.MvvmLight.Threading;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.CommonClient
{
    /// <summary>
    /// Pairs a presentation file path with its Project; GetPresentationFileList leaves Presentation
    /// null and GetPresentations fills it in.
    /// </summary>
    public class PresentationFileInfo
    {
        public PresentationFileInfo(string fileName, Project presentation)
        {
            FileName = fileName;
            Presentation = presentation;
        }
        public string FileName { get; set; }
        public Project Presentation { get; set; }
    }

    public class Expression
    {
        private const string _fieldStart = "[";
        private const string _fieldEnd = "]";

        private string _name = "";
        /// <summary>
        /// Starts empty; nothing in this class adds to it, so it is filled only through the list
        /// the Fields property returns.
        /// </summary>
        private List<string> _fields = new List<string>();
        private string _calculation = "";

        public Expression(string name, string calculation)
        {
            _name = name;
            _calculation = calculation;
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public List<string> Fields
        {
            get
            {
                return _fields;
            }
        }

        public string Calculation
        {
            get { return _calculation; }
        }

        /// <summary>
        /// Wraps a field name in the calculation's brackets, e.g. "Amount" becomes "[Amount]".
        /// </summary>
        public string FieldInCalculation(string field)
        {
            return String.Format("{0}{1}{2}", _fieldStart, field, _fieldEnd);
        }
    }
    public static class RangeDateConverter
    {
        /// <summary>
        /// Built once in the static constructor and compiled, since it is matched against every
        /// date range entry.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _regex;

        static RangeDateConverter()
        {
            // Matches either "From..To" with both ends captured lazily ("1/2/24..5/2/24" gives
            // From "1/2/24" and To "5/2/24"), or a leading > or < followed by a date. Anything
            // else does not match and is parsed as a single date.
            _regex = new System.Text.RegularExpressions.Regex(@"^(?<FromTo>(?<From>.*?)\.\.(?<To>.*?))$|^(?<Sign>[><])(?<Date>.+)$",
                 System.Text.RegularExpressions.RegexOptions.Compiled
                 );
        }

        public static void Convert(IServerQuery query, Dictionary<string, IQueryResult> dateIntervals, string shortDatePattern, string dateTimePattern, CultureInfo clientCulture, string dataAreaIdDefault, CultureInfo targetCulture)
        {
            List<FieldString> dateTimeRangeFields = new List<FieldString>();
            List<FieldString> dateRangeFields = new List<FieldString>();

            // Cast throws if any range field is not a FieldString. Only fields whose Type
            // attribute is exactly "Date" or "DateTime" (case-sensitive) are collected; all others
            // keep their values.
            foreach (FieldString field in query.DataSourcesList.SelectMany(ds => ds.RangeFields.Values).Cast<FieldString>())
            {
                string type;
                if (field.Attributes.TryGetValue("Type", out type) && !String.IsNullOrEmpty(type))
                {
                    if (type.Equals("Date"))
                    {
                        dateRangeFields.Add(field);
                    }
                    else if (type.Equals("DateTime"))
                    {
                        dateTimeRangeFields.Add(field);
                    }
                }
            }

            IQueryResult dateInterval;
            // Nothing changes unless dateIntervals holds an entry for dataAreaIdDefault; that one
            // interval result is then searched for every entry of every field.
            if (dateIntervals.TryGetValue(dataAreaIdDefault, out dateInterval))
            {
                foreach (var field in dateRangeFields)
                {
                    // A null or non-string Value is treated as empty. Parts are trimmed and
                    // rejoined with "," and no spaces, so "a, b" becomes "a,b" even when neither
                    // part is rewritten.
                    var ranges = ((field.Value as string) ?? string.Empty).Split(',');
                    var values = new List<string>();
                    foreach (var range in ranges)
                    {
                        var val = range.Trim();
                        // An entry equal to an interval code (ignoring case) becomes that
                        // interval's "from..to" in the short date pattern. The same holds for
                        // DateTime fields, with no time and no UTC shift.
                        if (CheckIsDateInterval(val, dateInterval))
                        {
                            values.Add(ExpandDateInterval(dateInterval, shortDatePattern, targetCulture));
                            continue;
                        }

                        values.Add(ParseFilterString(val, clientCulture, targetCulture, shortDatePattern, false));
                    }
                    field.Value = String.Join(",", values);
                }

                foreach (var field in dateTimeRangeFields)
                {
                    var ranges = ((field.Value as string) ?? string.Empty).Split(',');
                    var values = new List<string>();
                    foreach (var range in ranges)
                    {
                        var val = range.Trim();
                        if (CheckIsDateInterval(val, dateInterval))
                        {
                            values.Add(ExpandDateInterval(dateInterval, shortDatePattern, targetCulture));
                            continue;
                        }

                        // A space is taken to mean the entry carries a time. Such entries use
                        // dateTimePattern and are shifted from local time to UTC; entries without
                        // a space are formatted as plain dates with no shift.
                        if (IsContainTime(val))
                        {
                            values.Add(ParseFilterString(val, clientCulture, targetCulture, dateTimePattern, true));
                            continue;
                        }

                        values.Add(ParseFilterString(val, clientCulture, targetCulture, shortDatePattern, false));
                    }
                    field.Value = String.Join(",", values);
                }
            }
        }

        private static bool CheckIsDateInterval(string dateIntervalCode, IQueryResult dateInterval)
        {
            // Restarts the reader and scans rows until a code matches, returning at once.
            // ExpandDateInterval is called right after with no Read in between, so its GetValue
            // calls see the reader as this scan left it.
            dateInterval.InitReader();
            while (dateInterval.Read())
            {
                if (dateInterval.GetStringValue(AxConstants.AxDateInterval.CODE_FIELD_KEY, Thread.CurrentThread.CurrentCulture, "").Equals(dateIntervalCode, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsContainTime(string str)
        {
            return str.Contains(" ");
        }

        private static string ParseFilterString(string filterValue, CultureInfo clientCulture, CultureInfo targetCulture, string outputDatePattern, bool isConvertToUtc)
        {
            string res = filterValue;
            // Each end of a range and the date after a sign are converted separately; e.g.
            // ">311224" keeps ">" and converts "311224". Input the regex does not match is
            // converted whole, and any part that fails to parse comes back unchanged.
            System.Text.RegularExpressions.Match m = _regex.Match(filterValue);
            if (m.Success)
            {
                if (m.Groups["FromTo"].Success)
                {
                    var from = ParseDateTime(m.Groups["From"].Value, clientCulture, targetCulture, outputDatePattern, isConvertToUtc);
                    var to = ParseDateTime(m.Groups["To"].Value, clientCulture, targetCulture, outputDatePattern, isConvertToUtc);

                    res = String.Format("{0}..{1}", from, to);
                }
                else if (m.Groups["Sign"].Success)
                {
                    res = String.Format("{0}{1}", m.Groups["Sign"].Value, ParseDateTime(m.Groups["Date"].Value, clientCulture, targetCulture, outputDatePattern, isConvertToUtc));
                }
                else
                {
                    AtlasEventLog.Write(String.Format("RangeDateConverter.ParseFilterString(): Regex match, but group missing for '{0}'", res), EventLogEntryType.Information, AtlasEventLog.EventSource.General);
                    res = ParseDateTime(res, clientCulture, targetCulture, outputDatePattern, isConvertToUtc);
                }
            }
            else
            {
                res = ParseDateTime(res, clientCulture, targetCulture, outputDatePattern, isConvertToUtc);
            }

            return res;
        }

        private static string ParseDateTime(string str, CultureInfo clientCulture, CultureInfo targetCulture, string outputPattern, bool isConvertToUtc)
        {
            int num;
            if (Int32.TryParse(str, out num))
            {
                // 6 or 8 digits: insert separators after the first and second pair of digits
                if (str.Length == 6 || str.Length == 8)
                {
                    // Insert(4) runs before Insert(2) so the first index still counts from the
                    // original digits. "311224" becomes "3112/24" and then "31/12/24", and
                    // "31122024" becomes "31/12/2024". Which pair is day, month or year is left to
                    // the client culture.
                    str = str.Insert(4, "/").Insert(2, "/");
                }
            }

            DateTime value;
            if (DateTime.TryParse(str, clientCulture, DateTimeStyles.None, out value))
            {
                // The value is marked Local before ToUniversalTime, so it is shifted by the
                // machine's local offset whatever Kind TryParse returned.
                if (isConvertToUtc)
                {
                    value = DateTime.SpecifyKind(value, DateTimeKind.Local);
                    value = value.ToUniversalTime();
                }

                // Formatting with targetCulture makes separators and names follow that culture
                // rather than the client's.
                str = value.ToString(outputPattern, targetCulture);
            }

            return str;
        }

        private static string ExpandDateInterval(IQueryResult dateIntervals, string shortDatePattern, CultureInfo targetCulture)
        {
            string result = String.Empty;

            // A null bound leaves its side empty, so an interval with only a from date gives
            // "<from>.."; a non-null value that is not a DateTime makes the cast throw.
            object toVal = dateIntervals.GetValue(AxConstants.AxDateInterval.TO_DATE_KEY);
            if (toVal != null)
            {
                result = ((DateTime)toVal).ToString(shortDatePattern, targetCulture);
            }

            string from = String.Empty;
            object fromVal = dateIntervals.GetValue(AxConstants.AxDateInterval.FROM_DATE_KEY);
            if (fromVal != null)
            {
                from = ((DateTime)fromVal).ToString(shortDatePattern, targetCulture);
            }

            return String.Format("{0}{1}{2}", from, "..", result);
        }
    }

    public class SystemNotificationLog
    {
        /// <summary>
        /// isError defaults to false, so a plain message is treated as informational.
        /// </summary>
        public SystemNotificationLog(string logMessage, bool isError = false)
        {
            IsError = isError;
            NotificationMessage = logMessage;
        }
        public bool IsError { get; set; }
        public string NotificationMessage { get; set; }
    }
    public class Workspace : IWorkspace
    {
        private const String SnippetsDirectoryName = "Snippets";
        private const String PresentationsDirectoryName = "Presentations";

        public string Title { get; set; }
        private DirectoryInfo RootDirectory { get; set; }
        private DirectoryInfo PresentationsDirectory { get; set; }
        private DirectoryInfo _snippetsDirectory;
        public DirectoryInfo SnippetsDirectory
        {
            get
            {
                return _snippetsDirectory;
            }
            set
            {
                _snippetsDirectory = value;
            }
        }

        public Workspace(DirectoryInfo dir)
        {
            RootDirectory = dir;
            Title = dir.Name;

            // Subfolder paths are fixed first, and then each of the three folders is created if
            // missing, so a workspace on an unused path comes up fully laid out.
            SnippetsDirectory = new DirectoryInfo(Path.Combine(RootDirectory.FullName, SnippetsDirectoryName));
            PresentationsDirectory = new DirectoryInfo(Path.Combine(RootDirectory.FullName, PresentationsDirectoryName));

            if (!RootDirectory.Exists)
            {
                RootDirectory.Create();
                // Refresh updates the cached Exists state that DirectoryInfo kept from before
                // Create.
                RootDirectory.Refresh();
            }
            if (!SnippetsDirectory.Exists)
            {
                SnippetsDirectory.Create();
                SnippetsDirectory.Refresh();
            }
            if (!PresentationsDirectory.Exists)
            {
                PresentationsDirectory.Create();
                PresentationsDirectory.Refresh();
            }
        }

        public IEnumerable<SnippetFileInfo> GetSnippets()
        {
            // Root snippets are labelled with the workspace title and each direct subfolder's
            // snippets with that folder's name; deeper folders are not searched.
            var root = GetSnippets(SnippetsDirectory, Title);
            var subFolders = SnippetsDirectory.GetDirectories().SelectMany(dir => GetSnippets(dir, dir.Name));

            return root.Concat(subFolders);
        }

        public IEnumerable<SnippetFileInfo> GetSnippets(DirectoryInfo dir, string directoryName)
        {
            // Within a folder the most recently accessed files come first. Name is the file name
            // without its extension, and the full path goes into SnippetFileInfo.
            return dir.GetFiles(String.Format("*.{0}", "Atlas6Snippet"), SearchOption.TopDirectoryOnly)
                .OrderByDescending(file => file.LastAccessTime)
                .Select(file => new SnippetFileInfo(new AtlasSavedQuery
                {
                    Name = Path.GetFileNameWithoutExtension(file.Name),
                    Directory = directoryName,
                    Location = SavedQueryLocation.Local
                }, file.FullName));
        }

        public void Delete()
        {
            // The recursive delete removes the root folder together with every snippet and
            // presentation in it.
            RootDirectory.Delete(true);
        }

        public IWorkspace Duplicate()
        {
            var dir = RootDirectory;
            var parentDir = dir.Parent;
            var copySignature = "-copy";

            // Picks the first free sibling name: "Sales" becomes "Sales-copy", then "Sales-copy1",
            // "Sales-copy2" and so on.
            var newDirName = Path.Combine(parentDir.FullName, dir.Name + copySignature);

            int i = 1;
            while (Directory.Exists(newDirName))
            {
                newDirName = Path.Combine(parentDir.FullName, dir.Name + copySignature + i);
                ++i;
            }

            DirectoryCopy(dir.FullName, newDirName, true);

            // The copy gets a fresh Workspace, whose constructor also adds any missing standard
            // subfolders.
            return new Workspace(new DirectoryInfo(newDirName));
        }

        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            var dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            var files = dir.GetFiles();
            foreach (var file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // Overwrite is false, so copying onto an existing file throws; Duplicate only
                // passes a destination that did not exist when it checked.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string newDestDirName = Path.Combine(destDirName, subdir.Name);
                    // Recursion copies the whole tree depth-first.
                    DirectoryCopy(subdir.FullName, newDestDirName, copySubDirs);
                }
            }
        }

        public void Rename(string newTitle)
        {
            var newPath = Path.Combine(RootDirectory.Parent.FullName, newTitle);
            // MoveTo throws if the target already exists. Only RootDirectory moves; Title and the
            // cached subfolder paths keep their earlier values.
            RootDirectory.MoveTo(newPath);
        }

        public void SaveSnippet(AtlasSnippet snippet, string subDirectoryName, string fileTitle, bool isOverwrite)
        {
            var fileInfo = GetSnippetFile(subDirectoryName, fileTitle);
            var isExistedFile = fileInfo.Exists;

            // Without overwrite an existing file is opened and truncated before it is written.
            if(isExistedFile && isOverwrite) fileInfo.Delete();

            // Creating the subfolder first lets a snippet be saved into a new named folder under
            // Snippets.
            var subDir = fileInfo.Directory;
            if (subDir != null && !subDir.Exists)
            {
                subDir.Create();
                subDir.Refresh();
            }

            using (var fs = fileInfo.Open(FileMode.Create, FileAccess.Write))
            {
                AtlasIO.Serialize(snippet, fs);
            }
        }

        public FileInfo GetSnippetFile(string subDirectoryName, string fileTitle)
        {
            // An empty subfolder name targets the Snippets folder itself. For example, "Sales" and
            // "Q1" give Snippets\Sales\Q1.Atlas6Snippet.
            return new FileInfo(Path.Combine(String.IsNullOrEmpty(subDirectoryName) ? SnippetsDirectory.FullName : Path.Combine(SnippetsDirectory.FullName, subDirectoryName), String.Format("{0}.{1}", fileTitle, "Atlas6Snippet")));
        }

        public AtlasSnippet LoadSnippet(string fileName)
        {
            var fileInfo = new FileInfo(fileName);

            // A missing file gives null instead of an exception, and a loaded snippet records its
            // source path in LastFileName.
            if (fileInfo.Exists)
            {
                using (var fs = fileInfo.OpenRead())
                {
                    var snippet = AtlasIO.Deserialize<AtlasSnippet>(fs);

                    if (snippet != null) snippet.LastFileName = fileName;

                    return snippet;
                }
            }
            else
            {
                return null;
            }
        }

        public const string PROJECT_EXTENSION = ".atlas6proj";
        /// <summary>
        /// Used as a file dialog filter: the text before the bar is shown, and the pattern after it
        /// selects *.atlas6proj files.
        /// </summary>
        public const String PROJECT_DIALOG_FILTER = "Atlas 6 Projects (*" + PROJECT_EXTENSION + ")|*" + PROJECT_EXTENSION;

        public IEnumerable<PresentationFileInfo> GetPresentationFileList()
        {
            var directory = PresentationsDirectory;

            if (directory.Exists)
            {
                // Only top-level files of the Presentations folder are listed, with Presentation
                // left null. The Select is deferred, so each enumeration builds new
                // PresentationFileInfo objects.
                return directory.GetFiles(String.Format("*{0}", PROJECT_EXTENSION))
                    .Select(file => new PresentationFileInfo(file.FullName, null));
            }
            return new PresentationFileInfo[] {};
        }

        public IEnumerable<PresentationFileInfo> GetPresentations()
        {
            var fileInfoList = GetPresentationFileList();

            // An iterator: files are loaded one at a time as the caller enumerates. A file that
            // throws or loads as null is skipped rather than ending the listing.
            foreach (var fileInfo in fileInfoList)
            {
                Project project;
                try
                {
                    project = LoadPresentation(fileInfo.FileName);
                }
                catch
                {
                    project = null;
                }

                if (project != null)
                {
                    // The same PresentationFileInfo from the list is filled in and yielded.
                    fileInfo.Presentation = project;
                    yield return fileInfo;
                }
            }
        }

        public static Project LoadPresentation(string fileName)
        {
            Project result = null;

            if (File.Exists(fileName))
            {
                try
                {
                    var ser = new DataContractSerializer(typeof(Project));
                    // FileShare.None opens the file exclusively, so a file held open elsewhere
                    // fails to load; the exception is logged and null is returned.
                    using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        result = (Project)ser.ReadObject(stream);
                        // The dates and Name come from the file system and override values stored
                        // in the XML, so renaming the file renames the project.
                        result.DateCreated = File.GetCreationTime(fileName);
                        result.DateModified = File.GetLastWriteTime(fileName);
                        result.Name = Path.GetFileNameWithoutExtension(fileName);
                    }
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Presentation);
                }
            }

            return result;
        }

        public static bool IsValidProjectTitle(string projectTitle)
        {
            // Rejects titles containing any character not allowed in file names, since the title
            // becomes the file name; a null title throws.
            return projectTitle.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public static void SavePresentation(Project project, string dirPath)
        {
            var dir = new DirectoryInfo(dirPath);
            if (!dir.Exists) dir.Create();

            // The file name is the project name plus .atlas6proj, and LoadPresentation reads Name
            // back from it.
            var fileName = Path.Combine(dirPath, project.Name + PROJECT_EXTENSION);
            
            if (File.Exists(fileName))    // Overwrite
            {
                // File.OpenWrite does not truncate an existing file, so deleting first stops a
                // shorter new document from leaving old bytes at its end.
                File.Delete(fileName);
            }
            using (Stream stream = File.OpenWrite(fileName))
            {
                SerializePresentation(project, stream);
            }
        }

        public static void SerializePresentation(Project project, Stream stream)
        {
            var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(Project));
            // Disposing the XmlWriter flushes it. The stream stays open for the caller to close,
            // as XmlWriterSettings leaves CloseOutput false by default.
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(stream, new System.Xml.XmlWriterSettings { Indent = true }))
            {
                serializer.WriteObject(writer, project);
            }
        }

        public void SavePresentation(Project project)
        {
            // Saves into this workspace's Presentations folder.
            SavePresentation(project, PresentationsDirectory.FullName);
        }

        public bool IsProjectFileExists(string projectTitle)
        {
            return File.Exists(Path.Combine(PresentationsDirectory.FullName, projectTitle + PROJECT_EXTENSION));
        }

        public void DeletePresentation(string projectTitle)
        {
            // Checking first makes deleting a missing project a no-op.
            if(IsProjectFileExists(projectTitle))
                File.Delete(Path.Combine(PresentationsDirectory.FullName, projectTitle + PROJECT_EXTENSION));
        }
    }

    /// <summary>
    /// Pairs a saved-query descriptor with the full path of its snippet file, as built by
    /// GetSnippets.
    /// </summary>
    public class SnippetFileInfo
    {
        public AtlasSavedQuery QueryInfo { get; set; }
        public String FileName { get; set; }

        public SnippetFileInfo(AtlasSavedQuery queryInfo, String fileName)
        {
            QueryInfo = queryInfo;
            FileName = fileName;
        }
    }
}
