/*
 * Reads and writes label files, checks that generated project outputs exist, and builds the
 * generated projects with msbuild. ProjectBuild resets the shared BuildMessages buffer, checks
 * every project file, then stamps, strong-names and builds each project in turn. The msbuild
 * output handler appends to that same buffer, so the buffer must be reset before any build starts.
 * After all builds, the buffer and a summary line are posted to the designer output through the
 * messenger. The error total comes from msbuild's "Error(s)" summary lines. A separate helper
 * reports whether a known unit test runner is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GalaSoft.MvvmLight.Messaging;
using System.Diagnostics;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using System.Linq;
using Install = CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Install;

namespace CyriRen.Atlas6.Designer.DB.MVM.Utils
{
    public static class DataAccess
    {
        /// <summary>
        /// Static buffer shared by ProjectBuild and the output handler; it stays null until
        /// ProjectBuild first runs.
        /// </summary>
        private static StringBuilder _buildMessages;
        private static StringBuilder BuildMessages
        {
            get { return _buildMessages; }
            set { _buildMessages = value; }
        }

        public static IList<Label> LoadLabels(string filename)
        {
            IList<Label> retVal = new List<Label>();

            if (File.Exists(filename))
            {
                StreamReader sr = new StreamReader(File.OpenRead(filename));

                string line = sr.ReadLine();
                while (line != null)
                {
                    if (line.StartsWith("@"))
                    {
                        // A space anywhere in the line wins over a tab, so "@A\tB C" splits at the
                        // space and gives the id "@A\tB".
                        int index = line.IndexOf(' ');
                        if (index < 0)
                        {
                            index = line.IndexOf('\t');
                        }

                        if (index < 0)
                        {
                            throw new Exception(
                                "Bad format in labels file...the format must be in the form @ID Lable Name, eg. @LBL1 MyTableName");
                        }

                        retVal.Add(new Label
                        {
                            LabelId = line.Substring(0, index).Trim(),
                            LabelValue = line.Substring(index + 1).Trim()
                        });
                    }
                    line = sr.ReadLine();
                }
                sr.Close();
            }
            return retVal;
        }

        public static void SaveLabels(IList<Label> labels, string filename)
        {
            // File.Create overwrites any existing file. Each label is written as "id value", the
            // form LoadLabels splits at the first space.
            using (StreamWriter sw = new StreamWriter(File.Create(filename)))
            {
                foreach (var label in labels)
                {
                    sw.Write(label.LabelId);
                    sw.Write(' ');
                    sw.WriteLine(label.LabelValue);
                }
                sw.Flush();
                sw.Close();
            }
        }

        /// <summary>
        /// Returns false at the first project whose output filename is empty or whose file does not
        /// exist. It returns true when every output exists, or when Install.GeneratedProjects
        /// yields nothing.
        /// </summary>
        public static bool IsProjectGenerated(string generatedCodeLocation)
        {
            bool retVal = true;

            IEnumerable<string> outputFilenames =
                Install.GeneratedProjects.Select(
                    generatedProject => Install.GetOutputFilename(generatedCodeLocation, generatedProject));

            foreach (string outputFilename in outputFilenames)
            {
                if (string.IsNullOrEmpty(outputFilename))
                {
                    retVal = false;
                    break;
                }
                if (!File.Exists(outputFilename))
                {
                    retVal = false;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Builds nothing if any project file is missing; in that case the returned text holds only
        /// the "File not found" lines.
        /// </summary>
        public static string ProjectBuild(string codeLocation)
        {
            BuildMessages = new StringBuilder();

            string location = codeLocation.Trim();

            foreach (string generatedProject in Install.GeneratedProjects)
            {
                string generatedProjectLocation = Path.Combine(location, generatedProject);

                if (!File.Exists(generatedProjectLocation))
                {
                    BuildMessages.AppendLine(string.Format("File not found '{0}'.", generatedProjectLocation));
                }
            }

            // Stamping, strong-naming and building run only when the existence check above added
            // no messages.
            if (BuildMessages.Length.Equals(0))
            {
                if (!File.Exists(Path.Combine(codeLocation, Install.AtlasGeneratedCodeSNKFilename)))
                    Install.AtlasGeneratedCodeSNKFile(codeLocation);

                if (!File.Exists(Path.Combine(codeLocation, Install.DataAccessAdapterCSFilename)))
                    File.Delete(Path.Combine(codeLocation, Install.DataAccessAdapterCSFilename));

                Install.DataAccessAdapterUpdate(codeLocation);
                Install.DataAccessAdapterCompileInclude(Path.Combine(codeLocation, Install.GeneratedCodeDBDBSpecificCSPROJFilename));

                foreach (string generatedProject in Install.GeneratedProjects)
                {
                    string generatedProjectLocation = Path.Combine(location, generatedProject);
                    ServiceUtils.AssemblyVersionSet(location, generatedProject);
                    ServiceUtils.StrongNameProject(generatedProjectLocation, Install.AtlasGeneratedCodeSNKFilename);
                    // Runs synchronously, so the projects build one after another in the order of
                    // Install.GeneratedProjects.
                    CsprojBuild(generatedProjectLocation);
                }
            }

            Messenger.Default.Send(BuildMessages.ToString(), Constants.MessageToken.UpdateDesignerOutput);

            // "File not found" lines never end in "Error(s)", so they add nothing to this count.
            int errors = ErrorCount(BuildMessages);

            Messenger.Default.Send<string>(errors.Equals(0)
                ? String.Format("{0}Build completed at {1} with 0 errors", Environment.NewLine, DateTime.Now)
                : String.Format("{0} > > > Build FAILED with {1} ERRORS < < <{2}{3}> > > Check the output for details < < <",
                    Environment.NewLine, errors, Environment.NewLine, Environment.NewLine),
            Constants.MessageToken.UpdateDesignerOutput);

            // A null string goes out on the same token after the summary line.
            Messenger.Default.Send<string>(null, Constants.MessageToken.UpdateDesignerOutput);

            return BuildMessages.ToString();
        }

        /// <summary>
        /// Splitting on '\n' leaves the '\r' from AppendLine at each line's end, hence the "\r" in
        /// the suffix. For example, "    2 Error(s)\r" matches, and int.Parse reads "    2 " as 2,
        /// because it allows surrounding whitespace. The counts from all such lines are summed.
        /// </summary>
        private static int ErrorCount(StringBuilder buildMessages)
        {
            return buildMessages.ToString().Split('\n').
                Where(t => t.Length > "Error(s)\r".Length && t.Substring(t.Length - "Error(s)\r".Length, "Error(s)\r".Length).Equals("Error(s)\r")).
                Aggregate(0, (current, t) => current + int.Parse(t.Substring(0, t.Length - "Error(s)\r".Length)));
        }

        /// <summary>
        /// Runs the .NET Framework 4 msbuild under %WINDIR% for a Release build with no window.
        /// UseShellExecute must be false for stdout to be redirected into the event handler.
        /// </summary>
        private static void CsprojBuild(string csprojFilename)
        {
            Process process = new Process();
            string winDir = Environment.GetEnvironmentVariable("WINDIR");
            process.StartInfo.FileName = string.Format(@"{0}\Microsoft.NET\Framework\v4.0.30319\msbuild.exe", winDir);
            process.StartInfo.Arguments =
                string.Format(@"""{0}"" /target:build /property:Configuration=Release /nologo", csprojFilename);
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.OutputDataReceived += BuildProcessOutputDataReceived;

            // Start the process
            process.Start();
            process.BeginOutputReadLine();
            // With no timeout, WaitForExit also waits for the asynchronous output to drain, so
            // every line is in BuildMessages before the next project starts.
            process.WaitForExit();
        }

        private static void BuildProcessOutputDataReceived(object sender, DataReceivedEventArgs outLine)
        {
            // Data is null once the stream ends; empty lines are dropped as well.
            if (!string.IsNullOrEmpty(outLine.Data))
            {
                BuildMessages.AppendLine(outLine.Data);
            }
        }
    }

    internal static class IsInUnitTestRunner
    {
        internal static bool TestInUnitTestRunner()
        {
            var test_assemblies = new[]
            {
                "NUNIT",
                "CSUNIT",
                "XUNIT",
                "MBUNIT",
                "TESTDRIVEN",
                "QUALITYTOOLS.TIPS.UNITTEST.ADAPTER",
                "QUALITYTOOLS.UNITTESTING.SILVERLIGHT",
                "PEX"
            };

            // True if any loaded assembly's full name, upper-cased, contains one of the listed
            // names.
            return AppDomain.CurrentDomain.GetAssemblies().Any(x => test_assemblies.Any(name => x.FullName.ToUpperInvariant().Contains(name)));
        }
    }
}
