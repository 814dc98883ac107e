/*
 * Gives each Utils test an isolated temporary root and runs the Utils executable under mono
 * against it. Dir and File build paths below Root and create any missing folders. Run sets
 * XDG_CONFIG_HOME, XDG_DATA_HOME and MONO_EVENTLOG_TYPE to point into Root, so the program's
 * per-user files and event log land there, and Dispose deletes the whole root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace CyriRen.Atlas6.Utils.Tests
{
    /// <summary>
    /// Runs `mono CyriRen.Atlas6.Utils.exe command args` (Main ends with Environment.Exit, so it runs in
    /// its own process), with the per-user folders and the event log pointed into a temp folder.
    /// </summary>
    internal sealed class UtilsRunner : IDisposable
    {
        /// <summary>
        /// A fresh GUID per runner keeps concurrently running tests from sharing a root.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "atlas6-utils-tests-" + Guid.NewGuid().ToString("N"));
        public string AppDataAtlas => Path.Combine(Root, "config", "CyriRen", "Atlas6");
        public string LocalAtlas => Path.Combine(Root, "data", "CyriRen", "Atlas6");
        public string EventLogFolder => Path.Combine(Root, "eventlog");

        public UtilsRunner() { Directory.CreateDirectory(Root); }

        public string Dir(params string[] parts)
        {
            var path = Path.Combine(new[] { Root }.Concat(parts).ToArray());
            Directory.CreateDirectory(path);
            return path;
        }

        public string File(string text, params string[] parts)
        {
            // parts are joined below Root, so File("x", "a", "b.txt") writes Root/a/b.txt after
            // creating Root/a.
            var path = Path.Combine(new[] { Root }.Concat(parts).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        public (int ExitCode, string Output) Run(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CyriRen.Atlas6.Utils.exe");
            // Every argument is wrapped in quotes, so paths with spaces and empty values such as
            // Filename= each stay one argument.
            var startInfo = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Root, "config");
            startInfo.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Root, "data");
            startInfo.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + EventLogFolder;
            using (var process = Process.Start(startInfo))
            {
                // Stderr is drained asynchronously while stdout is read to the end, so neither
                // pipe can fill up and block the child.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                // The 60-second wait starts only after stdout has closed, and on timeout the
                // process is killed and the arguments are reported.
                if (!process.WaitForExit(60000)) { process.Kill(); throw new TimeoutException(string.Join(" ", args)); }
                // Stderr text is appended after all stdout text, not interleaved.
                return (process.ExitCode, output + error.Result);
            }
        }

        public void Dispose()
        {
            // An IOException from files still in use is swallowed so cleanup can't fail a test,
            // but other exceptions still propagate.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
