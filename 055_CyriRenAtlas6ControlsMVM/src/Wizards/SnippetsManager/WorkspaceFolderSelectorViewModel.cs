/*
 * Lets the user pick where a snippet is saved: a workspace, a folder in its snippets directory,
 * and a title, each written straight into the shared ImportSnippetContext. Choosing a workspace
 * rebuilds the folder list and selects its top-level entry. Choosing a folder lists the snippets
 * already in it. Setting a title ticks a matching existing snippet and sets
 * Context.IsSnippetExists. Ticking an existing snippet copies its title back, which runs the check
 * again. Next is enabled only while the selection is valid and passes the context on to
 * NextCallback. A new-folder panel and an upload-query preview popup hang off the same view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using System.IO;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using System.Collections.ObjectModel;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    /// <summary>
    /// Title validation reaches the view through IDataErrorInfo; IsValid reuses the same check to
    /// enable Next.
    /// </summary>
    public class WorkspaceFolderSelectorViewModel : ViewModelBase, System.ComponentModel.IDataErrorInfo, IHelpSource
    {
        WorkspaceViewModel _activeWorkspace;
        ImportDirNode _selectedFolder;
        readonly ObservableCollection<ImportDirNode> _folders = new ObservableCollection<ImportDirNode>();
        readonly ObservableCollection<ExistingSnippetNode> _existingSnippets = new ObservableCollection<ExistingSnippetNode>();
        readonly ObservableCollection<QueryNode> _dependentQueries = new ObservableCollection<QueryNode>();

        #region Constructors

        /// <summary>
        /// The order matters: Workspaces must exist before ActiveWorkspace is matched by exact
        /// title, and setting ActiveWorkspace builds the folders and existing snippets that the
        /// title check then reads.
        /// </summary>
        public WorkspaceFolderSelectorViewModel(IAtlasController atlas, Navigation navigation, ImportSnippetContext context, Action<ImportSnippetContext> nextCallback)
        {
            Atlas = atlas;
            Navigation = navigation;
            Context = context;
            NextCallback = nextCallback;

            if (Atlas != null)
            {
                Workspaces = Atlas.Workspaces.Select(ws => new WorkspaceViewModel(ws)).ToList();
            }

            if (Context.Workspace != null)
            {
                ActiveWorkspace = Workspaces.FirstOrDefault(ws => ws.Title.Equals(Context.Workspace.Title));
            }

            if (!string.IsNullOrEmpty(Context.SnippetTitle))
            {
                SnippetTitle = Context.SnippetTitle;
            }
        }

        #endregion

        #region Properties

        IAtlasController Atlas
        {
            get;
            set;
        }

        Navigation Navigation
        {
            get;
            set;
        }

        ImportSnippetContext Context
        {
            get;
            set;
        }

        Action<ImportSnippetContext> NextCallback
        {
            get;
            set;
        }

        /// <summary>
        /// The title lives only in the context. Every set raises the change and rechecks existing
        /// snippets, even when the value is the same.
        /// </summary>
        public string SnippetTitle
        {
            get
            {
                return Context.SnippetTitle;
            }
            set
            {
                Context.SnippetTitle = value;
                RaisePropertyChanged(() => SnippetTitle);
                CheckExisting();
            }
        }

        /// <summary>
        /// Example: typing "snippet 3" ticks "Snippet 3", which calls back and sets the title to
        /// "Snippet 3". The nested check finds the entry already ticked, so no further callback
        /// fires and the title takes the stored casing. An empty title leaves the ticks as they
        /// were but clears the flag.
        /// </summary>
        void CheckExisting()
        {
            var exists = false;
            if (!string.IsNullOrEmpty(SnippetTitle))
            {
                foreach (var existing in ExistingSnippets)
                {
                    if (existing.Title.Equals(SnippetTitle, StringComparison.InvariantCultureIgnoreCase))
                    {
                        exists = true;
                        existing.IsChecked = true;
                    }
                    else
                    {
                        existing.IsChecked = false;
                    }
                }
            }
            Context.IsSnippetExists = exists;
        }

        public WorkspaceViewModel ActiveWorkspace
        {
            get
            {
                return _activeWorkspace;
            }
            // The work runs only on a real change. Setting null clears the context's workspace but
            // leaves the old folder list in place.
            set
            {
                if (Set(() => ActiveWorkspace, ref _activeWorkspace, value))
                {
                    Context.Workspace = value == null ? null : value.Workspace;
                    if (value != null)
                    {
                        BuildSubFolders();
                    }
                }
            }
        }

        void BuildSubFolders()
        {
            var workspaceNode = ActiveWorkspace;
            // The top-level folder goes first and is named with the workspace title; the save code
            // maps that name back to an empty directory name. Because that entry is always
            // present, the first folder selected is always the top level.
            var subFolders = new List<ImportDirNode>(workspaceNode.Workspace.SnippetsDirectory.GetDirectories().Select(dir => new ImportDirNode(dir, dir.Name)));
            subFolders.Insert(0, new ImportDirNode(workspaceNode.Workspace.SnippetsDirectory, workspaceNode.Title)); // Top level folder
            Folders.Clear();
            Folders.AddRange(subFolders);
            // Select first sub folder
            var firstFolder = subFolders.FirstOrDefault();
            if (firstFolder != null)
            {
                SelectedFolder = firstFolder;
            }
        }

        #endregion

        #region Sample data
        /// <summary>
        /// Design-time instance with no controller, navigation or callback, filled with fixed
        /// folders, snippets and queries.
        /// </summary>
        public static WorkspaceFolderSelectorViewModel Sample
        {
            get
            {
                try
                {
                    var viewModel = new WorkspaceFolderSelectorViewModel(null, null, new ImportSnippetContext(), null);
                    viewModel.Folders.AddRange(new string[] { "Production", "Sales", "Marketing" }.Select(name => new ImportDirNode(null, name)));
                    viewModel.ExistingSnippets.AddRange(Enumerable.Range(0, 10).Select(i => "Snippet " + i).Select(name => new ExistingSnippetNode(name, null)));
                    viewModel.DependentQueries.Add(new QueryNode("Upload Template 1", null, null));
                    viewModel.DependentQueries.Add(new QueryNode("Upload Template 2", null, null));
                    viewModel.DependentQueries.Add(new QueryNode("Upload Template 3", null, null));
                    return viewModel;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        #endregion

        #region SelectedFolder

        public ObservableCollection<ImportDirNode> Folders
        {
            get
            {
                return _folders;
            }
        }

        public ImportDirNode SelectedFolder
        {
            get
            {
                return _selectedFolder;
            }

            // The Set result is ignored, so even reselecting the same folder writes the context
            // and rebuilds the existing-snippet list.
            set
            {
                Set(() => SelectedFolder, ref _selectedFolder, value);
                Context.Directory = value;
                BuildExistingSnippets();
            }
        }

        /// <summary>
        /// Needs ActiveWorkspace whenever a folder is selected. It finishes with CheckExisting, so
        /// the exists flag always reflects the folder now shown.
        /// </summary>
        void BuildExistingSnippets()
        {
            ExistingSnippets.Clear();
            

            if (SelectedFolder != null)
            {
                var snippets = ActiveWorkspace.Workspace.GetSnippets(SelectedFolder.Dir, SelectedFolder.Name);
                // Only the file name without its extension is listed, so a file "Report.xml"
                // appears as "Report".
                ExistingSnippets.AddRange(snippets.Select(s => Path.GetFileNameWithoutExtension(s.FileName))
                    .Select(name => new ExistingSnippetNode(name, OnExistingSnippetSelected)));
            }

            CheckExisting();
            
            
        }

        /// <summary>
        /// Makes the ticks act like radio buttons: every other entry is cleared, then the ticked
        /// snippet's title is adopted.
        /// </summary>
        void OnExistingSnippetSelected(ExistingSnippetNode existing)
        {
            foreach (var item in ExistingSnippets.Where(item => !ReferenceEquals(item, existing)))
            {
                item.IsChecked = false;
            }
            SnippetTitle = existing.Title;
            
        }

        #endregion

        #region Existing snippets

        public ObservableCollection<ExistingSnippetNode> ExistingSnippets
        {
            get
            {
                return _existingSnippets;
            }
        }

        #endregion

        #region Workspaces

        // Workspaces can be changed
        public List<WorkspaceViewModel> Workspaces
        {
            get;
            set;
        }
        #endregion

        #region Commands
        public RelayCommand NewFolderCommand
        {
            get
            {
                return new RelayCommand(OnCreateNewFolder);
            }
        }

        /// <summary>
        /// Opens a naming panel on the shared navigation. If the name is empty or has a character
        /// not allowed in a file name, nothing is created and the panel stays open. After a
        /// successful create it goes back and rebuilds the folders, which also reselects the
        /// top-level folder.
        /// </summary>
        void OnCreateNewFolder()
        {
            try
            {
                // Input folder title here
                if (ActiveWorkspace != null)
                {
                    var nav = Navigation;
                    var folderPanel = new NewSnippetFolderViewModel(newTitle =>
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(newTitle) && Path.GetInvalidFileNameChars().All(c => newTitle.IndexOf(c) < 0))
                            {
                                ActiveWorkspace.Workspace.SnippetsDirectory.CreateSubdirectory(newTitle);
                                nav.GoBack();
                                BuildSubFolders();
                            }
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Failed to create new folder", ex);
                        }
                    });
                    folderPanel.BackCommand = nav.BackCommand;
                    nav.ClearForwardHistory();
                    nav.Push(folderPanel);
                    nav.SetActive(folderPanel, true);
                }

            }
            catch(Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to create new folder", ex);
            }
        }

        public bool IsValid
        {
            get
            {
                // GetSnippetTitleErrors also rejects a title of only spaces, which the
                // IsNullOrEmpty test lets through.
                return ActiveWorkspace != null &&
                    SelectedFolder != null &&
                    !string.IsNullOrEmpty(SnippetTitle) &&
                    string.IsNullOrEmpty(GetSnippetTitleErrors());
            }
        }

        /// <summary>
        /// Any exception from the next step is shown as an error message rather than escaping the
        /// command.
        /// </summary>
        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            NextCallback(Context);
                        }
                        catch(Exception ex)
                        {
                            Atlas.ShowErrorMessage("Unexpected error when selecting location to save snippet", ex);
                        }
                    },
                    () =>
                    {
                        return IsValid;
                    });
            }
        }
        #endregion

        #region Dependent queries

        public ObservableCollection<QueryNode> DependentQueries
        {
            get
            {
                return _dependentQueries;
            }
        }

        public void OnPreviewQueryCommand(QueryNode queryNode)
        {
            // Only upload queries can be previewed; any other query type is ignored.
            var uploadQuery = queryNode.Query as UploadQuery;
            if(uploadQuery != null)
            {
                var previewModel = new SnippetsLibrary.SnippetPreviewViewModel(Atlas);
                previewModel.LoadUploadQuery(uploadQuery);
                SnippetPreviewPopup.Content = previewModel;
                SnippetPreviewPopup.IsOpen = true;
            }
        }

        PopupViewModel _snippetPreviewPopup = new PopupViewModel();
        public PopupViewModel SnippetPreviewPopup
        {
            get
            {
                return _snippetPreviewPopup;
            }

            set
            {
                Set(() => SnippetPreviewPopup, ref _snippetPreviewPopup, value);
            }
        }
        #endregion Dependent Queries

        #region IDataErrorInfo Members

        // Input validation
        public string this[string columnName]
        {
            get
            {
                // Only SnippetTitle is validated. A valid title gives an empty string, and any
                // other property gives null.
                if (columnName.Equals(GetPropertyName(() => SnippetTitle)))
                {
                    return GetSnippetTitleErrors();
                }
                return null;
            }
        }

        /// <summary>
        /// Example: "   " gives the empty-title error, and "Q1/Q2" gives the invalid-characters
        /// error, because '/' is not allowed in file names.
        /// </summary>
        string GetSnippetTitleErrors()
        {
            var error = string.Empty;
            if (string.IsNullOrWhiteSpace(SnippetTitle))
            {
                error = "Snippet title cannot be empty";
            }
            else if (Path.GetInvalidFileNameChars().Any(c => SnippetTitle.Contains(c)))
            {
                error = "Snippet title contains invalid characters";
            }
            return error;
        }

        public string Error
        {
            get;
            private set;
        }

        #endregion

        #region IHelpSource Members

        public HelpViewModel Help
        {
            get;
            set;
        }

        #endregion
        
    }

    #region ExistingSnippetNode

    /// <summary>
    /// A list entry for a snippet already in the chosen folder. Ticking it reports back to the
    /// selector so the title can follow the choice.
    /// </summary>
    public class ExistingSnippetNode : ViewModelBase
    {
        bool _isChecked;

        public ExistingSnippetNode(string title, Action<ExistingSnippetNode> checkedCallback)
        {
            Title = title;
            CheckedCallback = checkedCallback;
        }

        public string Title
        {
            get;
            set;
        }

        Action<ExistingSnippetNode> CheckedCallback
        {
            get;
            set;
        }
        
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }

            // The callback fires only when the value actually changes to true; unticking, or
            // ticking an entry that is already ticked, raises nothing.
            set
            {
                if (Set(() => IsChecked, ref _isChecked, value))
                {
                    if (value)
                    {
                        CheckedCallback(this);
                    }
                }
            }
        }
    }

    #endregion ExistingSnippetNode

    #region QueryNode

    /// <summary>
    /// Wraps a dependent query for the list; PreviewCommand hands the node to PreviewCallback,
    /// which decides whether a preview is shown.
    /// </summary>
    public class QueryNode : ViewModelBase
    {
        bool _isSelected;

        public IQuery Query { get; set; }
        public Action<QueryNode> PreviewCallback { get; set; }
        public QueryNode(string title, IQuery query, Action<QueryNode> previewCallback)
        {
            Title = title;
            Query = query;
            PreviewCallback = previewCallback;
        }

        public string Title
        {
            get;
            set;
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                Set(() => IsSelected, ref _isSelected, value);
            }
        }

        public RelayCommand PreviewCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    PreviewCallback(this);
                });
            }
        }

    }
    #endregion QueryNode
}
