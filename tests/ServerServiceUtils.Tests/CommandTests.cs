using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TestSupport;
using Xunit;

namespace CyriRen.Atlas6.ServerServiceUtils.Tests
{
    /// <summary>
    /// One test per command of CyriRen.Atlas6.ServerServiceUtils.exe, run as a process. Windows
    /// service registration (sc.exe) and control (ServiceController) are not there under Mono: the
    /// commands that reach them report the failure, and the exit code is the length of the error text.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// One OLAP instance named Sales, shared by the install, list, uninstall, remove and write
        /// tests.
        /// </summary>
        private static readonly string[] OlapSales = { "InstanceName=Sales", "DataPlatform=OLAP2012", "ServicePort=9711", "DBServerName=localhost", "DatabaseName=AtlasSales", "CubeName=Sales" };

        /// <summary>
        /// The text after "Error: ", which Main prints; the exit code must be its length.
        /// </summary>
        private static string ErrorText((int ExitCode, string Output) result)
        {
            // Ordinal search, so culture cannot change the match.
            var index = result.Output.IndexOf("Error: ", StringComparison.Ordinal);
            Assert.True(index >= 0, result.Output);
            // Only the trailing line break is trimmed. The exit code counts the error text without
            // it.
            var text = result.Output.Substring(index + "Error: ".Length).TrimEnd('\n', '\r');
            Assert.Equal(text.Length, result.ExitCode);
            return text;
        }

        private static string AppSetting(string exeConfig, string key)
        {
            // Single throws if the key is missing or appears twice in appSettings.
            return XDocument.Load(exeConfig).Root.Element("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == key).Attribute("value").Value;
        }

        [Fact]
        public void InstallLaysOutTheInstanceThenReportsTheServiceRegistration()
        {
            using (var utils = new UtilsRunner())
            {
                var result = utils.Run(new[] { "install" }.Concat(OlapSales).ToArray());

                // Service registration fails under Mono, but the instance files are checked below
                // and must already be laid out.
                ErrorText(result);
                // The library came out of the installer's Deflate payload whole.
                Assert.Equal("CyriRen.Atlas6.ServerServiceLibrary.OLAP", AssemblyName.GetAssemblyName(utils.In("Sales", "CyriRen.Atlas6.ServerServiceLibrary.OLAP.dll")).Name);
                var exeConfig = utils.In("Sales", "CyriRen.Atlas6.ServerWindowsService.OLAP.exe.config");
                Assert.Equal("Sales", AppSetting(exeConfig, "InstanceName"));
                Assert.Equal("OLAP2012", AppSetting(exeConfig, "DataPlatform"));
                Assert.Contains("net.tcp://localhost:9711/", File.ReadAllText(exeConfig));
                Assert.Equal("Sales", XDocument.Load(utils.In("Sales", "config.xml")).Root.Element("CubeName").Value);
            }
        }

        [Fact]
        public void InstallAxLaysOutAnInstanceThatStarts()
        {
            using (var utils = new UtilsRunner())
            {
                // A free port, so the started service can listen without clashing with others.
                var port = Ports.Free();
                ErrorText(utils.Run("install", "InstanceName=Ax1", "DataPlatform=Ax2012", "ServicePort=" + port, "AXServerName=localhost", "AXServerPort=2712", "LicensingServerName=localhost", "LicensingServerPort=9605"));

                Assert.Equal("Ax2012", AppSetting(utils.In("Ax1", "CyriRen.Atlas6.ServerWindowsService.AX.exe.config"), "DataPlatform"));
                // The host loads the shared assemblies (CommonServer, ServerServiceLibrary.Resources, Unity...) from the instance folder.
                using (MonoProcess.Service(utils.In("Ax1", "CyriRen.Atlas6.ServerWindowsService.AX.exe"), utils.In("Ax1")).WaitForPort(port))
                {
                }
            }
        }

        [Fact]
        public void ServicesListShowsTheInstalledInstances()
        {
            using (var utils = new UtilsRunner())
            {
                utils.Run(new[] { "install" }.Concat(OlapSales).ToArray());

                var result = utils.Run("serviceslist");

                Assert.Equal(0, result.ExitCode);
                // The count text is matched exactly as the command prints it.
                Assert.Contains("1 services", result.Output);
                Assert.Contains("Sales " + utils.In("Sales"), result.Output);
            }
        }

        [Fact]
        public void UninstallStopsAtTheServiceStopAndKeepsTheFiles()
        {
            using (var utils = new UtilsRunner())
            {
                utils.Run(new[] { "install" }.Concat(OlapSales).ToArray());

                // removeclean=true, but the service stop fails first, so the instance files stay.
                ErrorText(utils.Run(new[] { "removeclean=true", "uninstall" }.Concat(OlapSales).ToArray()));
                Assert.True(File.Exists(utils.In("Sales", "config.xml")));
            }
        }

        [Fact]
        public void ServicesRemoveReportsTheServiceStopFailure()
        {
            using (var utils = new UtilsRunner())
            {
                utils.Run(new[] { "install" }.Concat(OlapSales).ToArray());

                // The stop failure comes back as a CommandLineProcess exception text.
                Assert.StartsWith("ServerServiceUtils.CommandLineProcess Exception:", ErrorText(utils.Run("removeclean=true", "servicesremove")));
            }
        }

        [Fact]
        public void SetupIniInstallsEachServerSection()
        {
            using (var utils = new UtilsRunner())
            {
                var ini = utils.In("setup.ini");
                // Only the Server sections are installed. The Id given here must reach the
                // instance's appSettings.
                File.WriteAllLines(ini, new[] { "[Setup]", "Server=TRUE", "[Server0]", "InstanceName=Cubes", "Id=3e0c8f0e-5a43-4d0e-9a8f-2b1b6c0d7a11", "DataPlatform=OLAP2014",
                    "ServicePort=9712", "DBServerName=localhost", "DatabaseName=AtlasSales", "CubeName=Sales" });

                // Registration still fails under Mono; the laid-out config is checked below.
                ErrorText(utils.Run("setupini=" + ini));

                var exeConfig = utils.In("Cubes", "CyriRen.Atlas6.ServerWindowsService.OLAP.exe.config");
                Assert.Equal("3e0c8f0e-5a43-4d0e-9a8f-2b1b6c0d7a11", AppSetting(exeConfig, "Id"));
                Assert.Equal("OLAP2014", AppSetting(exeConfig, "DataPlatform"));
            }
        }

        [Fact]
        public void WriteSetupIniWritesASectionPerInstance()
        {
            using (var utils = new UtilsRunner())
            {
                utils.Run(new[] { "install" }.Concat(OlapSales).ToArray());
                var ini = utils.In("out.ini");

                // Writing the ini needs no Windows service call, so it exits with 0.
                Assert.Equal(0, utils.Run("writesetupini=" + ini).ExitCode);

                var lines = File.ReadAllLines(ini);
                Assert.Contains("[Server0]", lines);
                Assert.Contains("InstanceName=Sales", lines);
                Assert.Contains("CubeName=Sales", lines);
                // The key the setupini reader (Update/FileUpdateIni) takes the instance's id from.
                Assert.Contains(lines, line => line.StartsWith(Environment.MachineName + ".Sales.Id="));
            }
        }

        [Fact]
        public void BuildDbProjectNamesTheMissingGeneratedProjects()
        {
            using (var utils = new UtilsRunner())
            {
                // The root holds no generated projects. The missing file is reported as text and
                // the exit code stays 0.
                var result = utils.Run("builddbproject", utils.Root);

                Assert.Equal(0, result.ExitCode);
                Assert.Contains($"File not found '{utils.In("CyriRen.Atlas6.GeneratedCode.DB.csproj")}'.", result.Output);
            }
        }

        [Fact]
        public void BuildDbProjectPreparesTheGeneratedProjectsInTheFolderGiven()
        {
            using (var utils = new UtilsRunner())
            {
                var code = utils.In("GeneratedCode");
                Directory.CreateDirectory(Path.Combine(code, "Properties"));
                foreach (var project in new[] { "CyriRen.Atlas6.GeneratedCode.DB.csproj", "CyriRen.Atlas6.GeneratedCode.DBDBSpecific.csproj" })
                {
                    // A minimal project with a Release|AnyCPU output path and one compiled file.
                    File.WriteAllText(Path.Combine(code, project), "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup /><PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Release|AnyCPU' \"><OutputPath>Properties\\bin\\</OutputPath></PropertyGroup><ItemGroup><Compile Include=\"Properties\\AssemblyInfo.cs\" /></ItemGroup></Project>");
                }
                File.WriteAllText(Path.Combine(code, "Properties", "AssemblyInfo.cs"), "[assembly: System.Reflection.AssemblyVersion(\"1.0.0.0\")]");

                // The build itself runs msbuild from %WINDIR%, which is Windows' own.
                Assert.Contains("msbuild.exe", utils.Run("builddbproject", code).Output);

                Assert.StartsWith("/* Atlas version", File.ReadAllText(Path.Combine(code, "DataAccessAdapter.cs")));
                Assert.Equal(596, new FileInfo(Path.Combine(code, "AtlasGeneratedCode.snk")).Length);
                // The generated adapter is added to the DBSpecific project's compile items.
                Assert.Contains("<Compile Include=\"DataAccessAdapter.cs\" />", File.ReadAllText(Path.Combine(code, "CyriRen.Atlas6.GeneratedCode.DBDBSpecific.csproj")));
            }
        }

        [Fact]
        public void ManagementServiceBackupPathCreatesTheBackupFolder()
        {
            using (var utils = new UtilsRunner())
            {
                Assert.Equal(0, utils.Run("managementservicebackuppath").ExitCode);
                // The folder is machine-wide under CommonApplicationData, so it may already exist
                // from earlier runs.
                Assert.True(Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CyriRen", "Atlas6", "ServerManager", "Backups")));
            }
        }

        [Fact]
        public void CacheClearDeletesTheInstanceCache()
        {
            using (var utils = new UtilsRunner())
            {
                // A random instance name keeps this run's cache file apart from others in the
                // shared folder.
                var instance = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
                // The result is ignored: registration fails under Mono, but the instance folder
                // that servicepath points at is laid out.
                utils.Run("install", "InstanceName=" + instance, "DataPlatform=OLAP2012", "ServicePort=9711", "CubeName=Sales");
                var cacheFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CyriRen", "Atlas6");
                Directory.CreateDirectory(cacheFolder);
                // The cache file name is built from platform and instance name.
                var cache = Path.Combine(cacheFolder, $"Atlas 6 OLAP2012 {instance} Service.cache");
                File.WriteAllText(cache, "cache");

                Assert.Equal(0, utils.Run("servicepath=" + utils.In(instance), "cacheclear").ExitCode);
                Assert.False(File.Exists(cache));
            }
        }

        [Fact]
        public void AMissingOrUnknownDataPlatformIsReported()
        {
            using (var utils = new UtilsRunner())
            {
                Assert.StartsWith("The DataPlatform setting is missing", ErrorText(utils.Run("install", "InstanceName=X")));
                // An unknown platform name comes back as Enum.Parse's own message.
                Assert.Equal("Requested value 'Nope' was not found.", ErrorText(utils.Run("install", "InstanceName=X", "DataPlatform=Nope")));
                // Neither failure may leave an instance folder behind.
                Assert.False(Directory.Exists(utils.In("X")));
            }
        }
    }
}
