/*
 * Keeps the scheduler's state on disk under one "Scheduler" folder: a settings file, one file per
 * run profile in Profiles, one log file per job plus an on-demand log in Logs, and working copies
 * of workbooks in Temp. Loading reads the settings, then the profiles (with defaults when there
 * are none), points each job at the loaded profile with the same Id and attaches saved logs to job
 * workbooks. Saving runs the other way: job logs, on-demand log, profiles, then the settings file,
 * each written through SaveWithBackup so a failed write puts the old file back. Load and save
 * share one lock. Static helpers expand %macro% codes into output file and folder names.
 * Initialize must run before GetDocumentation returns anything but null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.Reporter;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
    /// <summary>
    /// Every path property builds a new DirectoryInfo and creates the folder when it is missing, so
    /// each access touches the disk and a folder deleted a moment earlier comes back on the next
    /// read.
    /// </summary>
    public class SchedulerIO
    {
        /// <summary>
        /// Instance-level lock held by both LoadSchedulerSettings and SaveSchedulerSettings, so a
        /// load never sees a half-written save made through the same SchedulerIO; separate
        /// instances do not share it.
        /// </summary>
        private readonly object SchedulerSettingsSyncLock = new object();
        private const string SCHEDULER_SETTINGS_FILE = "scheduler.xml";
        private const string LOGS_DIRECTORY = "Logs";
        private const string TEMP_DIRECTORY = "Temp";

        private const string LOG_FILE_EXTENSION = "log.xml";
        /// <summary>
        /// "*.log.xml" also matches the on-demand log file, which is why LoadLogs singles that file
        /// out by name.
        /// </summary>
        private const string LOG_FILE_SEARCH_PATTERN = "*." + LOG_FILE_EXTENSION;

        private const string PROFILE_DIRECTORY = "Profiles";
        private const string PROFILE_FILE_EXTENSION = "profile.xml";
        private const string PROFILE_FILE_SEARCH_PATTERN = "*." + PROFILE_FILE_EXTENSION;

        private const string DEFAULT_JOB_TITLE = "Scheduled reports";

        /// <summary>
        /// Filter string in "description|patterns" form, as used by open-file dialogs; the two
        /// patterns are separated by ';'.
        /// </summary>
        public const string OPEN_WORKBOOK_DIALOG_EXTENSION = "Excel workbook|*.xlsx;*.xlsm";

        /// <summary>
        /// Never returns null: a missing or undeserializable settings file yields a fresh
        /// SchedulerSettings, and profiles, jobs and logs are filled in after that.
        /// </summary>
        public SchedulerSettings LoadSchedulerSettings()
        {
            lock (SchedulerSettingsSyncLock)
            {
                SchedulerSettings settings = null;

                if (File.Exists(SchedulerSettingsFile))
                {
                    using (var fs = File.OpenRead(SchedulerSettingsFile))
                    {
                        settings = Util.Deserialize<SchedulerSettings>(fs);
                    }
                }

                if (settings == null)
                {
                    settings = new SchedulerSettings();
                }

                // Must run before the job block below, because the default job takes
                // Profiles.First() and the rebinding looks profiles up by Id; LoadProfiles always
                // leaves at least one profile, so First() has something to return.
                LoadProfiles(settings);

                // With no saved jobs, a system job titled "Scheduled reports" is created on the
                // first profile and made the active job.
                if (settings.ScheduleJobs.Count == 0)
                {
                    RefreshJob job = new RefreshJob(settings.Profiles.First())
                    {
                        Title = DEFAULT_JOB_TITLE,
                        IsSystemJob = true
                    };

                    settings.ScheduleJobs.Add(job);
                    settings.ActiveJob = job;
                }
                else
                {
                    // A job's Profile comes out of the settings file as its own object. It is
                    // swapped for the instance loaded from the Profiles folder with the same Id,
                    // or set to null when no such profile file exists any more.
                    foreach (var job in settings.ScheduleJobs)
                    {
                        if (job.Profile != null)
                        {
                            string profileId = job.Profile.Id;

                            RunProfile profile = settings.GetProfileById(profileId);

                            if (profile != null)
                            {
                                job.Profile = profile;
                            }
                            else
                            {
                                job.Profile = null;
                            }
                        }
                    }
                }

                // Runs after jobs are settled so that logs can be matched to job Ids, including
                // the Id of a default job created just above.
                LoadLogs(settings);

                return settings;
            }
        }

        /// <summary>
        /// Builds settings.Profiles from the profile files, ordered by the Id list saved in the
        /// settings. Profiles not in that list follow in dictionary order. When no profile files
        /// exist, five defaults are created.
        /// </summary>
        private void LoadProfiles(SchedulerSettings settings)
        {
            var directory = ProfilesDirectory;

            var files = directory.GetFiles(PROFILE_FILE_SEARCH_PATTERN, SearchOption.TopDirectoryOnly);

            Dictionary<string, RunProfile> profiles = new Dictionary<string, RunProfile>();

            foreach (var file in files)
            {
                using (var fs = file.OpenRead())
                {
                    var profile = Util.Deserialize<RunProfile>(fs);

                    // Keyed by Id, so when two files carry the same Id the one read later replaces
                    // the earlier one.
                    profiles[profile.Id] = profile;
                }
            }

            List<RunProfile> orderedProfiles = new List<RunProfile>();

            // A null ProfileIds counts as empty. Ids with no matching file are skipped. Each
            // matched profile is removed from the dictionary so the AddRange below cannot add it a
            // second time.
            foreach (string profileId in settings.ProfileIds ?? new List<string>())
            {
                RunProfile existingProfile;

                profiles.TryGetValue(profileId, out existingProfile);

                if (existingProfile != null)
                {
                    orderedProfiles.Add(existingProfile);

                    profiles.Remove(profileId);
                }
            }

            orderedProfiles.AddRange(profiles.Values);

            if (!orderedProfiles.Any())
            {
                // creating profiles
                Func<SaveLocation> createDefaultLocation = () => new SaveLocation()
                {
                    IsReplaceFile = false,
                    FileNameMode = OutputFileMode.Same,
                    FolderNameMode = OutputFolderMode.Custom,
                    OutputFolderName = DEFAULT_OUTPUT_LOCATION
                };

                // Each default profile gets its own SaveLocation from the factory, so editing one
                // profile's location leaves the others unchanged. The location keeps the source
                // file name, writes into the relative "Output" folder and does not replace files.
                orderedProfiles.Add(new RunProfile()
                {
                    Title = "Refresh only",
                    IsForceManualCalculation = true,
                    IsCalculateWorkbook = true,
                    IsRefreshAtlas = true,
                    Location = createDefaultLocation()
                });

                orderedProfiles.Add(new RunProfile()
                {
                    Title = "Convert for Excel Online",
                    IsConvertToNativeFormula = true,
                    IsForceManualCalculation = true,
                    IsCalculateWorkbook = true,
                    IsRefreshAtlas = true,
                    Location = createDefaultLocation()
                });

                orderedProfiles.Add(new RunProfile()
                {
                    Title = "Convert for Excel Desktop",
                    IsConvertToUDFFormula = true,
                    IsForceManualCalculation = true,
                    IsCalculateWorkbook = true,
                    IsRefreshAtlas = true,
                    Location = createDefaultLocation()
                });

                orderedProfiles.Add(new RunProfile()
                {
                    Title = "Remove Atlas from workbook",
                    IsForceManualCalculation = true,
                    IsCalculateWorkbook = true,
                    IsRemoveAtlas = true,
                    IsRefreshAtlas = true,
                    Location = createDefaultLocation()
                });

                orderedProfiles.Add(new RunProfile()
                {
                    Title = "Convert for non-Atlas use",
                    IsConvertToNativeFormula = true,
                    IsForceManualCalculation = true,
                    IsCalculateWorkbook = true,
                    IsRefreshAtlas = true,
                    Location = createDefaultLocation()
                });
            }

            // Replaces whatever Profiles the deserialized settings held; the Profiles folder is
            // the only source of profile data.
            settings.Profiles = orderedProfiles;
        }


        private void LoadLogs(SchedulerSettings settings)
        {
            var logsDir = LogsDirectory;

            // The LogsDirectory getter has just created the folder if it was missing, so this is
            // true unless the folder vanished in between.
            if (logsDir.Exists)
            {
                // Oldest files first. If two files name the same job, the newer one is applied
                // last and its workbook logs win.
                var files = logsDir.GetFiles(LOG_FILE_SEARCH_PATTERN).OrderBy(file => file.LastWriteTime);

                foreach (var file in files)
                {
                    // Case-insensitive match, so "on-demand.log.xml" is also read as the on-demand
                    // log rather than as a job log.
                    if (!file.Name.Equals(ON_DEMAND_LOG_FILENAME, StringComparison.InvariantCultureIgnoreCase))
                    {
                        using (var fs = file.OpenRead())
                        {
                            var log = Util.Deserialize<JobLog>(fs);

                            if (log != null)
                            {
                                // Logs whose JobId matches no loaded job are ignored.
                                RefreshJob job = settings.ScheduleJobs.FirstOrDefault(jobItem => jobItem.Id.Equals(log.JobId));

                                if (job != null)
                                {
                                    // SaveJobLogs flattens every workbook's logs into one list.
                                    // Here they are split again by OriginalFileName, so each
                                    // workbook gets back the entries whose OriginalFileName equals
                                    // its OriginalFile.
                                    var lookup = log.Logs.GroupBy(workbookLog => workbookLog.OriginalFileName).ToDictionary(wb => wb.Key, group => group.ToList());

                                    foreach (var wbItem in job.Workbooks)
                                    {
                                        List<WorkbookLog> workbookLogs;

                                        lookup.TryGetValue(wbItem.OriginalFile, out workbookLogs);

                                        // Workbooks with no matching entries keep the Logs they
                                        // already had.
                                        if (workbookLogs != null)
                                        {
                                            wbItem.Logs = workbookLogs;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        using (var fs = file.OpenRead())
                        {
                            var log = Util.Deserialize<OnDemandLogs>(fs);

                            if (log != null)
                            {
                                // Replaces the on-demand logs only when the file deserialized to
                                // something.
                                settings.OnDemand.Logs = log;
                            }
                        }
                    }
                }
            }
        }


        public DirectoryInfo ProfilesDirectory
        {
            get
            {
                var profileDir = new DirectoryInfo(Path.Combine(GetSchedulerSettingsDirectory().FullName, PROFILE_DIRECTORY));

                if (!profileDir.Exists)
                {
                    profileDir.Create();
                }

                return profileDir;
            }
        }


        public DirectoryInfo LogsDirectory
        {
            get
            {
                var profileDir = new DirectoryInfo(Path.Combine(GetSchedulerSettingsDirectory().FullName, LOGS_DIRECTORY));

                if (!profileDir.Exists)
                {
                    profileDir.Create();
                }

                return profileDir;
            }
        }

        /// <summary>
        /// Resolves to "On-Demand.log.xml"; it is kept in the same Logs folder as the job logs.
        /// </summary>
        readonly string ON_DEMAND_LOG_FILENAME = $"On-Demand.{LOG_FILE_EXTENSION}";

        private string OnDemandLogFileName
        {
            get
            {
                return Path.Combine(LogsDirectory.FullName, ON_DEMAND_LOG_FILENAME);
            }
        }


        public DirectoryInfo TempDirectory
        {
            get
            {
                var tempDir = new DirectoryInfo(Path.Combine(GetSchedulerSettingsDirectory().FullName, TEMP_DIRECTORY));

                if (!tempDir.Exists)
                {
                    tempDir.Create();
                }

                return tempDir;
            }
        }


        public string SchedulerSettingsFile
        {
            get
            {
                DirectoryInfo directory = GetSchedulerSettingsDirectory();

                return Path.Combine(directory.FullName, SCHEDULER_SETTINGS_FILE);
            }
        }


        /// <summary>
        /// Root that every other path here is built from; it is created on first use.
        /// </summary>
        public DirectoryInfo GetSchedulerSettingsDirectory()
        {
            DirectoryInfo directory = AtlasFile.GetDirectory("Scheduler");

            if (!directory.Exists)
            {
                directory.Create();
            }

            return directory;
        }


        public void SaveSchedulerSettings(SchedulerSettings settings)
        {
            lock (SchedulerSettingsSyncLock)
            {
                // Logs and profiles are written before the settings file; SaveProfiles rebuilds
                // settings.ProfileIds, and the settings file must be written afterwards to store
                // that order.
                SaveJobLogs(settings.ScheduleJobs);

                SaveOnDemand(settings);

                SaveProfiles(settings);

                // Written last so the stored ProfileIds matches the profile files just written.
                SaveWithBackup(SchedulerSettingsFile, fs =>
                {
                    Util.Serialize(fs, settings);
                });
            }
        }

        private void SaveOnDemand(SchedulerSettings settings)
        {
            // Always rewrites the on-demand file, even if no on-demand run happened.
            var logs = settings.OnDemand.Logs;

            string logsFile = OnDemandLogFileName;

            SaveWithBackup(logsFile, fs =>
            {
                Util.Serialize(fs, logs);
            });
        }

        private void SaveProfiles(SchedulerSettings settings)
        {
            // "Profiles_BAK" sits next to Profiles; one left over from an earlier failed save is
            // removed first so the move below has a free target.
            DirectoryInfo backupDir = new DirectoryInfo(Path.Combine(ProfilesDirectory.Parent.FullName, "Profiles_BAK"));

            if (backupDir.Exists)
            {
                backupDir.Delete(true);
            }

            try
            {
                // After the move, each ProfilesDirectory access recreates an empty Profiles folder
                // through the getter, so the Delete and Create that follow leave one empty folder
                // to write into.
                ProfilesDirectory.MoveTo(backupDir.FullName);

                ProfilesDirectory.Delete(true);

                ProfilesDirectory.Create();

                // Rebuilt in list order; LoadProfiles later uses this list to restore the same
                // order.
                settings.ProfileIds = new List<string>();

                foreach (var profile in settings.Profiles)
                {
                    string title = SanitizeFileName(profile.Title);

                    // File name is "<title>.<Id>.profile.xml" with invalid characters stripped
                    // from the title; for example title "Sales/Weekly" with Id "p1" gives
                    // "SalesWeekly.p1.profile.xml". The Id keeps profiles with equal titles in
                    // separate files.
                    string file = Path.Combine(ProfilesDirectory.FullName, string.Format("{0}.{1}.{2}", title, profile.Id, PROFILE_FILE_EXTENSION));

                    settings.ProfileIds.Add(profile.Id);

                    SaveWithBackup(file, fs =>
                    {
                        Util.Serialize(fs, profile);
                    });
                }

                // Reached only when every profile was written, so the old copies are no longer
                // needed.
                backupDir.Delete(true);
            }
            catch (Exception ex)
            {
                // Reading ProfilesDirectory creates the folder if the move had already taken it
                // away; it is then deleted so the backup can be moved back into its place.
                var dir = ProfilesDirectory;

                dir.Refresh();

                if (dir.Exists)
                {
                    dir.Delete(true);
                }

                backupDir.Refresh();

                if (backupDir.Exists)
                {
                    // Puts the previous profile files back. The exception is logged but not
                    // rethrown, so SaveSchedulerSettings still goes on to write the settings file.
                    backupDir.MoveTo(dir.FullName);
                }

                AtlasEventLog.Write("Failed to save profiles", ex);
            }
        }


        /// <summary>
        /// Writes one file per job holding the job Id and the logs of all its workbooks, flattened
        /// into one list.
        /// </summary>
        private void SaveJobLogs(List<RefreshJob> jobs)
        {
            foreach (var job in jobs)
            {
                JobLog log = new JobLog()
                {
                    JobId = job.Id,
                    Logs = job.Workbooks.SelectMany(wb => wb.Logs).ToList()
                };

                // File name is the sanitized job title plus ".log.xml", e.g. "Daily/Sales" gives
                // "DailySales.log.xml". A null title becomes empty, giving ".log.xml".
                string fileName = string.Format("{0}.{1}", SanitizeFileName(job.Title ?? string.Empty), LOG_FILE_EXTENSION);

                string file = Path.Combine(LogsDirectory.FullName, fileName);

                SaveWithBackup(file, fs =>
                {
                    Util.Serialize(fs, log);
                });
            }
        }

        /// <summary>
        /// Writes through a temp file: the callback fills "~name" in the same folder, the current
        /// file is renamed to "name.bak", the temp file is renamed into place and the backup is
        /// deleted. For "scheduler.xml" the names are "~scheduler.xml" and "scheduler.xml.bak". If
        /// the callback throws, the target file is never touched.
        /// </summary>
        private void SaveWithBackup(string targetFile, Action<Stream> saveCallback)
        {
            bool isBackupCreated = false;

            string directory = Path.GetDirectoryName(targetFile);

            string fileName = Path.GetFileName(targetFile);

            string backupFile = Path.Combine(directory, string.Format("{0}.bak", fileName));

            string tmpFile = Path.Combine(directory, string.Format("~{0}", fileName));

            // File.OpenWrite does not truncate an existing file, so a stale temp file is deleted
            // first; otherwise old bytes could remain after shorter new content.
            if (File.Exists(tmpFile))
            {
                File.Delete(tmpFile);
            }

            using (var fs = File.OpenWrite(tmpFile))
            {
                saveCallback(fs);
            }

            if (File.Exists(targetFile))
            {
                try
                {
                    // File.Move throws when the destination exists, so a "name.bak" left behind by
                    // an earlier interrupted save makes this step fail and the save stops with the
                    // original file untouched.
                    File.Move(targetFile, backupFile);
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to backup original file", ex);
                }

                isBackupCreated = true;
            }

            try
            {
                FileInfo file = new FileInfo(targetFile);

                if (!file.Directory.Exists)
                {
                    file.Directory.Create();
                }

                // Target was renamed away above, so the move into place has a free name.
                File.Move(tmpFile, targetFile);

                if (isBackupCreated)
                {
                    File.Delete(backupFile);
                }
            }
            catch (Exception ex)
            {

                // Restores the original from its backup before rethrowing, so a failed replace
                // does not lose the old file.
                if (isBackupCreated)
                {
                    File.Move(backupFile, targetFile);
                }

                throw new Exception("Failed to replace file", ex);
            }
        }

        /// <summary>
        /// Copys the file to temp directory
        /// returns the file where the file has been coppied to
        /// </summary>
        public FileInfo CreateTempFile(string file)
        {
            // Copies into Temp as "~<name>.<32 hex digits><ext>", e.g. "Sales.xlsx" becomes
            // "~Sales.<guid>.xlsx". The GUID keeps concurrent copies of the same workbook apart.
            var dir = TempDirectory;

            string fileName = Path.GetFileNameWithoutExtension(file);

            string ext = Path.GetExtension(file);

            // With no usable name, e.g. a path that is only a folder, the copy is named after the
            // Temp folder and given ".xlsx".
            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = TEMP_DIRECTORY;
                ext = ".xlsx";
            }

            string unique = Guid.NewGuid().ToString("N");

            fileName = string.Format("~{0}.{1}{2}", fileName, unique, ext);

            FileInfo tempFile = new FileInfo(Path.Combine(dir.FullName, fileName));

            if (tempFile.Exists)
            {
                tempFile.Delete();
            }

            File.Copy(file, tempFile.FullName, true);

            return tempFile;
        }

        /// <summary>
        /// Each getter recreates its folder if missing before Delete runs, so an absent folder does
        /// not make this throw. The settings file and the Scheduler folder itself stay.
        /// </summary>
        public void DeleteDirectories()
        {
            ProfilesDirectory.Delete(true);
            LogsDirectory.Delete(true);
            TempDirectory.Delete(true);
        }


        /// <summary>
        /// Relative folder name; GenerateOutputFileName resolves a relative location against the
        /// source workbook's folder, so this means an "Output" folder next to the workbook.
        /// </summary>
        public const string DEFAULT_OUTPUT_LOCATION = "Output";

        /// <summary>
        /// Cache for OutputMacros, built on first read and shared by all instances.
        /// </summary>
        private static List<OutputMacro> _outputMacros;
        
        /// <summary>
        /// Removes every character that Path.GetInvalidFileNameChars reports for the platform,
        /// including the directory separator, so the result can never hold a subfolder.
        /// Regex.Replace throws on a null title.
        /// </summary>
        private static string SanitizeFileName(string title)
        {
            string invalid = new string(Path.GetInvalidFileNameChars());
            Regex regex = new Regex("[" + Regex.Escape(invalid) + "]");
            return regex.Replace(title, "");
        }

        /// <summary>
        /// Built once and then reused. Codes are matched case-sensitively, so %MM% (minute) and
        /// %mm% (month) are different macros.
        /// </summary>
        [SuppressMessage("ReSharper", "InvertIf")]
        public static List<OutputMacro> OutputMacros
        {
            get
            {
                if (_outputMacros == null)
                {
                    var macros = new List<OutputMacro>();

                    macros.Add(new OutputMacro("%name%", "file name without extension", (file, _) => Path.GetFileNameWithoutExtension(file)));
                    macros.Add(new OutputMacro("%file%", "file name with extension", (file, _) => Path.GetFileName(file)));
                    // Drops the leading dot: ".xlsx" gives "xlsx", and a file without an extension
                    // gives an empty string.
                    macros.Add(new OutputMacro("%ext%", "file extension (without dot)", (file, date) =>
                    {
                        string ext = Path.GetExtension(file);

                        if (ext?.StartsWith(".") == true)
                        {
                            return ext.Substring(1);
                        }

                        return ext;
                    }
                    ));

                    macros.Add(new OutputMacro("%yyyy%", "year (4 digits)", (file, date) => date.Year.ToString("0000")));
                    // Last two digits of the year, zero-padded, so a year ending in 07 gives "07".
                    macros.Add(new OutputMacro("%yy%", "year (2 digits)", (file, date) => (date.Year % 100).ToString("00")));
                    macros.Add(new OutputMacro("%mm%", "month", (file, date) => date.Month.ToString("00")));
                    macros.Add(new OutputMacro("%dd%", "date", (file, date) => date.Day.ToString("00")));

                    // %HH% uses the 12-hour "hh" format and is meant to be paired with %AMPM%,
                    // whereas %timestamp% uses 24-hour "HH". At 14:05:09, %HH% gives "02", %AMPM%
                    // gives a culture-dependent PM designator and the timestamp ends "-14-05-09".
                    macros.Add(new OutputMacro("%HH%", "hour", (file, date) => date.ToString("hh")));
                    macros.Add(new OutputMacro("%MM%", "minute", (file, date) => date.ToString("mm")));
                    macros.Add(new OutputMacro("%SS%", "second", (file, date) => date.ToString("ss")));
                    macros.Add(new OutputMacro("%AMPM%", "AM/PM period", (file, date) => date.ToString("tt")));

                    // ReSharper disable once StringLiteralTypo
                    macros.Add(new OutputMacro("%timestamp%", "Date and time stamp (yyyy-MM-dd-HH-mm-ss)", (file, date) => date.ToString("yyyy-MM-dd-HH-mm-ss")));

                    _outputMacros = macros;
                }

                return _outputMacros;
            }
        }

        // ReSharper disable once UnusedMember.Global
        public class OutputMacro
        {
            /// <summary>
            /// Receives the full source file name and the single timestamp chosen by
            /// GenerateOutputFileName.
            /// </summary>
            public delegate string GetMacroValueDelegate(string fileName, DateTime dateTime);

            public OutputMacro(string code, string description, GetMacroValueDelegate getValue)
            {
                Code = code;
                Description = description;
                GetValue = getValue;
            }

            public string Code { get; }
            public string Description { get; }
            public GetMacroValueDelegate GetValue { get; }
        }

        /// <summary>
        /// Builds the output path for a source workbook from a name pattern and a folder, expanding
        /// %macro% codes in both. It creates the output folder and returns the full output path.
        /// </summary>
        public static string GenerateOutputFileName(string fullFileName, string outputFileFormat, string outputLocation)
        {
            Dictionary<string, OutputMacro> macroTable = OutputMacros.ToDictionary(macro => macro.Code);

            string fileName = fullFileName;

            // One timestamp for the whole call, so the date and time macros in the name and in the
            // folder all agree.
            DateTime dateTime = DateTime.Now;

            if (!string.IsNullOrEmpty(outputFileFormat))
            {
                // The expanded pattern is sanitized, so any '\' or '/' in it is dropped;
                // subfolders belong in outputLocation. For "C:\Reports\Sales.xlsx" and
                // "%name%_%yyyy%%mm%%dd%.%ext%", the name becomes "Sales_" followed by year, month
                // and day, then ".xlsx".
                fileName = outputFileFormat;

                foreach (var kvp in macroTable)
                {
                    string code = kvp.Key;
                    string value = kvp.Value.GetValue(fullFileName, dateTime);
                    fileName = fileName.Replace(code, value);
                }
                fileName = SanitizeFileName(fileName);
            }

            string directory = Path.GetDirectoryName(fullFileName);

            // Empty location means the source's own folder; a relative one such as "Output\%yyyy%"
            // is combined with it, giving "C:\Reports\Output\<year>"; a rooted one is used as
            // given.
            if (string.IsNullOrEmpty(outputLocation))
            {
                outputLocation = directory;
            }
            else
            {
                if (!Path.IsPathRooted(outputLocation))
                {
                    outputLocation = Path.Combine(directory, outputLocation);
                }
            }

            // Empty only when no location was given and the source path has no folder part; the
            // name is then returned without creating anything.
            if (!string.IsNullOrEmpty(outputLocation))
            {
                foreach (var kvp in macroTable)
                {
                    string code = kvp.Key;
                    string value = kvp.Value.GetValue(fullFileName, dateTime);
                    // Macro values go into the folder path without sanitizing, since that path
                    // legitimately holds separators.
                    outputLocation = outputLocation.Replace(code, value);
                }

                // Keeps only the name part, which matters when no pattern was given and fileName
                // is still the full source path; the source name is then placed in the output
                // folder.
                string file = Path.GetFileName(fileName);

                if (file != null)
                {
                    fileName = Path.Combine(outputLocation, file);

                    string dir = Path.GetDirectoryName(fileName);

                    if (dir != null)
                    {
                        DirectoryInfo diout = new DirectoryInfo(dir);

                        // The output folder is created here, so callers can write to the returned
                        // path directly.
                        if (!diout.Exists)
                        {
                            diout.Create();
                        }
                    }
                }
            }

            return fileName;
        }

        /// <summary>
        /// Null until Initialize has run.
        /// </summary>
        public Documentation GetDocumentation()
        {
            return Documentation;
        }
        Documentation Documentation { get; set; }


        /// <summary>
        /// Fully qualified because the simple name AtlasIO inside this class refers to the property
        /// itself.
        /// </summary>
        IAtlasIO AtlasIO { get; } = new global::CyriRen.Atlas6.CommonClient.AtlasIO();


        /// <summary>
        /// Must be called before GetDocumentation: it initializes the AtlasIO with the client and
        /// then loads Documentation from it.
        /// </summary>
        public void Initialize(IAtlasClientService client)
        {
            AtlasIO.Initialize(client);

            Documentation = AtlasIO.GetDocumentation();
        }
    }
}
