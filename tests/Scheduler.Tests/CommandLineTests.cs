/*
 * Passes argument lists to CommandLineOptions.Parse behind the same three leading entries the
 * shell passes. It then checks where files, switches and unknown options land in the result.
 */
using System.IO;
using CyriRen.Atlas6.CommonClient.Scheduler;
using Xunit;

namespace Scheduler.Tests
{
    /// <summary>
    /// The shell's command line as its Main reads it: the program first, then the folder it was
    /// started from ("-working"), then the user's arguments.
    /// </summary>
    public class CommandLineTests
    {
        private static CommandLineOptions Parse(params string[] args)
        {
            // Relative file names are resolved against the folder after "-working", which is why
            // the expected paths below go through Path.GetFullPath on that folder.
            var line = new System.Collections.Generic.List<string> { "CyriRen.Atlas6.Scheduler.Shell.exe", "-working", "/data/reports" };
            line.AddRange(args);
            return CommandLineOptions.Parse(line);
        }

        [Fact]
        public void FilesAndOptionsAreReadFromTheWorkingFolder()
        {
            // Files before "-job" go to the immediate run under the "-profile" name. Files after
            // "-job Nightly" go to the first queued entry. "-refresh Weekly" names a queue to
            // force.
            var options = Parse("Sales.xlsx", "-profile", "Snapshot", "-job", "Nightly", "Stock.xlsx", "-refresh", "Weekly", "-hide");

            Assert.Equal(new[] { Path.GetFullPath("/data/reports/Sales.xlsx") }, options.RunFilesImmediately.Files);
            Assert.Equal("Snapshot", options.RunFilesImmediately.ProfileName);
            Assert.Equal("Nightly", options.AddToFilesToQueue[0].JobName);
            Assert.Equal(new[] { Path.GetFullPath("/data/reports/Stock.xlsx") }, options.AddToFilesToQueue[0].Files);
            Assert.Equal(new[] { "Weekly" }, options.ForceRefreshQueueNames);
            Assert.True(options.Hide);
            Assert.False(options.ShowHelp);
        }

        [Fact]
        public void ShutdownStartsNothing()
        {
            var options = Parse("-shutdown");

            Assert.True(options.ShutDown);
            Assert.Null(options.RunFilesImmediately);
        }

        [Fact]
        public void AnUnknownOptionShowsTheHelp()
        {
            // An unrecognised switch is kept in UnknownOptions and turns on ShowHelp instead of
            // being dropped.
            var options = Parse("-frobnicate");

            Assert.True(options.ShowHelp);
            Assert.Equal(new[] { "-frobnicate" }, options.UnknownOptions);
            Assert.Contains("-shutdown", CommandLineOptions.GetHelp());
        }
    }
}
