/*
 * Command-line utility whose first argument, compared in lower case, picks one install or
 * maintenance task: listing or killing processes, compressing or deleting files, setting up the
 * event log, installing certificates and labels, writing INI values, restore points and registry
 * cleanup. Most tasks report through Log, which writes to the console, also writes to the Atlas
 * event log when that log exists, and counts each Error entry in the shared ErrorCount. Main
 * passes ErrorCount to Environment.Exit, so the exit code is the number of errors counted.
 * Name=value arguments are parsed either by ParameterDictionary with lower-cased keys or by
 * WriteIni with keys kept as given.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Utils.Properties;

namespace CyriRen.Atlas6.Utils
{
    internal class Program
    {
        /// <summary>
        /// Lower case because ParameterDictionary lower-cases keys, so "AtlasPath=..." on the
        /// command line is still found.
        /// </summary>
        internal const string ParameterNameAtlasPath = "atlaspath";
        const string Filename = "Filename";          // IniWriteValue Filename parameter indentifier
        const string Section = "Section";            // IniWriteValue Section parameter indentifier
        const string Key = "Key";                    // IniWriteValue Key parameter indentifier
        const string Value = "Value";                // IniWriteValue Value parameter indentifier

        /// <summary>
        /// Raised by Log for Error entries and directly by EventLogCreate on failure, then used as
        /// the process exit code.
        /// </summary>
        static int ErrorCount { get; set; }

        static void Main(string[] args)
        {
            // With no arguments nothing runs and Environment.Exit is not called.
            if (!args.Length.Equals(0))
            {
                var command = args[0].ToLower();

                // An unrecognised command matches no case, does nothing and exits with 0.
                switch (command)
                {
                    case "atlasprocesslist":
                        // The optional second argument is an output file; without it the list goes
                        // to the console.
                        AtlasProcessList(args.Length > 1 ? args[1] : null);
                        break;
                    case "atlasprocesslistkill":
                        AtlasProcessListKill();
                        break;
                    case "cleanup":
                        CleanUp(args);
                        break;
                    case "clienttracelogfilename":
                        ClientTraceLogFilename();
                        break;
                    case "componentsregistedcleanup":
                        ComponentsRegisted.Cleanup(ParameterDictionary(args));
                        break;
                    case "compressfiles":
                        // Skips silently unless there is exactly one extra argument and it names
                        // an existing directory.
                        if (!args.Count().Equals(2) || !Directory.Exists(args.ToList()[1])) break;
                        CompressFiles(args.ToList()[1]);
                        break;
                    case "dataplatformswrite":
                        // Parsing ignores case, e.g. "dataplatformswrite all out.txt" would need a
                        // DataPlatformGroup member named All in some casing.
                        if (args.Length.Equals(3) && Enum.TryParse<DataPlatformGroup>(args[1], true, out DataPlatformGroup dataPlatformGroup))
                            DataPlatformsWrite(dataPlatformGroup, args[2]);
                        break;
                    case "eventlogcreate":
                        EventLogCreate();
                        break;
                    case "eventlogdelete":
                        EventLogDelete();
                        break;
                    case "installcert":
                        CertInstall(args);
                        break;
                    case "installlabels":
                        if (!args.Length.Equals(2)) break;
                        LabelsInstall(args[1]);
                        break;
                    case "processkill":
                        ProcessKill(args);
                        break;
                    case "processlist":
                        ProcessList();
                        break;
                    case "restorepoint":
                        RestorePoint(args);
                        break;
                    case "sqlite":
                        SqliteRename(args);
                        break;
                    case "targetpathcleanup":
                        // TargetPathCleanup returns ErrorCount itself, so this assignment keeps
                        // the count that its delete failures have already added.
                        ErrorCount = TargetPathCleanup(ParameterDictionary(args));
                        break;
                    case "writeini":
                        WriteIni(args);
                        break;
                    case "uninstallcert":
                        CertUninstall();
                        break;
                    case "uninstalllabels":
                        if (args.Length.Equals(2)) LabelsUninstall(args[1]);
                        break;
                }

                Environment.Exit(ErrorCount);
            }
        }

        static void DataPlatformsWrite(DataPlatformGroup dataPlatformGroup, string outputFile)
        {
            try
            {
                // Lines are ordered by their string form. A failure is only printed and does not
                // count toward the exit code.
                File.WriteAllLines(outputFile, DataPlatforms.DataPlatformList(dataPlatformGroup).Select(d => d.ToString()).OrderBy(d => d.ToString()));
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
        }

        /// <summary>
        /// Recurses into subdirectories before handling the files of the current one. Each .cache,
        /// .exe or .dll file is replaced by a compressed copy with ".z" appended, and the original
        /// is deleted.
        /// </summary>
        private static void CompressFiles(string path)
        {
            foreach (var directory in Directory.GetDirectories(path))
                CompressFiles(directory);

            foreach (var file in GetFiles(path, "*.cache;*.exe;*.dll"))
            {
                Console.WriteLine($@"gsCompressConsole compressing '{file}'.");
                var compressedFilename = file + ".z";
                // A leftover .z file is removed first, so compression always writes a fresh file.
                if (File.Exists(compressedFilename))
                    File.Delete(compressedFilename);

                CyriRen.Atlas6.ServerServiceLibrary.Resources.Compress.Process.CompressFile(file, compressedFilename);
                // The original is deleted only after CompressFile returns. Since .z files match
                // none of the patterns, a second run does not compress them again.
                File.Delete(file);
            }
        }

        /// <summary>
        /// Splits searchPattern on ';', runs one top-level search per pattern, concatenates the
        /// results and sorts them. For example, "*.exe;*.dll" gives all .exe and .dll paths in one
        /// sorted array.
        /// </summary>
        static string[] GetFiles(string path, string searchPattern)
        {
            var searchPatterns = searchPattern.Split(';');
            var files = new List<string>();
            foreach (var sp in searchPatterns)
                files.AddRange(Directory.GetFiles(path, sp));
            files.Sort();
            return files.ToArray();
        }

        /// <summary>
        /// Performs the files cleanup logic of deleting all files from the target location based on file types.
        /// </summary>
        /// <remarks>
        /// The process selects the target paths, then the searches all those paths for file types, the actual delete is perform as a separated step.
        /// </remarks>
        private static int TargetPathCleanup(Dictionary<string, string> parameters)
        {
            if (parameters.ContainsKey(ParameterNameAtlasPath))
            {
                // The empty entry makes Path.Combine return the root itself, so the root and three
                // named subfolders are searched, each without recursion.
                string[] paths = { "", "Client", "ManagementService", "Server" };
                string[] fileTypes = { "bat", "dll", "dna", "exe", "xll" };

                // The query is lazy: directory checks and searches run as the foreach below
                // enumerates it.
                var filesToDelete = paths.Select(path => Path.Combine(parameters[ParameterNameAtlasPath], path)).
                    Where(currentPath => Directory.Exists(currentPath)).
                    SelectMany(currentPath => fileTypes.SelectMany(fileType => Directory.GetFiles(currentPath, $@"*.{fileType}")));

                foreach (var file in filesToDelete)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        // Logging as Error raises ErrorCount, so every failed delete adds one to
                        // the returned count and the exit code.
                        Program.Log($"Error deleting file {file}\n{ex.Message}", System.Diagnostics.EventLogEntryType.Error);
                    }
                }
            }
            else
            {
                Program.Log("AtlasPath parameter not supplied.", System.Diagnostics.EventLogEntryType.Information);
            }

            return ErrorCount;
        }

        /// <summary>
        /// Converts Parameter values on the format param=%Param%  into a dictionary.
        /// </summary>
        private static Dictionary<string, string> ParameterDictionary(string[] arguments)
        {
            // Only arguments holding exactly one '=' are kept, so the command word and any value
            // that contains '=' are dropped. "AtlasPath=C:\A" becomes key "atlaspath" with value
            // "C:\A". Two arguments whose keys match once lower-cased make ToDictionary throw.
            return arguments.Select(argument => argument.Split('=')).Where(a => a.Length.Equals(2)).Select(a => new Tuple<string, string>(a[0], a[1])).ToDictionary(p => p.Item1.ToLower(), p => p.Item2);
        }

        private static void WriteIni(string[] args)
        {
            var parms = new Dictionary<string, string>();

            // Starts at 1 to skip the command word. Keys stay case-sensitive here, and a later
            // duplicate overwrites an earlier one.
            for (var i = 1; i < args.Length; i++)
            {
                var parm = args[i].Split('=');
                if (parm.Length.Equals(2))
                    parms[parm[0]] = parm[1];
            }

            // All four of Filename, Section, Key and Value must be present. An empty Filename
            // keeps the default file of AtlasSetupIni.
            if (parms.ContainsKey(Filename) && parms.ContainsKey(Section) && parms.ContainsKey(Key) && parms.ContainsKey(Value))
            {
                var iniFile = new AtlasSetupIni();
                if (!string.IsNullOrEmpty(parms[Filename]))
                    iniFile.Filename = parms[Filename];
                iniFile.IniWriteValue(parms[Section], parms[Key], parms[Value]);
            }
        }

        /// <summary>
        /// Points the first shared trace listener in the client's .config at an absolute .svclog
        /// path in the same Client folder. Every element in the chain must exist, because Element
        /// returns null for a missing one and the next call then throws.
        /// </summary>
        private static void ClientTraceLogFilename()
        {
            var installationFolder = Path.Combine(GetInstallationFolder(), "Client");

            var config = Path.Combine(installationFolder, $@"CyriRen.Atlas{AtlasVersion.MajorVersion}.Client.exe.config");
            var tracelog = Path.Combine(installationFolder, $@"CyriRen.Atlas{AtlasVersion.MajorVersion}.Client.tracelog.svclog");
            if (File.Exists(config))
            {
                var xDocument = XDocument.Load(config);
                xDocument.Element("configuration").Element("system.diagnostics").Element("sharedListeners").Element("add").SetAttributeValue("initializeData", tracelog);
                xDocument.Save(config);
            }
            else Log($"File not found '{config}'", System.Diagnostics.EventLogEntryType.Error);
        }

        private static string GetInstallationFolder()
        {
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Strips a leading "file:\" (6 characters) if the location came back in that form.
            if (path.Substring(0, 6).Equals(@"file:\"))
                path = path.Substring(6);
            return path;
        }

        private static void SqliteRename(string[] args)
        {
            var sqliteBin = "Sqlite.Interop.bin";
            var sqliteDll = "Sqlite.Interop.dll";

            // Each argument after the command is a directory, and Sqlite.Interop.bin in it is
            // renamed to Sqlite.Interop.dll. A missing .bin file only gives a warning, which does
            // not raise ErrorCount.
            for (var i = 1; i < args.Length; i++)
            {
                var locationPath = Path.Combine(args[i], sqliteBin);
                if (File.Exists(locationPath))
                {
                    var destinationPath = Path.Combine(args[i], sqliteDll);
                    File.Move(locationPath, destinationPath);
                }
                else
                    Log($"File not found '{locationPath}'", System.Diagnostics.EventLogEntryType.Warning);
            }
        }

        internal static void Log(string msg, System.Diagnostics.EventLogEntryType logEntryType = System.Diagnostics.EventLogEntryType.Information)
        {
            // The event log write is skipped when the log has not been created, for example before
            // eventlogcreate has run; the console line is still written.
            if (EventLog.Exists(AtlasEventLog.Name))
                AtlasEventLog.Write(msg, logEntryType);

            Console.WriteLine(LogMessageType(logEntryType) + msg);
            if (logEntryType.Equals(System.Diagnostics.EventLogEntryType.Error))
                ErrorCount++;
        }

        /// <summary>
        /// Returns null for types other than Error and Warning, and the string concatenation in Log
        /// treats null as empty, so Information messages have no prefix.
        /// </summary>
        private static string LogMessageType(System.Diagnostics.EventLogEntryType logEntryType)
        {
            string message = null;

            switch (logEntryType)
            {
                case System.Diagnostics.EventLogEntryType.Error:
                    message = "Error:";
                    break;
                case System.Diagnostics.EventLogEntryType.Warning:
                    message = "Warning:";
                    break;
            }

            return message;
        }

        private static void EventLogCreate()
        {
            string successMessage = $@"Event Log write test passed .... {AtlasVersion.VersionNumber()}";
            string failureMessage = $@"Event Log write test *** FAILED *** .... {AtlasVersion.VersionNumber()}";

            try
            {
                // Creates only the sources that are missing, each registered to the Atlas log, so
                // running this again adds nothing that already exists.
                foreach (var eventSource in Enum.GetNames(typeof(AtlasEventLog.EventSource)).Where(eventSource => !EventLog.SourceExists(eventSource)))
                {
                    Console.WriteLine("EventLogCreate creating '{0}'", eventSource);

                    EventLog.CreateEventSource(eventSource, AtlasEventLog.Name);
                }

                var atlasEventLog = EventLog.GetEventLogs().FirstOrDefault(el => el.LogDisplayName.Equals(AtlasEventLog.Name));
                try
                {
                    // Overwrite-as-needed with 0 retention days; the size is in kilobytes, 524288
                    // KB = 512 × 1024 KB.
                    atlasEventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);
                    atlasEventLog.MaximumKilobytes = 524288; // equals 512MB
                }
                catch (NotSupportedException ex)
                {
                    // Mono's file-backed event log keeps no overflow policy or size limit.
                    Console.WriteLine("EventLogCreate: {0}", ex.Message);
                }

                AtlasEventLog.Write(successMessage);
                Console.WriteLine(successMessage);
            }
            catch (Exception ex)
            {
                // Counted directly instead of through Log, so the failure message goes only to the
                // console.
                ErrorCount++;
                Console.WriteLine("{0}\n{1}\n{2}", failureMessage, ex.Message, ex.InnerException);
            }
        }

        private static void EventLogDelete()
        {
            // Sources are deleted before the log itself.
            foreach (var eventSource in Enum.GetNames(typeof(AtlasEventLog.EventSource)).Where(EventLog.SourceExists))
            {
                Console.WriteLine("EventLogDelete deleting '{0}'", eventSource);
                EventLog.DeleteEventSource(eventSource);
            }

            if (EventLog.Exists(AtlasEventLog.Name))
                EventLog.Delete(AtlasEventLog.Name);
        }

        private static void CleanUp(string[] args)
        {
            // Deletes the directory of every AtlasIOLocation. RemoveDirectory rethrows, so a
            // failure stops the remaining locations and the Label step, and the exception ends the
            // process before Main reaches Environment.Exit.
            foreach (AtlasFile.AtlasIOLocation location in Enum.GetValues(typeof(AtlasFile.AtlasIOLocation)))
                RemoveDirectory(AtlasFile.GetPath(location));

            // With a second argument, the Label folder under that path is deleted recursively as
            // well.
            if (args.Length.Equals(2))
            {
                var labelPath = Path.Combine(args[1], "Label");
                if (Directory.Exists(labelPath))
                    Directory.Delete(labelPath, true);
            }
        }

        private static void RemoveDirectory(string directory)
        {
            // A null, empty or absent path is skipped without logging.
            if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
            {
                try
                {
                    Directory.Delete(directory, true);
                }
                catch (Exception e)
                {
                    Program.Log($"Error deleting directory '{directory}' - {e.InnerException}",
                        System.Diagnostics.EventLogEntryType.Error);
                    throw;
                }
            }
        }

        private static void LabelsUninstall(string labelPath)
        {
            try
            {
                // Deletes <labelPath>\<code>.lbl for each supported language where the file
                // exists. An exception stops the remaining deletes and is logged as an Error.
                foreach (var lblFilename in AppLabel.LanguagesSupported.Select(language => LblFilename(@labelPath, language)).Where(lblFilename => File.Exists(lblFilename)))
                {
                    Log($"LabelsUninstall: Deleting '{lblFilename}'");
                    File.Delete(lblFilename);
                }
            }
            catch (Exception ex)
            {
                Log($"{Assembly.GetExecutingAssembly().FullName}.LabelsUninstall: {ex.Message}", System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private static void LabelsInstall(string labelPath)
        {
            try
            {
                if (!Directory.Exists(labelPath))
                    Directory.CreateDirectory(labelPath);

                foreach (var language in AppLabel.LanguagesSupported)
                {
                    // FileMode.Create overwrites an existing file. For a language code "en-US",
                    // the resource AppLabel_en_US is written as UTF-8 bytes to en-US.lbl. If that
                    // resource is missing, GetBytes receives null and throws, which the catch logs
                    // as an Error.
                    using (var lblFile = new BinaryWriter(File.Open(LblFilename(labelPath, language), FileMode.Create)))
                        lblFile.Write(new UTF8Encoding().GetBytes((string)Resources.ResourceManager.GetObject(ResourceLabel(language.Code), Resources.ResourceCulture)));
                }
            }
            catch (Exception ex)
            {
                Log($"{Assembly.GetExecutingAssembly().FullName}.LabelsInstall: {ex.Message}", System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private static string ResourceLabel(string languageCode)
        {
            // Replaces hyphens with underscores, e.g. "fr-FR" becomes "AppLabel_fr_FR".
            return $@"AppLabel_{languageCode.Replace('-', '_')}";
        }

        private static string LblFilename(string labelPath, Language language)
        {
            return $@"{Path.Combine(labelPath, $@"{language.Code}.lbl")}";
        }

        private static bool LabelLine(string line)
        {
            // Because && binds tighter than ?:, this is true only for a non-empty line that starts
            // with '@' and contains a space. For example, "@Save Save file" is true and "@Save" is
            // false.
            return !string.IsNullOrEmpty(line) && line.Substring(0, 1).Equals("@") ? !line.IndexOf(' ').Equals(-1) : false;
        }

        private static string LabelId(string line)
        {
            // Returns the text before the first space, e.g. "@Save". The line must contain a
            // space, which LabelLine checks.
            return line.Substring(0, line.IndexOf(' '));
        }

        private static void CertInstall(string[] args)
        {
            // Uses the LocalMachine personal store. It is opened before the try, so only failures
            // after opening reach the catch, and finally closes the store on every path.
            var httpsStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            httpsStore.Open(OpenFlags.ReadWrite);
            var certificateFilename = args[1];
            try
            {
                if (File.Exists(certificateFilename))
                {
                    Log($"Installing Certificate '{certificateFilename}'", System.Diagnostics.EventLogEntryType.Information);
                    // Removes an earlier certificate from the same issuer before adding the new
                    // one.
                    CertRemove(httpsStore);
                    // Loads the file with an empty password. MachineKeySet with PersistKeySet
                    // stores the private key for the machine and keeps it after the object is
                    // gone.
                    httpsStore.Add(new X509Certificate2(certificateFilename, string.Empty, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet));
                }
                else Log($"Certificate file not found '{certificateFilename}'", System.Diagnostics.EventLogEntryType.Warning);
            }
            catch (Exception e)
            {
                Log($"Error loading Certificate file '{certificateFilename}'\n\r{e.Message}", System.Diagnostics.EventLogEntryType.Error);
                throw;
            }
            finally
            {
                httpsStore.Close();
            }
        }

        private static void CertUninstall()
        {
            var httpsStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            httpsStore.Open(OpenFlags.ReadWrite);
            try
            {
                Log($"Uninstalling Certificate.");
                CertRemove(httpsStore);
            }
            catch (Exception e)
            {
                Log($"Error Uninstalling certificate file \n\r{e.Message}", System.Diagnostics.EventLogEntryType.Error);
                throw;
            }
            finally
            {
                httpsStore.Close();
            }
        }

        private static void CertRemove(X509Store store)
        {
            // Removes at most one certificate: the first whose issuer name equals the fixed
            // string.
            var certificate = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(x509Certificate2 => x509Certificate2.IssuerName.Name != null && x509Certificate2.IssuerName.Name.Equals("CN=www.signing-authority.example"));
            if (certificate != null) store.Remove(certificate);
        }

        private static void RestorePoint(string[] args)
        {
            try
            {
                Console.WriteLine(args[1]);
                long sequenceNumber;
                // Expected forms: "restorepoint start <description> <RestoreType>" and
                // "restorepoint end <sequenceNumber>". Missing arguments or a failed parse are
                // caught and logged as an Error. Any other subcommand does nothing.
                switch (args[1].ToLower())
                {
                    case "start":
                        Log($"Start Restore Point {args[3]} init ... ", System.Diagnostics.EventLogEntryType.Information);
                        // Enum.Parse here is case-sensitive. The sequence number it returns is
                        // what "end" needs later.
                        int retStartValue = SysRestore.StartRestore(args[2], (SysRestore.RestoreType)Enum.Parse(typeof(SysRestore.RestoreType), args[3]), out sequenceNumber);
                        Log($"Start Restore Point {args[3]} complete {retStartValue} {sequenceNumber}", System.Diagnostics.EventLogEntryType.Information);
                        break;
                    case "end":
                        Log($"End Restore Point init ... ", System.Diagnostics.EventLogEntryType.Information);
                        SysRestore.EndRestore(Int64.Parse(args[2]));
                        Log($"End Restore Point complete. ", System.Diagnostics.EventLogEntryType.Information);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private static void ProcessKill(IList<string> args)
        {
            // Each argument after the command is an exact, case-sensitive process name without
            // ".exe". Every matching instance is killed, and "done" is printed once per kill.
            for (var i = 1; i < args.Count; i++)
            {
                Console.Write("ProcessKill '{0}'  ... ", args[i]);
                foreach (Process process in Process.GetProcesses())
                {
                    if (process.ProcessName.Equals(args[i]))
                    {
                        process.Kill();
                        Console.Write("done");
                    }
                }
                Console.WriteLine("");
            }
        }

        private static void AtlasProcessList(string outputFilename = null)
        {
            // Substring drops the whole prefix, including its trailing dot, from the process
            // name, and AtlasProcesses guarantees that the name is longer than the prefix.
            var processes = AtlasProcesses().Select(p => !string.IsNullOrEmpty(p.MainWindowTitle) ? p.MainWindowTitle : p.ProcessName.Substring($@"CyriRen.Atlas{AtlasVersion.MajorVersion}.".Length)).ToList();
            if (!string.IsNullOrEmpty(outputFilename))
                File.WriteAllLines(outputFilename, processes.OrderBy(p => p));
            else Console.Write(string.Join("\n", processes.OrderBy(p => p)));
        }

        private static void AtlasProcessListKill()
        {
            Console.WriteLine("Atlas Process List Kill");
            // Each kill is wrapped on its own, so one failure does not stop the rest.
            foreach (var process in AtlasProcesses())
            {
                Console.Write("KillingProcess '{0}'", process.ProcessName);
                try
                {
                    process.Kill();
                }
                catch (Exception ex)
                {
                    Console.Write(ex.Message);
                }
                finally
                {
                    Console.WriteLine(@".");
                }
            }

            Console.WriteLine(@"done.");
        }

        /// <summary>
        /// Selects processes whose names are longer than the prefix and start with it
        /// (case-sensitive), excluding CyriRen.Atlas6.Utils. The regex, started just after the
        /// prefix and not anchored, also excludes any name whose remaining part contains a digit,
        /// any single character, and then one or more digits, e.g. a remainder containing "6.2".
        /// </summary>
        private static IEnumerable<Process> AtlasProcesses()
        {
            var atlasProcessNamesBeginWith = $@"CyriRen.Atlas{AtlasVersion.MajorVersion}.";
            var regexNumerisVersionNumberPattern = new Regex(@"[0-9].[0-9]+");

            return Process.GetProcesses().Where(p => p.ProcessName.Length > atlasProcessNamesBeginWith.Length &&
                                                     p.ProcessName.Substring(0, atlasProcessNamesBeginWith.Length).
                                                         Equals(atlasProcessNamesBeginWith) &&
                                                     !p.ProcessName.Equals("CyriRen.Atlas6.Utils") &&
                                                     !regexNumerisVersionNumberPattern.IsMatch(p.ProcessName, atlasProcessNamesBeginWith.Length));
        }

        private static void ProcessList()
        {
            // Prints every running process name, one per line, in the order GetProcesses returns
            // them.
            foreach (Process process in Process.GetProcesses())
            {
                Console.WriteLine(process.ProcessName);
            }
        }
    }
}
