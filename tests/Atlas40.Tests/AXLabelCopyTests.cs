/*
 * Runs the label-copy program's non-public static Main by reflection, passing a source folder, a
 * target folder, a language and a platform value. It then checks the files left in the target.
 * With "AX2009", only the source files for the chosen en-us language are copied. With "AX4",
 * embedded defaults, 43 files in all, are written over that copy. Each test instance works in its
 * own temp folder named with a fresh GUID, deleted in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Atlas40.Tests
{
    public class AXLabelCopyTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "axlabelcopy-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        private static void RunMain(params string[] args)
        {
            // Loaded by assembly name at run time, so the program assembly must resolve beside the
            // tests; Main is non-public, hence the binding flags.
            Assembly program = Assembly.Load("CyriRen.Atlas40.AXLabelCopy");
            MethodInfo main = program.GetType("CyriRen.Atlas40.AXLabelCopy.Program")
                                     .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // The string[] is wrapped in an object[] because Invoke takes the list of Main's
            // parameters; an exception thrown inside Main reaches the test wrapped in
            // TargetInvocationException.
            main.Invoke(null, new object[] { args });
        }

        [Fact]
        public void CopiesTheLanguagesLabelFilesAndWritesTheAx4DefaultsOverThem()
        {
            string source = Directory.CreateDirectory(Path.Combine(_root, "aos")).FullName;
            string target = Directory.CreateDirectory(Path.Combine(_root, "client")).FullName;
            File.WriteAllText(Path.Combine(source, "AxSYSen-us.ald"), "@SYS1 from the AOS\r\n");
            File.WriteAllText(Path.Combine(source, "axAT4en-us.ald"), "@AT41 from the AOS\r\n");
            File.WriteAllText(Path.Combine(source, "axSYSde.ald"), "@SYS1 aus dem AOS\r\n");

            // AX 2009: the en-us files are copied, the German one is not asked for, and since
            // files were copied no defaults are written.
            RunMain(source, target, "English (en-us)", "AX2009");
            // Ordinal order fixes the expected sequence: "AxSYS…" sorts before "axAT4…" because
            // 'A' (65) comes before 'a' (97).
            Assert.Equal(new[] { "AxSYSen-us.ald", "axAT4en-us.ald" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal("@AT41 from the AOS\r\n", File.ReadAllText(Path.Combine(target, "axAT4en-us.ald")));

            // AX4: the embedded defaults (2 common + 41 AT4 languages) are written and replace the copy.
            RunMain(source, target, "English (en-us)", "AX4");
            Assert.Equal(2 + 41, Directory.GetFiles(target).Length);
            Assert.Contains("@AT41 Atlas", File.ReadAllLines(Path.Combine(target, "axAT4en-us.ald")));
            Assert.StartsWith("@SYP1 ", File.ReadAllLines(Path.Combine(target, "axsypen-us.ald"))[0]);
        }
    }
}
