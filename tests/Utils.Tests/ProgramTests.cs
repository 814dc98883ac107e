/*
 * Exercises the Utils command-line program end to end. Each test creates a UtilsRunner with its
 * own temporary root, lays out files there, runs commands in a separate mono process and checks
 * the exit code, the captured output and the files left on disk. Per-user folders and the event
 * log are redirected into that root, so commands that touch them don't reach the real profile.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using Xunit;

namespace CyriRen.Atlas6.Utils.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void CompressFilesReplacesCacheExeDllWithDeflateFiles()
        {
            using (var utils = new UtilsRunner())
            {
                // The exe sits in a subfolder, so the command has to walk subfolders, and the .txt
                // file is there to show that other extensions are left alone.
                var dll = utils.File("dll content", "bin", "a.dll");
                var exe = utils.File("exe content", "bin", "sub", "b.exe");
                var txt = utils.File("kept", "bin", "c.txt");

                var (exitCode, output) = utils.Run("compressfiles", utils.Dir("bin"));

                Assert.Equal(0, exitCode);
                // The message for the nested exe is checked, not the one for the dll.
                Assert.Contains($"compressing '{exe}'", output);
                Assert.False(File.Exists(dll) || File.Exists(exe));
                Assert.True(File.Exists(txt));
                // The .z file is read back through DeflateStream, so compressfiles has to write
                // raw deflate data for the original text to round-trip.
                using (var reader = new StreamReader(new DeflateStream(File.OpenRead(dll + ".z"), CompressionMode.Decompress)))
                    Assert.Equal("dll content", reader.ReadToEnd());
            }
        }

        [Fact]
        public void CleanupAndTargetPathCleanupDeleteAtlasFolders()
        {
            using (var utils = new UtilsRunner())
            {
                // These land under AppDataAtlas and LocalAtlas because UtilsRunner points
                // XDG_CONFIG_HOME and XDG_DATA_HOME at the config and data folders in its root.
                utils.File("x", "config", "CyriRen", "Atlas6", "ClientConfig.xml");
                utils.File("x", "data", "CyriRen", "Atlas6", "cache.db");
                utils.File("x", "install", "Label", "en-us.lbl");
                var install = utils.Dir("install");

                // cleanup gets only the install folder, yet both per-user Atlas folders and the
                // install's Label folder have to be gone afterwards.
                Assert.Equal(0, utils.Run("cleanup", install).ExitCode);
                Assert.False(Directory.Exists(utils.AppDataAtlas) || Directory.Exists(utils.LocalAtlas));
                Assert.False(Directory.Exists(Path.Combine(install, "Label")));

                // Top-level dlls, exes under Client and batch files under Server must go. A
                // .config beside the exe and a dll in an unrelated folder must stay, so deletion
                // depends on both extension and folder.
                var deleted = new[] { utils.File("x", "install", "a.dll"), utils.File("x", "install", "Client", "c.exe"), utils.File("x", "install", "Server", "s.bat") };
                var kept = new[] { utils.File("x", "install", "Client", "c.exe.config"), utils.File("x", "install", "Other", "o.dll") };

                Assert.Equal(0, utils.Run("targetpathcleanup", "atlaspath=" + install).ExitCode);
                Assert.True(deleted.All(f => !File.Exists(f)) && kept.All(File.Exists));
                // Without atlaspath= the command only prints this message, and its exit code isn't
                // checked.
                Assert.Contains("AtlasPath parameter not supplied.", utils.Run("targetpathcleanup").Output);
            }
        }

        [Fact]
        public void WriteIniWritesAndReplacesValues()
        {
            using (var utils = new UtilsRunner())
            {
                var ini = Path.Combine(utils.Root, "setup.ini");
                utils.Run("writeini", "Filename=" + ini, "Section=Setup", "Key=Client", "Value=TRUE");
                utils.Run("writeini", "Filename=" + ini, "Section=Server", "Key=Port", "Value=8000");
                // Rewrites Client in Setup from TRUE to FALSE. The file must end with one Client
                // line, and sections stay in the order they were first written.
                utils.Run("writeini", "Filename=" + ini, "Section=Setup", "Key=Client", "Value=FALSE");
                // An empty Filename writes the user's CyriRen.Atlas6.Setup.ini.
                utils.Run("writeini", "Filename=", "Section=Setup", "Key=Server", "Value=TRUE");

                Assert.Equal(new[] { "[Setup]", "Client=FALSE", "[Server]", "Port=8000" }, File.ReadAllLines(ini));
                // The call with an empty Filename wrote into AppDataAtlas, so the value is read
                // back from there.
                var setupIni = new AtlasSetupIni { Filename = Path.Combine(utils.AppDataAtlas, "CyriRen.Atlas6.Setup.ini") };
                Assert.Equal("TRUE", setupIni.IniReadValue(AtlasSetupIni.SectionSetup, AtlasSetupIni.KeyServer));
            }
        }

        [Fact]
        public void DataPlatformsWriteListsTheGroupSorted()
        {
            using (var utils = new UtilsRunner())
            {
                var output = Path.Combine(utils.Root, "ax.txt");

                Assert.Equal(0, utils.Run("dataplatformswrite", "ax", output).ExitCode);
                // The expected lines are the AX group's platforms as strings sorted with OrderBy's
                // default comparer, and the file must match them line for line.
                Assert.Equal(DataPlatforms.DataPlatformList(DataPlatformGroup.AX).Select(d => d.ToString()).OrderBy(d => d), File.ReadAllLines(output));
            }
        }

        [Fact]
        public void SqliteRenamesInteropBinAndWarnsWhenMissing()
        {
            using (var utils = new UtilsRunner())
            {
                utils.File("interop", "a", "Sqlite.Interop.bin");

                // Folder b exists but has no .bin, which should give a warning while the exit code
                // stays 0.
                var (exitCode, output) = utils.Run("sqlite", utils.Dir("a"), utils.Dir("b"));

                Assert.Equal(0, exitCode);
                Assert.Equal("interop", File.ReadAllText(Path.Combine(utils.Root, "a", "Sqlite.Interop.dll")));
                Assert.Contains($"Warning:File not found '{Path.Combine(utils.Root, "b", "Sqlite.Interop.bin")}'", output);
            }
        }

        [Fact]
        public void InstallLabelsWritesOneFilePerLanguageAndUninstallRemovesThem()
        {
            using (var utils = new UtilsRunner())
            {
                var labels = Path.Combine(utils.Root, "Label");

                Assert.Equal(0, utils.Run("installlabels", labels).ExitCode);
                // Expects exactly one .lbl file per entry in AppLabel.LanguagesSupported.
                Assert.Equal(AppLabel.LanguagesSupported.Count, Directory.GetFiles(labels, "*.lbl").Length);
                Assert.Contains("@LBL1 Data", File.ReadAllLines(Path.Combine(labels, "en-us.lbl")));

                var (exitCode, output) = utils.Run("uninstalllabels", labels);
                Assert.Equal(0, exitCode);
                // The message format is checked for de.lbl, and afterwards the folder must hold no
                // files at all.
                Assert.Contains($"LabelsUninstall: Deleting '{Path.Combine(labels, "de.lbl")}'", output);
                Assert.Empty(Directory.GetFiles(labels));
            }
        }

        [Fact]
        public void ProcessListPrintsRunningProcesses()
        {
            using (var utils = new UtilsRunner())
            using (var sleeper = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false }))
            {
                try
                {
                    var (exitCode, output) = utils.Run("processlist");

                    Assert.Equal(0, exitCode);
                    // Lines are trimmed, so some line must read exactly sleep once padding is
                    // removed.
                    Assert.Contains("sleep", output.Split('\n').Select(l => l.Trim()));
                }
                finally
                {
                    // The kill in finally stops the child from outliving the test when an
                    // assertion fails.
                    sleeper.Kill();
                }
            }
        }

        [Fact]
        public void EventLogCreateRegistersSourcesAndDeleteRemovesThem()
        {
            using (var utils = new UtilsRunner())
            {
                // The test expects the log as a folder named AtlasEventLog.Name under
                // EventLogFolder, with a Utils source folder and .log files inside it.
                var log = Path.Combine(utils.EventLogFolder, AtlasEventLog.Name);

                var (exitCode, output) = utils.Run("eventlogcreate");
                Assert.Equal(0, exitCode);
                Assert.Contains("Event Log write test passed", output);
                Assert.True(Directory.Exists(Path.Combine(log, "Utils")));
                Assert.NotEmpty(Directory.GetFiles(log, "*.log"));

                Assert.Equal(0, utils.Run("eventlogdelete").ExitCode);
                Assert.False(Directory.Exists(log));
            }
        }
    }
}
