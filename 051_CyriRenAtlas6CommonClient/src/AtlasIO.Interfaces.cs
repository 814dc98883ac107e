/*
 * Contracts for client-side storage. IAtlasIO loads and saves user settings and data source lists,
 * manages workspaces and suggestion lists by title, keeps temporary snippets by name, and supplies
 * documentation and dialog filters per type. IWorkspace manages the snippets and presentation
 * projects held in one workspace. Initialize receives the client service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.Contracts.Contract;

namespace CyriRen.Atlas6.CommonClient
{
	public interface IAtlasIO
	{
		AtlasUserSettings LoadUserSettings();
		void SaveUserSettings(AtlasUserSettings userSettings);
		/// <summary>
		/// Path-based load and save; the overload below stores a list under a suggestion title
		/// instead of a path.
		/// </summary>
		AtlasDataSourceList LoadDataSourceList(string fullPath);
		void SaveDataSourceList(AtlasDataSourceList dsList, string fullPath);
		string GetDialogFilter(Type type);
		void Initialize(IAtlasClientService client);
		IEnumerable<IWorkspace> LoadWorkspaces();
		IWorkspace CreateWorkspace(string workspaceTitle);
		DirectoryInfo GetWorkspaceRootDirectory();
		void DeleteWorkspace(IWorkspace workspace);
		void RenameWorkspace(IWorkspace workspace, string newTitle);
		IWorkspace DuplicateWorkspace(IWorkspace workspace);
		void SaveTempSnippet(string name, AtlasSnippet snippet);
		AtlasSnippet GetTempSnippet(string name);
		DataSourceListCollection GetDataSourceListFiles();
		/// <summary>
		/// This title is the same key that the rename, duplicate and delete methods for suggestion
		/// lists take.
		/// </summary>
		void SaveDataSourceList(string suggestionTitle, AtlasDataSourceList list);
		void RenameSuggestionList(string oldTitle, string newTitle);
		void DuplicateSuggestionList(string originalTitle, string newTitle);
		void DeleteSuggestionList(string title);
		Documentation GetDocumentation();
	}

	public interface IWorkspace
	{
		string Title { get; set; }
		DirectoryInfo SnippetsDirectory { get; }
		IEnumerable<SnippetFileInfo> GetSnippets();
		/// <summary>
		/// The snippet is stored under a subdirectory and file title; isOverwrite says whether an
		/// existing snippet file may be replaced.
		/// </summary>
		void SaveSnippet(AtlasSnippet snippet, string subDirectoryName, string fileTitle, bool isOverwrite);
		AtlasSnippet LoadSnippet(string fileName);
		IEnumerable<PresentationFileInfo> GetPresentationFileList();
		IEnumerable<PresentationFileInfo> GetPresentations();
		void SavePresentation(Project project);
		bool IsProjectFileExists(string projectTitle);
		void DeletePresentation(string projectTitle);
		/// <summary>
		/// Overload that lists the snippets of a given directory, passing its directory name along.
		/// </summary>
		IEnumerable<SnippetFileInfo> GetSnippets(DirectoryInfo dir, string directoryName);
		void Delete();
		IWorkspace Duplicate();
		void Rename(string newTitle);
		FileInfo GetSnippetFile(string subDirectoryName, string fileTitle);
	}
}
