/*
 * Turns the scheduler's argument list into a CommandLineOptions object and prints its usage text.
 * Parse walks the arguments once, keeping a current job so plain file names after "-job name" go
 * to that job. Plain names seen at any other point are gathered for an immediate run. File names
 * are made absolute only after the loop, so "-working" anywhere on the line applies to every file.
 * The execution-mode flags let one set of options be marked for both stages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CyriRen.Atlas6.CommonClient.Scheduler
{
    /// <summary>
    /// When a set of options is carried out: before the settings load, or once the window is up.
    /// </summary>
    [Flags]
    public enum CommandLineExecutionMode
    {
        /// <summary>
        /// Powers of two, so both stages can be combined in one value.
        /// </summary>
        Initialization = 1,
        AfterGuiInitialized = 2
    }

    /// <summary>
    /// The scheduler's command line. The first argument is the program itself. Plain arguments are
    /// workbooks to run at once; "-job name files…" adds files to a job.
    /// </summary>
    public class CommandLineOptions
    {
        public class FilesOption
        {
            public string ProfileName { get; set; }
            public string JobName { get; set; }
            public List<string> Files { get; } = new List<string>();
        }

        /// <summary>
        /// A new object on each access, so callers can change it freely.
        /// </summary>
        public static CommandLineOptions Default => new CommandLineOptions();

        public bool ShowHelp { get; set; }
        public bool ShutDown { get; set; }
        public bool Hide { get; set; }
        public bool Show { get; set; }
        public bool Bundle { get; set; }
        public string ShowToast { get; set; }
        public string WorkingDirectory { get; set; }
        public FilesOption RunFilesImmediately { get; set; }
        public List<FilesOption> AddToFilesToQueue { get; } = new List<FilesOption>();
        public List<string> ForceRefreshQueueNames { get; } = new List<string>();
        public List<string> UnknownOptions { get; } = new List<string>();

        /// <summary>
        /// Each row is the option's syntax and its text, printed by GetHelp.
        /// </summary>
        private static readonly string[][] Help =
        {
            new[] { "<file> …", "Runs the workbooks at once with the default profile." },
            new[] { "-profile <name>", "The profile for the workbooks run at once." },
            new[] { "-job <name> <file> …", "Adds the workbooks to the job." },
            new[] { "-refresh <name>", "Runs the job now." },
            new[] { "-show", "Shows the window." },
            new[] { "-hide", "Hides the window." },
            new[] { "-toast <text>", "Shows a notification." },
            new[] { "-bundle", "Copies the program's libraries for deployment." },
            new[] { "-working <folder>", "The folder relative file names start from." },
            new[] { "-shutdown", "Closes the running scheduler." },
            new[] { "-help", "Shows this help." }
        };

        public static string GetHelp()
        {
            var text = new StringBuilder("Usage: CyriRen.Atlas6.Scheduler.Shell.exe [options] [files]").AppendLine();
            foreach (var line in Help)
            {
                // The syntax is padded to 22 characters so the descriptions line up.
                text.AppendLine($"  {line[0],-22} {line[1]}");
            }
            return text.ToString();
        }

        /// <summary>
        /// An option that is not known shows the help.
        /// </summary>
        public static CommandLineOptions Parse(IList<string> args)
        {
            var options = new CommandLineOptions();
            FilesOption files = null;
            string profile = null;
            var plainFiles = new List<string>();

            // Starts at 1, skipping the program path.
            for (var i = 1; i < args.Count; i++)
            {
                var arg = args[i];
                // Takes the following argument whatever it is, or null at the end. So "-job" last
                // gives a null job name, and "-toast -show" makes "-show" the toast text.
                string Next() => i + 1 < args.Count ? args[++i] : null;

                if (!arg.StartsWith("-") && !arg.StartsWith("/"))
                {
                    (files?.Files ?? plainFiles).Add(arg);
                    continue;
                }

                // Any option ends the current job's file list. For example, "a.xlsx -job Daily
                // b.xlsx -show c.xlsx" queues b.xlsx to Daily and runs a.xlsx and c.xlsx at once.
                files = null;
                // All leading "-" and "/" are stripped and case is ignored, so "/HELP", "--help"
                // and "-h" all match.
                switch (arg.TrimStart('-', '/').ToLowerInvariant())
                {
                    case "?":
                    case "h":
                    case "help":
                        options.ShowHelp = true;
                        break;
                    case "shutdown":
                        options.ShutDown = true;
                        break;
                    case "hide":
                        options.Hide = true;
                        break;
                    case "show":
                        options.Show = true;
                        break;
                    case "bundle":
                        options.Bundle = true;
                        break;
                    case "toast":
                        options.ShowToast = Next();
                        break;
                    case "working":
                        options.WorkingDirectory = Next();
                        break;
                    case "profile":
                        // The last "-profile" given applies to all immediate files, wherever it
                        // appears.
                        profile = Next();
                        break;
                    case "refresh":
                        options.ForceRefreshQueueNames.Add(Next());
                        break;
                    case "job":
                        // Each "-job" adds a new entry, so the same job name given twice gives two
                        // entries.
                        files = new FilesOption { JobName = Next() };
                        options.AddToFilesToQueue.Add(files);
                        break;
                    default:
                        options.UnknownOptions.Add(arg);
                        options.ShowHelp = true;
                        break;
                }
            }

            // RunFilesImmediately stays null when no plain file names were given.
            if (plainFiles.Any())
            {
                options.RunFilesImmediately = new FilesOption { ProfileName = profile };
                options.RunFilesImmediately.Files.AddRange(plainFiles.Select(options.FullPath));
            }
            foreach (var queue in options.AddToFilesToQueue)
            {
                // Done after the loop so the final working directory is used. Queued jobs keep a
                // null profile name.
                var queued = queue.Files.Select(options.FullPath).ToList();
                queue.Files.Clear();
                queue.Files.AddRange(queued);
            }

            return options;
        }

        private string FullPath(string file)
        {
            // Without a working directory, names resolve from the process's current directory.
            // Path.Combine keeps an absolute name as it is.
            return string.IsNullOrEmpty(WorkingDirectory) ? Path.GetFullPath(file) : Path.GetFullPath(Path.Combine(WorkingDirectory, file));
        }
    }
}
