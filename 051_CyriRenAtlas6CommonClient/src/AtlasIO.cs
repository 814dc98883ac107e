/*
 * Persists Atlas client data as DataContract XML: user settings, data source lists, temporary
 * snippets and help documentation, plus workspace and suggestion-list folders. AtlasDataSourceList
 * and DataSourceEntry are the stored shapes of a data source list. AtlasIO holds the client
 * service passed to IAtlasIO.Initialize, and every path built from the client config depends on
 * it, so Initialize must run before those calls. Suggestion lists are subfolders of "Data sources"
 * holding one .atlas6tables file per connection, and workspaces are subfolders of "Workspaces".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Contracts.Contract;

namespace CyriRen.Atlas6.CommonClient
{
	[DataContract(Namespace = "http://vendor.example/Atlas6")]
	public class AtlasDataSourceList
	{
		/// <summary>
		/// DataContractSerializer runs no constructors or field initializers, so after loading this
		/// field is null; the DataSources getter recreates it on first access.
		/// </summary>
		private List<DataSourceEntry> _dataSources = new List<DataSourceEntry>();

		public AtlasDataSourceList(string connection, DataPlatform platform)
		{
			Connection = connection;
			DataPlatform = platform;
		}

		/// <summary>
		/// Not a DataMember, so it is never written; the private LoadDataSourceList sets it to the
		/// full path of the file read.
		/// </summary>
		public string FileName { get; set; }

		[DataMember]
		public string Connection { get; set; }

		[DataMember]
		public DataPlatform DataPlatform { get; set; }

		[DataMember]
		public List<DataSourceEntry> DataSources => _dataSources ?? (_dataSources = new List<DataSourceEntry>());

		/// <summary>
		/// A null name on either side is treated as empty, so null matches an entry with a null or
		/// empty Name; the comparison is ordinal and returns the first match or null.
		/// </summary>
		public DataSourceEntry GetDataSourceEntry(string dataSourceName)
		{
			return DataSources.Find(ds => (ds.Name ?? string.Empty).Equals(dataSourceName ?? string.Empty));
		}

		/// <summary>
		/// Any DateAdded already on the entry is overwritten with the current local time.
		/// </summary>
		public void AddEntry(DataSourceEntry entry)
		{
			entry.DateAdded = DateTime.Now;
			DataSources.Add(entry);
		}
	}

	[DataContract(Namespace = "http://vendor.example/Atlas6")]
	public class DataSourceEntry
	{
		private CyriRen.Atlas6.Common.PCL.Query.DataSource _dataSource;

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Label { get; set; }

		[DataMember]
		public string Type { get; set; }

		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// Nullable so entries read without a value can be detected; LoadDataSourceList stamps them
		/// with the load time.
		/// </summary>
		[DataMember]
		public DateTime? DateAdded { get; set; }

		public DataSourceEntry()
		{
		}

		public DataSourceEntry(string name, string label, string type, int id)
		{
			Name = name;
			Label = label;
			Type = type;
			Id = id;
		}

		/// <summary>
		/// Built once on first access by parsing Type as a DataSourceType name, which throws on a
		/// null or unknown name; the cached object ignores later changes to Name, Label, Type or
		/// Id.
		/// </summary>
		public CyriRen.Atlas6.Common.PCL.Query.DataSource Datasource
		{
			get
			{
				return _dataSource ?? (_dataSource = CyriRen.Atlas6.Common.PCL.Query.DataSource.Create((DataSourceType)System.Enum.Parse(typeof(DataSourceType), Type), Name, Label, Id));
			}
		}
	}

	public class AtlasIO : IAtlasIO
	{
		private const string UserSettingsFileName = "usersettings.xml";
		private const string DataSourceListExtension = "atlas6tables";
		private const string PresentationExtension = "Atlas6";
		public const string SnippetExtension = "Atlas6Snippet";
		private const string DefaultWorkspaceDirName = "Local";
		private const string DefaultTableSuggestionListName = "Suggestions";

		/// <summary>
		/// Assigned only through IAtlasIO.Initialize; every method that reads the client config
		/// throws a NullReferenceException while it is unset.
		/// </summary>
		private IAtlasClientService Client { get; set; }

		public static string TempSnippetReportKey => "Report.Copy";
		public static string TempSnippetUploadKey => "Upload.Copy";

		/// <summary>
		/// Returns null when usersettings.xml is absent; any read or deserialization error is
		/// logged at Information level and rethrown.
		/// </summary>
		public AtlasUserSettings LoadUserSettings()
		{
			try
			{
				if (AtlasFile.FileExists(UserSettingsFileName))
				{
					using (var stream = AtlasFile.OpenStream(UserSettingsFileName, FileMode.Open, FileAccess.Read))
					{
						return (AtlasUserSettings)(new DataContractSerializer(typeof(AtlasUserSettings)).ReadObject(stream));
					}
				}
				return null;
			}
			catch (System.Exception ex)
			{
				AtlasEventLog.Write(string.Format("Failed to load user settings: {0}", ex.Message), EventLogEntryType.Information);
				throw;
			}
		}

		/// <summary>
		/// The settings go through a memory stream into an XmlDocument because
		/// AtlasFile.SaveWithBak takes a document; WriteObject leaves the stream at its end, so
		/// Position must go back to 0 before Load.
		/// </summary>
		public void SaveUserSettings(AtlasUserSettings userSettings)
		{
			using (var stream = new MemoryStream())
			{
				new DataContractSerializer(typeof(AtlasUserSettings)).WriteObject(stream, userSettings);
				var xmlDocument = new XmlDocument();
				stream.Position = 0;
				xmlDocument.Load(stream);
				AtlasFile.SaveWithBak(xmlDocument, UserSettingsFileName);
			}
		}

		/// <summary>
		/// A null or empty path, or a missing file, gives null; failures are logged with the path
		/// and rethrown.
		/// </summary>
		public AtlasDataSourceList LoadDataSourceList(string fullPath)
		{
			try
			{
				if (!string.IsNullOrEmpty(fullPath))
				{
					var fileInfo = new FileInfo(fullPath);
					if (fileInfo.Exists)
					{
						using (var stream = fileInfo.OpenRead())
						{
							return LoadDataSourceList(stream, fileInfo);
						}
					}
				}
				return null;
			}
			catch (System.Exception ex)
			{
				AtlasEventLog.Write(string.Format("Failed to load datasource list file: {0} ({1})", fullPath, ex.Message), EventLogEntryType.Information);
				throw;
			}
		}

		/// <summary>
		/// The file is deleted first because File.OpenWrite does not truncate: writing 2 KB over a
		/// 3 KB file would leave the last 1 KB of old XML behind.
		/// </summary>
		public void SaveDataSourceList(AtlasDataSourceList dsList, string fullPath)
		{
			if (File.Exists(fullPath))
			{
				File.Delete(fullPath);
			}

			using (FileStream stream = File.OpenWrite(fullPath))
			{
				new DataContractSerializer(typeof(AtlasDataSourceList)).WriteObject(stream, dsList);
			}
		}

		/// <summary>
		/// Returns a file dialog filter "description|pattern"; for example AtlasDataSourceList
		/// gives "Atlas Data Source List|*.atlas6tables". Any other type throws
		/// NotSupportedException.
		/// </summary>
		public string GetDialogFilter(System.Type type)
		{
			if (type == typeof(AtlasDataSourceList))
			{
				return string.Format("Atlas Data Source List|*.{0}", DataSourceListExtension);
			}
			if (type == typeof(ClientQuery))
			{
				return string.Format("Atlas 6 query|*.{0}", PresentationExtension);
			}
			if (type == typeof(AtlasSnippet))
			{
				return string.Format("Atlas 6 Snippet|*.{0}", SnippetExtension);
			}
			if (type == typeof(CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project))
			{
				return "Atlas 6 Projects (*.atlas6proj)|*.atlas6proj";
			}
			throw new NotSupportedException(string.Format("Unknown type: '{0}'", type));
		}

		void IAtlasIO.Initialize(IAtlasClientService client)
		{
			Client = client;
		}

		/// <summary>
		/// The serializer is built for the type argument T, so Deserialize must be called with the
		/// same T that was written.
		/// </summary>
		public static void Serialize<T>(T query, Stream stream)
		{
			new DataContractSerializer(typeof(T)).WriteObject(stream, query);
		}

		public static void Serialize<T>(T query, XmlWriter writer)
		{
			new DataContractSerializer(typeof(T)).WriteObject(writer, query);
		}

		public static T Deserialize<T>(Stream ms)
		{
			return (T)(new DataContractSerializer(typeof(T)).ReadObject(ms));
		}

		/// <summary>
		/// GetWorkspaceRootDirectory creates the root folder, so the empty-array branch is reached
		/// only if it still does not exist. Each subfolder becomes a Workspace; with no subfolders,
		/// a single "Local" workspace is returned without creating its folder.
		/// </summary>
		public IEnumerable<IWorkspace> LoadWorkspaces()
		{
			var workspaceRootDirectory = GetWorkspaceRootDirectory();
			if (workspaceRootDirectory.Exists)
			{
				var list = workspaceRootDirectory.GetDirectories().Select(dir => new Workspace(dir)).ToArray();
				if (list.Any())
				{
					return list;
				}

				return new[] { CreateDefaultWorkspace() };
			}

			return new IWorkspace[] { };
		}

		/// <summary>
		/// CreateSubdirectory returns an existing folder unchanged, so a title already in use
		/// yields a second Workspace over the same folder.
		/// </summary>
		public IWorkspace CreateWorkspace(string workspaceTitle)
		{
			var newWorkspaceDirectory = GetWorkspaceRootDirectory().CreateSubdirectory(workspaceTitle);
			return new Workspace(newWorkspaceDirectory);
		}

		private DirectoryInfo GetTempDirectory()
		{
			var tempDir = AtlasFile.GetTempDirectory();
			if (!tempDir.Exists)
			{
				tempDir.Create();
				// Refresh updates the DirectoryInfo's cached state, so callers see Exists as true
				// after Create.
				tempDir.Refresh();
			}
			return tempDir;
		}

		public DirectoryInfo GetWorkspaceRootDirectory()
		{
			var rootDirInfo = new DirectoryInfo(Path.Combine(Client.GetClientConfig().PrivateSavedQueriesPath, "Workspaces"));
			if (!rootDirInfo.Exists)
			{
				rootDirInfo.Create();
				rootDirInfo.Refresh();
			}

			return rootDirInfo;
		}

		public void DeleteWorkspace(IWorkspace workspace)
		{
			workspace.Delete();
		}

		public void RenameWorkspace(IWorkspace workspace, string newTitle)
		{
			workspace.Rename(newTitle);
		}

		public IWorkspace DuplicateWorkspace(IWorkspace workspace)
		{
			return workspace.Duplicate();
		}

		/// <summary>
		/// The old file is deleted for the same truncation reason as in SaveDataSourceList.
		/// </summary>
		public void SaveTempSnippet(string name, AtlasSnippet snippet)
		{
			var tempFile = GetTempSnippetFile(name);
			if (tempFile.Exists)
			{
				tempFile.Delete();
			}

			using (var stream = tempFile.OpenWrite())
			{
				Serialize(snippet, stream);
			}
		}

		/// <summary>
		/// Unlike the other loaders, errors are logged at Error level and swallowed, so null means
		/// the file is either absent or unreadable.
		/// </summary>
		public AtlasSnippet GetTempSnippet(string name)
		{
			try
			{
				var tempFile = GetTempSnippetFile(name);
				if (tempFile.Exists)
				{
					using (var stream = tempFile.OpenRead())
					{
						return Deserialize<AtlasSnippet>(stream);
					}
				}
				return null;
			}
			catch (System.Exception ex)
			{
				AtlasEventLog.Write(string.Format("Failed to load temporary snippet file '{0}'", name), ex, EventLogEntryType.Error);
				return null;
			}
		}

		/// <summary>
		/// Each subfolder of "Data sources" becomes one TableSuggestionList titled with the folder
		/// name and marked default when that name is "Suggestions" in any case. Every .atlas6tables
		/// file inside is loaded into it. An exception from one file leaves the method, so no
		/// collection is returned.
		/// </summary>
		public DataSourceListCollection GetDataSourceListFiles()
		{
			var suggestionsDirectory = GetDataSourceSuggestionsDirectory();

			var collection = new DataSourceListCollection();

			foreach (var suggestionDir in suggestionsDirectory.GetDirectories())
			{
				var title = suggestionDir.Name;
				var suggestionListFiles = suggestionDir.GetFiles(string.Format("*.{0}", DataSourceListExtension));

				var suggestionList = new TableSuggestionList(title);
				suggestionList.IsDefault = title.Equals(DefaultTableSuggestionListName, System.StringComparison.InvariantCultureIgnoreCase);

				collection.Add(title, suggestionList);

				foreach (var fileInfo in suggestionListFiles)
				{
					using (var stream = fileInfo.OpenRead())
					{
						var suggestionListFile = LoadDataSourceList(stream, fileInfo);
						suggestionList.Add(suggestionListFile);
					}
				}
			}

			return collection;
		}

		/// <summary>
		/// The caller owns and disposes the stream. Entries without DateAdded get the current time,
		/// and FileName records where the list came from.
		/// </summary>
		private static AtlasDataSourceList LoadDataSourceList(FileStream stream, FileInfo file)
		{
			var ds = Deserialize<AtlasDataSourceList>(stream);
			foreach (var entry in ds.DataSources)
			{
				if (entry.DateAdded == null)
				{
					entry.DateAdded = DateTime.Now;
				}
			}

			ds.FileName = file.FullName;

			return ds;
		}

		/// <summary>
		/// Called by every suggestion-list method, so "Data sources\Suggestions" is always created
		/// and the default list always appears in GetDataSourceListFiles.
		/// </summary>
		private DirectoryInfo GetDataSourceSuggestionsDirectory()
		{
			var dirInfo = new DirectoryInfo(Path.Combine(Client.GetClientConfig().PrivateSavedQueriesPath, "Data sources"));
			if (!dirInfo.Exists)
			{
				dirInfo.Create();
			}
			dirInfo.CreateSubdirectory(DefaultTableSuggestionListName);
			return dirInfo;
		}

		public void SaveDataSourceList(string suggestionTitle, AtlasDataSourceList list)
		{
			var root = GetDataSourceSuggestionsDirectory();
			var dirInfo = root.CreateSubdirectory(suggestionTitle);
			// The file is named after the connection string, with characters not allowed in file
			// names replaced, so one file per connection per list; saving again replaces it.
			var filename = string.Join("_", (list.Connection ?? string.Empty).Split(Path.GetInvalidFileNameChars()));
			var fileDestination = string.Format("{0}.{1}", filename, DataSourceListExtension);
			var fileInfo = new FileInfo(Path.Combine(dirInfo.FullName, fileDestination));

			if (fileInfo.Exists)
			{
				fileInfo.Delete();
			}

			using (var stream = fileInfo.OpenWrite())
			{
                Serialize(list, stream);
			}
		}

		/// <summary>
		/// Does nothing when the old folder is missing; MoveTo throws if a folder named newTitle
		/// already exists.
		/// </summary>
		public void RenameSuggestionList(string oldTitle, string newTitle)
		{
			var root = GetDataSourceSuggestionsDirectory();
			var oldDirInfo = new DirectoryInfo(Path.Combine(root.FullName, oldTitle));
			if (oldDirInfo.Exists)
			{
				oldDirInfo.MoveTo(Path.Combine(root.FullName, newTitle));
			}
		}

		/// <summary>
		/// Both folders are created if missing, so an unknown original yields an empty copy; CopyTo
		/// does not overwrite and throws when the target already holds a file with the same name.
		/// </summary>
		public void DuplicateSuggestionList(string originalTitle, string newTitle)
		{
			var root = GetDataSourceSuggestionsDirectory();
			var origDirInfo = root.CreateSubdirectory(originalTitle);
			var newDirInfo = root.CreateSubdirectory(newTitle);

			if (origDirInfo.Exists)
			{
				if (!newDirInfo.Exists)
				{
					newDirInfo.Create();
				}

				foreach (var fileInfo in origDirInfo.GetFiles())
				{
					fileInfo.CopyTo(Path.Combine(newDirInfo.FullName, fileInfo.Name));
				}
			}
		}

		/// <summary>
		/// CreateSubdirectory makes the folder if it is absent, and the recursive Delete then
		/// removes it with all of its list files.
		/// </summary>
		public void DeleteSuggestionList(string title)
		{
			var dirInfo = GetDataSourceSuggestionsDirectory().CreateSubdirectory(title);
			if (dirInfo.Exists)
			{
				dirInfo.Delete(true);
			}
		}

		/// <summary>
		/// Only the top level of PrivateSavedQueriesPath is searched. GetFiles returns no defined
		/// order, so with several *.help.xml files the one read is not fixed; with none the result
		/// is null.
		/// </summary>
		public Documentation GetDocumentation()
		{
			var directoryInfo = new DirectoryInfo(Client.GetClientConfig().PrivateSavedQueriesPath);
			var dictionaryFile = directoryInfo.GetFiles("*.help.xml").FirstOrDefault();
			Documentation documentation;
			if (dictionaryFile != null)
			{
				using (var stream = dictionaryFile.OpenRead())
				{
					documentation = Deserialize<Documentation>(stream);
				}
			}
			else
			{
				return null;
			}


			return documentation;
		}


		/// <summary>
		/// For example, name "Report.Copy" maps to "Report.Copy.Atlas6Snippet" in the temp folder,
		/// which is created if missing.
		/// </summary>
		private FileInfo GetTempSnippetFile(string name)
		{
			return new FileInfo(Path.Combine(GetTempDirectory().FullName, string.Format("{0}.{1}", name, SnippetExtension)));
		}

		private IWorkspace CreateDefaultWorkspace()
		{
			var dirInfo = new DirectoryInfo(Path.Combine(GetWorkspaceRootDirectory().FullName, DefaultWorkspaceDirName));
			return new Workspace(dirInfo);
		}

		/// <summary>
		/// The comparison ignores case, matching the IsDefault flag set in GetDataSourceListFiles,
		/// so "suggestions" also counts as the default list.
		/// </summary>
		public static bool IsDefaultSuggestionList(string suggestionListTitle)
		{
			return string.Equals(suggestionListTitle, DefaultTableSuggestionListName, System.StringComparison.InvariantCultureIgnoreCase);
		}
	}
}
