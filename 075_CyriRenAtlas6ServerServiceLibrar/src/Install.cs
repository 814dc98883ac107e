/*
 * Installs, removes and refreshes a local, database-backed Windows service. It writes embedded
 * resource files into the service folder, then copies generated-code assemblies into it.
 * InstallService picks the file set for the configured data platform and hands it to the base
 * ServiceInstall, then runs ServiceUpdate and, if asked, ServiceStart; a non-local server goes to
 * ImplementationException instead. ServiceUpdate stores the loaded project properties in the
 * shared static ProjectProperties, copies the DLLs from each generated project's Release output
 * folder, rewrites the project name in Config.xml, and finally writes the data-access DLL that
 * matches the LLBLGen project's version. The other helpers edit a csproj so that it compiles
 * DataAccessAdapter.cs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using ServerServiceController = CyriRen.Atlas6.ServerServiceLibrary.Resources.ServerServiceController;
using Resc = CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Properties.Resources;

namespace CyriRen.Atlas6.ServerServiceLibrary.DB.Resources
{
	public class Install : ServerServiceLibrary.Resources.Install
	{
		#region Constants

		/// <summary>
		/// ServiceUpdate visits these in order and copies with overwrite, so a DLL with the same
		/// name in both output folders ends up as the second project's copy.
		/// </summary>
		public static readonly string[] GeneratedProjects = { "CyriRen.Atlas6.GeneratedCode.DB.csproj", GeneratedCodeDBDBSpecificCSPROJFilename };
		public static string GeneratedCodeDBDBSpecificCSPROJFilename { get { return "CyriRen.Atlas6.GeneratedCode.DBDBSpecific.csproj"; } }
		public static string AtlasGeneratedCodeSNKFilename { get { return "AtlasGeneratedCode.snk"; } }
		public static string DataAccessAdapterCSFilename { get { return "DataAccessAdapter.cs"; } }

		#endregion

		#region Private properties

		/// <summary>
		/// Set on every ServiceUpdate call and read there for the generated-code location and the
		/// LLBLGen project file name, so it holds whatever project was loaded last.
		/// </summary>
		private static ProjectProperties ProjectProperties { get; set; }

		#endregion

		#region Public methods

		/// <summary>
		/// ServiceUpdate runs after ServiceInstall because it copies into serviceConfig.ServicePath
		/// and edits Config.xml there; the start comes last so the service loads the updated files.
		/// </summary>
		public override void InstallService(IServiceConfig serviceConfig, bool serviceStart = true)
		{
			if (IsLocalInstall(serviceConfig.ServerName))
			{
				ServiceInstall(serviceConfig, InstallFiles(ConfigDataPlatform(serviceConfig.DataPlatform)), false);
				ServiceUpdate(serviceConfig);
				if (serviceStart)
				{
					ServiceStart(serviceConfig);
				}
			}
			else ImplementationException(serviceConfig);
		}

		/// <summary>
		/// Returns the base ServiceRemove result for a local server, or -1 after
		/// ImplementationException. InstallFiles reads the Resources DLL from CurrentPath(), so
		/// removal also fails if that file is missing.
		/// </summary>
		public override int UninstallService(IServiceConfig serviceConfig, bool removeClean = false)
		{
			if (IsLocalInstall(serviceConfig.ServerName))
			{
				return ServiceRemove(serviceConfig, InstallFiles(ConfigDataPlatform(serviceConfig.DataPlatform)), removeClean);
			}
			ImplementationException(serviceConfig);
			return -1;
		}

		#endregion

		static string _windowsServiceBinPath = null;

		/// <summary>
		/// Cached on first access, so the value comes from whichever assembly called first. The
		/// calling assembly's folder is taken up to its last backslash, then climbs three levels.
		/// For example, C:\a\b\c\d\x.dll gives
		/// C:\a\CyriRen.Atlas{MajorVersion}.ServerWindowsService.DB\bin\{BuildType}.
		/// </summary>
		public static string WindowsServiceBinPath
		{
			get
			{
				return _windowsServiceBinPath ?? (_windowsServiceBinPath = Path.GetFullPath(Assembly.GetCallingAssembly().Location.Substring(0, Assembly.GetCallingAssembly().Location.LastIndexOf('\\')) + string.Format("\\..\\..\\..\\CyriRen.Atlas{0}.ServerWindowsService.DB\\bin\\{1}", AtlasVersion.MajorVersion, BuildType)));
			}
		}

		/// <summary>
		/// Names are used in resource keys and are parsed from the project Version attribute with
		/// its dots removed, so "5.1" becomes V51; a version not listed here makes Enum.Parse
		/// throw.
		/// </summary>
		public enum LlblVersion { V41, V42, V50, V51, V52, V53 }

		/// <summary>
		/// InstallService and UninstallService call this without a version, so they get the V42
		/// data-access DLL; ServiceUpdate later overwrites it with the DLL for the project's real
		/// version. The config text is encoded as ASCII.
		/// </summary>
		public static IList<InstallFile> InstallFiles(DataPlatform dataPlatform, LlblVersion llblVersion = LlblVersion.V42)
		{
			var installFiles = new List<InstallFile>
			{
				new InstallFile(AtlasGeneratedCodeSNKFilename, new InstallFileContent(Resc.AtlasGeneratedCode_snk)),
				new InstallFile("GalaSoft.MvvmLight.WPF45.dll", new InstallFileContent(Resc.GalaSoft_MvvmLight_WPF45_dll, true)),
				new InstallFile(string.Format("CyriRen.Atlas{0}.ServerWindowsService.DB.exe", AtlasVersion.MajorVersion), new InstallFileContent(Resc.CyriRen_Atlas6_ServerWindowsService_DB_exe, true)),
				new InstallFile(string.Format("CyriRen.Atlas{0}.ServerServiceLibrary.DB.Resources.dll", AtlasVersion.MajorVersion), new InstallFileContent(File.ReadAllBytes(Path.Combine(CurrentPath(), string.Format("CyriRen.Atlas{0}.ServerServiceLibrary.DB.Resources.dll", AtlasVersion.MajorVersion))) )),
				new InstallFile(string.Format("CyriRen.Atlas{0}.ServerWindowsService.DB.exe.config", AtlasVersion.MajorVersion), new InstallFileContent(new ASCIIEncoding().GetBytes(Resc.CyriRen_Atlas6_ServerWindowsService_DB_exe_config))),
			};
			installFiles.AddRange(LlBlVersionFiles(dataPlatform, llblVersion));
			return installFiles;
		}

		/// <summary>
		/// The resource key joins platform, version and major version; for example, platform P with
		/// V51 and major version 6 looks up "P_V51_CyriRen_Atlas6_ServerServiceLibrary_DB_dll".
		/// </summary>
		static IEnumerable<InstallFile> LlBlVersionFiles(DataPlatform dataPlatform, LlblVersion llblVersion)
		{
			return new List<InstallFile>
			{
				new InstallFile(string.Format("CyriRen.Atlas{0}.ServerServiceLibrary.DB.dll", AtlasVersion.MajorVersion), new InstallFileContent(Resc.AtlasResourceByteArray(string.Format("{0}_{1}_CyriRen_Atlas{2}_ServerServiceLibrary_DB_dll", dataPlatform, llblVersion, AtlasVersion.MajorVersion)), true))
			};
		}

		/// <summary>Writes to the appropriate LLBLVersionFiles - Dlls to the appropriate LLBL version</summary>
		/// <param name="llblProjectFile">The LLBLGen project file.</param>
		/// <param name="serviceConfig">The service config.</param>
		public static void LlBlVersionFilesWrite(string llblProjectFile, IServiceConfig serviceConfig)
		{
			// The version comes from the LLBLGen project file, so this overwrites the
			// default-version DLL that was written at install.
			foreach (var installFile in LlBlVersionFiles(ConfigDataPlatform(serviceConfig.DataPlatform), LlBlProjectVersion(llblProjectFile)))
			{
				InstallFileWrite(serviceConfig.ServicePath, installFile);
			}
		}

		/// <summary>
		/// The root element must be an un-namespaced Project with a Version attribute, or this
		/// throws. "5.3" gives V53, but "5.3.1" gives V531 and fails to parse.
		/// </summary>
		static LlblVersion LlBlProjectVersion(string llblProjectFile)
		{
			var documentElement = XDocument.Load(llblProjectFile).Element(XName.Get("Project"));
			return (LlblVersion)Enum.Parse(typeof(LlblVersion), 'V' + documentElement.Attribute(XName.Get("Version")).Value.Replace(".", ""));
		}

		public static void AtlasGeneratedCodeSNKFile(string servicePath)
		{
			InstallFileWrite(servicePath, new InstallFile(AtlasGeneratedCodeSNKFilename, new InstallFileContent(Resc.AtlasGeneratedCode_snk)));
		}

		/// <summary>
		/// Replaces the file in codePath with the embedded ASCII source;
		/// DataAccessAdapterCompileInclude makes the csproj compile it.
		/// </summary>
		public static void DataAccessAdapterUpdate(string codePath)
		{
			InstallFileWrite(codePath, new InstallFile(DataAccessAdapterCSFilename, new InstallFileContent(new ASCIIEncoding().GetBytes(Resc.DataAccessAdapter_cs))));
		}

		public static void ServiceUpdate(IServiceConfig serverConfig)
		{
			try
			{
				AtlasEventLog.Write(string.Format("ServiceUpdate serverConfig.ServicePath -> {0}", serverConfig.ServicePath), EventLogEntryType.Information);
				// The cast throws InvalidCastException for a non-DB config, which the catch logs
				// and rethrows.
				ProjectProperties = FileIO.LoadProjectProperties(((ServiceConfigDB)serverConfig).AtlasProjectName);
				var copiedFiles = new List<string>();
				foreach (var generatedProject in GeneratedProjects)
				{
					var outputFilename = GetOutputFilename(ProjectProperties.GeneratedCodeLocation, generatedProject);
					if (outputFilename == "") continue;
					// Every DLL in the output DLL's folder is copied over any existing file of the
					// same name in the service path.
					foreach (string file in Directory.GetFiles(Path.GetDirectoryName(outputFilename), "*.dll"))
					{
						string checkFile = Path.GetFileName(file);
						if (!copiedFiles.Contains(checkFile))
						{
							string destinationFile = Path.Combine(serverConfig.ServicePath, checkFile);
							Message.OnPublishMessage(string.Format("ServiceUpdate: copying '{0}' to '{1}", file, destinationFile));
							File.Copy(file, destinationFile, true);
						}
					}
				}
				var configPath = serverConfig.ServicePath + @"\Config.xml";
				Message.OnPublishMessage(string.Format("CyriRen.Atlas6.Designer.DB.MVM.ServiceUpdate: updating '{0}'", configPath));
				var configDocument = new XmlDocument();
				configDocument.Load(configPath);
				// Throws if Config.xml lacks an AtlasProjectName element under AtlasConfiguration,
				// because SelectSingleNode then returns null.
				configDocument.SelectSingleNode(string.Format("/AtlasConfiguration/{0}", "AtlasProjectName")).InnerText = ((IServiceConfigDB)serverConfig).AtlasProjectName;
				configDocument.Save(configPath);
				Message.OnPublishMessage(string.Format("ServiceUpdate: updated '{0}'", configPath));
				// Done last, so the version-specific DLL overwrites any same-named DLL copied
				// above.
				LlBlVersionFilesWrite(ProjectProperties.LlblGenProjectFileName, serverConfig);
			}
			catch (Exception ex)
			{
				// Logged as Information, then rethrown unchanged so the caller still sees the
				// failure.
				AtlasEventLog.Write(string.Format("Install.ServiceUpdate: Exception {0}\n{1}", ex.Message, ex.StackTrace), EventLogEntryType.Information);
				throw;
			}
		}

		/// <summary>
		/// Needs a PropertyGroup whose Condition matches the Release|AnyCPU text exactly, spaces
		/// included, or InnerText throws on null. For example, location C:\Gen, project X.DB.csproj
		/// and OutputPath bin\Release\ give C:\Gen\bin\Release\X.DB.dll; the join relies on
		/// OutputPath ending in a backslash.
		/// </summary>
		public static string GetOutputFilename(string generatedCodeLocation, string generatedProjectName)
		{
			var xmlDocument = new XmlDocument();
			var generatedProject = Path.Combine(generatedCodeLocation, generatedProjectName);
			// A missing project returns an empty string, which ServiceUpdate skips.
			if (!File.Exists(generatedProject)) return "";
			xmlDocument.Load(generatedProject);
			var mgr = new XmlNamespaceManager(xmlDocument.NameTable);
			mgr.AddNamespace("a", ServiceUtils.MSBuildNamespace);
			var outputPath = xmlDocument.SelectSingleNode(@"/a:Project/a:PropertyGroup[@Condition="" '$(Configuration)|$(Platform)' == 'Release|AnyCPU' ""]/a:OutputPath", mgr).InnerText;
			return generatedCodeLocation + '\\' + outputPath + generatedProjectName.Substring(0, generatedProjectName.LastIndexOf('.') + 1) + "dll";
		}

		/// <summary>
		/// Idempotent: the Compile item is added only when none exists for DataAccessAdapter.cs. It
		/// is appended to the first ItemGroup that already holds a Compile, and the file is saved
		/// only when changed.
		/// </summary>
		public static void DataAccessAdapterCompileInclude(string csprojFilename)
		{
			if (!File.Exists(csprojFilename)) throw new Exception(string.Format("File not found '{0}'", csprojFilename));
			var csprojFile = new XmlDocument();
			csprojFile.Load(csprojFilename);
			var mgr = new XmlNamespaceManager(csprojFile.NameTable);
			mgr.AddNamespace("a", ServiceUtils.MSBuildNamespace);
			var daCompileInclude = DataAccessAdapterCompileIncludeElement(csprojFile, mgr);
			if (daCompileInclude == null) {
				var daItemGroup = csprojFile.SelectSingleNode("/a:Project/a:ItemGroup[a:Compile]", mgr);
				if (daItemGroup == null)
					throw new Exception(string.Format("Invalid CSPROJ file '{0}'", csprojFilename));
				// Created in the MSBuild namespace so the saved element does not carry an empty
				// xmlns and still belongs to the project schema.
				var daElement = csprojFile.CreateElement("Compile", ServiceUtils.MSBuildNamespace);
				daItemGroup.AppendChild(daElement);
				var daAttribute = csprojFile.CreateAttribute("Include");
				daAttribute.Value = DataAccessAdapterCSFilename;
				daElement.Attributes.Append(daAttribute);
				csprojFile.Save(csprojFilename);
			}
		}

		public static XmlNode DataAccessAdapterCompileIncludeElement(XmlDocument csprojFile, XmlNamespaceManager nsmgr)
		{
			// Matches only an Include of exactly "DataAccessAdapter.cs"; an entry with a folder
			// prefix is not found, so a second entry would be added.
			return csprojFile.SelectSingleNode(string.Format("/a:Project/a:ItemGroup/a:Compile[@Include=\"{0}\"]", DataAccessAdapterCSFilename), nsmgr);
		}

		#region Service control
		/// <summary>
		/// A failed start only publishes a message and returns without throwing. After a successful
		/// start it waits one second, queries status, then checks IsStopped up to five times one
		/// second apart, about six seconds at most.
		/// </summary>
		public static void ServiceStart(IServiceConfig serverConfig)
		{
			if(!ServiceUtils.ServiceStart(serverConfig))
			{
				Message.OnPublishMessage(string.Format("*** Service '{0}' failed to start...please check the Windows Event logs ***", serverConfig.InstanceName));
				return;
			}
			Thread.Sleep(1000);
			var controller = new ServerServiceController(serverConfig);
			controller.ServiceStatus();

			const int attempts = 5;
			int i = 0;
			// Set when any check sees the service stopped, which reports it as started and then
			// stopped again.
			var doubleBarrell = false;
			while (i < attempts)
			{
				if (controller.IsStopped())
				{
					doubleBarrell = true;
					break;
				}
				i++;
				Thread.Sleep(1000);
			}
			if (doubleBarrell)
			{
				Message.OnPublishMessage(string.Format("*** Service '{0}' started but then immediately stopped - please contact Support ***", serverConfig.InstanceName));
			}
			else
			{
				Message.OnPublishMessage(string.Format("Service '{0}' started", serverConfig.InstanceName));
			}
		}
		#endregion
	}
}
