/*
 * Lists the snippets of every Atlas workspace as workspace nodes, each holding folder groups built
 * from the snippet's directory name, and lets the user search, preview, load, drag or manage them.
 * LoadSnippets rebuilds all nodes and then restores the previously active workspace and folder.
 * Setting FilterText runs Search, which rebuilds SearchResult and ActiveWorkspaceSearchResult from
 * those same nodes. The preview popup walks the list that GetActiveViewSnippetNodes picks from
 * ViewState and ActiveSearchTabIndex. Delete, duplicate and rename events send the view back to
 * Normal and reload everything, because search results point at the replaced nodes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary
{
    /// <summary>
    /// Folder groups, drag-drop sources and snippet nodes hold this instance as their callback. The
    /// three snippet change events end in LoadSnippets.
    /// </summary>
    public class SnippetsLibrarySelectorViewModel : ViewModelBase, ISnippetFolderGroupCallback, IDragDropCallback, IHelpSource, CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager.ISnippetNode2Events
    {
        /// <summary>
        /// Atlas may be null, as in the design-time samples, so help is created only when a
        /// controller exists. Snippet management starts enabled.
        /// </summary>
        public SnippetsLibrarySelectorViewModel(
            IAtlasController atlas, 
            Predicate<SnippetNode> showSnippet,
            ISnippetsLibraryManagerCallback callback,
            Action<AtlasSnippet> loadSnippetAction)
        {
            Atlas = atlas;
            if (Atlas != null)
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.New.Snippets);
            IsSnippetsManagementEnabled = true;
            Callback = callback;
            LoadSnippetAction = loadSnippetAction;
            Popup = new PopupViewModel();
            ShowSnippet = showSnippet;
            SnippetsManager = new SnippetsManagerViewModel(Atlas);

            Preview = new SnippetPreviewViewModel(Atlas);
            // Each read of the command properties builds a new RelayCommand, so the preview keeps
            // the instances made here. Their lambdas read this view model's state at the time they
            // run.
            Preview.NextCommand = PreviewNextSnippetCommand;
            Preview.PreviousCommand = PreviewPreviousSnippetCommand;
        }

        public CyriRen.Atlas6.Controls.MVM.Common.HelpViewModel Help { get; set; }

        public ISnippetsLibraryManagerCallback Callback { get; set; }

        public Action<AtlasSnippet> LoadSnippetAction { get; set; }

        #region Data

        /// <summary>
        /// Replaced as a whole by LoadSnippets, so a reference held from before a reload points at
        /// old nodes.
        /// </summary>
        public List<WorkspaceNode> Workspaces { get; set; }

        public SnippetsManagerViewModel SnippetsManager { get; set; }

        public PopupViewModel Popup { get; set; }

        /// <summary>
        /// Remembers the active workspace and folder before rebuilding. The new WorkspaceNode
        /// objects are fresh, so the old ones can only be matched again by workspace identity and
        /// folder label. Does nothing when Atlas is null.
        /// </summary>
        public void LoadSnippets()
        {
            var lastWorkspace = ActiveWorkspace;
            SnippetFolderGroup lastActiveFolder = null;
            if (lastWorkspace != null)
            {
                lastActiveFolder = lastWorkspace.ActiveFolder;
            }

            if (Atlas != null)
            {
                Workspaces = Atlas.Workspaces.Select(ws => new WorkspaceNode(ws)).ToList();
                foreach (var wsnode in Workspaces)
                {
                    var ws = wsnode.Workspace;
                    var snippetFiles = ws.GetSnippets();
                    foreach (var snippetFile in snippetFiles)
                    {
                        // Returns null for a file that fails to load, and that file is skipped.
                        var snippetNode = CreateSnippetNode(snippetFile, ws);
                        if (snippetNode != null)
                        {
                            // An empty SupportedSnippetTypes list means no filter. For example, if
                            // it is set to UploadTypes, a Table snippet is left out while an
                            // Append snippet is kept.
                            if (SupportedSnippetTypes.Count == 0 || SupportedSnippetTypes.Contains(snippetNode.SnippetNode.SnippetType))
                            {
                                // The node's preview action lands in PreviewSnippet, which fills
                                // and opens the shared popup.
                                snippetNode.SnippetNode.PreviewCallback = PreviewSnippet;

                                // A folder group is matched by exact, case-sensitive label. The
                                // first snippet found in a directory creates its group, so the
                                // group order follows file order.
                                var folderGroup =
                                    wsnode.Groups.FirstOrDefault(groupNode => groupNode.Label.Equals(snippetNode.SnippetNode.DirectoryName));
                                if (folderGroup == null)
                                {
                                    folderGroup = new SnippetFolderGroup(snippetNode.SnippetNode.DirectoryName, this);
                                    // A folder whose name equals the workspace title is flagged as
                                    // the top-level folder.
                                    if (folderGroup.Label.Equals(ws.Title))
                                    {
                                        folderGroup.IsTopLevel = true;
                                    }
                                    wsnode.Groups.Add(folderGroup);
                                }

                                folderGroup.Snippets.Add(snippetNode);
                            }
                        }
                    }
                }

                // Restores the earlier selection by matching the underlying workspace. If the
                // previous folder label is gone, the first group is used instead, which is null
                // for a workspace with no groups.
                if (lastWorkspace != null)
                {
                    ActiveWorkspace = Workspaces.FirstOrDefault(item => item.IsEqual(lastWorkspace.Workspace));

                    if (ActiveWorkspace != null)
                    {
                        if (lastActiveFolder != null)
                        {
                            var activeFolder =
                            ActiveWorkspace.Groups.FirstOrDefault(dir => dir.Label.Equals(lastActiveFolder.Label));
                            if (activeFolder == null)
                                activeFolder = ActiveWorkspace.Groups.FirstOrDefault();
                            ActiveWorkspace.ActiveFolder = activeFolder;
                        }
                    }
                }
                else if (Atlas.CurrentWorkspace != null)
                {
                    // On the first load there is no earlier selection, so the controller's current
                    // workspace is used.
                    ActiveWorkspace = Workspaces.FirstOrDefault(item => item.IsEqual(Atlas.CurrentWorkspace));
                }

                if (ActiveWorkspace == null)
                {
                    // Last fallback. It stays null only when the controller has no workspaces.
                    ActiveWorkspace = Workspaces.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Marks the node selected and shows it in the popup. SelectedSnippet is not changed here;
        /// the next/previous commands set it later.
        /// </summary>
        void PreviewSnippet(SnippetNode snippet)
        {
            snippet.IsSelected = true;

            var preview = Preview;
            preview.LoadSnippet(snippet);
            Popup.Content = preview;
            Popup.IsOpen = true;
        }

        /// <summary>
        /// Returns the flat list the user currently sees, which next/previous step through. Normal
        /// mode uses the active folder. In Search mode, tab 0 uses the active workspace's results
        /// and any other tab uses SearchResult. SearchResult never contains the active workspace,
        /// because Search stores that one separately.
        /// </summary>
        List<SnippetNode2> GetActiveViewSnippetNodes()
        {
            var activeSnippetNodes = new List<CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager.SnippetNode2>();
            switch (ViewState)
            {
                case CommonViewState.Normal:
                    // Needs ActiveWorkspace and its ActiveFolder to be set; the navigation
                    // commands only run when both are present.
                    activeSnippetNodes = ActiveWorkspace.ActiveFolder.Snippets.ToList();
                    break;
                case CommonViewState.Search:

                    if (ActiveSearchTabIndex == 0)
                    {   // on active workspace
                        // The getter substitutes an empty group when none is stored, so this check
                        // does not tell whether a search produced results.
                        if (ActiveWorkspaceSearchResult != null)
                        {
                            activeSnippetNodes =
                                ActiveWorkspaceSearchResult.Groups.SelectMany(grouped => grouped.Snippets).ToList();
                        }
                    }
                    else
                    {   // on all workspaces
                        activeSnippetNodes =
                            SearchResult.SelectMany(grouped => grouped.Groups).SelectMany(grouped => grouped.Snippets).ToList();
                    }
                    break;
                default:
                    // Any view state other than Normal or Search throws.
                    throw new ArgumentOutOfRangeException("Unsupported view state " + ViewState);
            }
            return activeSnippetNodes;
        }

        /// <summary>
        /// Moves the selection one step forward with no wrap-around. With 3 items and index 2
        /// selected, nothing changes. With no selection, the first item is chosen. If the selection
        /// is not in the current list, IndexOf gives -1 and nothing happens.
        /// </summary>
        public RelayCommand PreviewNextSnippetCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        var activeSnippetNodes = GetActiveViewSnippetNodes();
                        if (SelectedSnippet != null)
                        {
                            var index = activeSnippetNodes.IndexOf(SelectedSnippet);
                            if (index >= 0 && index < activeSnippetNodes.Count - 1)
                            {
                                SelectedSnippet = activeSnippetNodes[index + 1];
                                Preview.LoadSnippet(SelectedSnippet.SnippetNode);
                            }
                        }
                        else
                        {
                            SelectedSnippet = activeSnippetNodes.FirstOrDefault();
                            if (SelectedSnippet != null)
                                Preview.LoadSnippet(SelectedSnippet.SnippetNode);
                        }
                    },
                    () => ActiveWorkspace != null && ActiveWorkspace.ActiveFolder != null);
            }
        }

        /// <summary>
        /// Moves the selection one step back, stopping at index 0. With no selection, it picks the
        /// first item, not the last, just like the forward command.
        /// </summary>
        public RelayCommand PreviewPreviousSnippetCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        var activeSnippetNodes = GetActiveViewSnippetNodes();
                        if (SelectedSnippet != null)
                        {
                            var index = activeSnippetNodes.IndexOf(SelectedSnippet);
                            if (index > 0)
                            {
                                SelectedSnippet = activeSnippetNodes[index - 1];
                                Preview.LoadSnippet(SelectedSnippet.SnippetNode);
                            }
                        }
                        else
                        {
                            SelectedSnippet = activeSnippetNodes.FirstOrDefault();
                            if (SelectedSnippet != null)
                                Preview.LoadSnippet(SelectedSnippet.SnippetNode);
                        }
                    },
                    () => ActiveWorkspace != null && ActiveWorkspace.ActiveFolder != null);
            }
        }

        SnippetNode2 _selectedSnippet;
        /// <summary>
        /// The old node's selected flag is cleared before the field changes and the new node's flag
        /// is set afterwards. This keeps at most one node flagged through this property, even when
        /// the same value is assigned again.
        /// </summary>
        public SnippetNode2 SelectedSnippet
        {
            get
            {
                return _selectedSnippet;
            }
            set
            {
                if (_selectedSnippet != null)
                {
                    _selectedSnippet.SnippetNode.SetIsSelected(false);
                }
                // MvvmLight's Set raises PropertyChanged only when the value actually changes.
                Set(() => this.SelectedSnippet, ref _selectedSnippet, value);
                if (_selectedSnippet != null)
                {
                    _selectedSnippet.SnippetNode.SetIsSelected(true);
                }
            }
        }


        public SnippetPreviewViewModel Preview { get; private set; }

        WorkspaceNode _activeWorkspace;
        /// <summary>
        /// A real change to a non-null workspace is pushed to Atlas.CurrentWorkspace. Setting null
        /// leaves the controller's workspace unchanged.
        /// </summary>
        public WorkspaceNode ActiveWorkspace
        {
            get
            {
                return _activeWorkspace;
            }
            set
            {
                if (Set(() => this.ActiveWorkspace, ref _activeWorkspace, value))
                {
                    if (Atlas != null)
                    {
                        if (value != null)
                        {
                            Atlas.CurrentWorkspace = value.Workspace; 
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Design-time data in search mode. Setting FilterText runs Search over the three sample
        /// workspaces.
        /// </summary>
        public static SnippetsLibrarySelectorViewModel SampleSearch
        {
            get
            {
                try
                {
                    var vm = CreateSample();
                    vm.ViewState = CommonViewState.Search;
                    vm.FilterText = "report";
                    return vm;
                }
                catch (Exception ex)
                {
                    // Rethrows with the full text of the original exception, stack trace included,
                    // as the new message.
                    throw new Exception(ex.ToString());
                }
            }
        }

        public static SnippetsLibrarySelectorViewModel SampleNormal
        {
            get
            {
                return CreateSample();
            }
        }

        /// <summary>
        /// Builds a view model with no controller, so no help is created and ActiveWorkspace does
        /// not call back into Atlas. It holds three workspaces rooted in the current directory.
        /// </summary>
        private static SnippetsLibrarySelectorViewModel CreateSample()
        {
            try
            {
                var vm = new SnippetsLibrarySelectorViewModel(null, snippet => true, null, null);

                Func<string, WorkspaceNode> CreateWorkspace = workspaceTitle =>
                {
                    var wsnode = new WorkspaceNode(new Workspace(new DirectoryInfo(Directory.GetCurrentDirectory())) { Title = workspaceTitle });

                    var snippetNodes = SnippetNode.CreateSamples(workspaceTitle);
                    var groups = from s in snippetNodes
                                 group s by s.DirectoryName into grouping
                                 select CreateGroup(grouping);

                    // A local function used by the deferred query above. It runs only when
                    // AddRange enumerates that query.
                    SnippetFolderGroup CreateGroup(IGrouping<string, SnippetNode> grouping)
                    {
                        var folderGroup = new SnippetFolderGroup(grouping.Key, vm);
                        folderGroup.Label = grouping.Key;
                        // Sample nodes get no controller, panes or event target.
                        folderGroup.Snippets.AddRange(grouping.Select(node => new CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager.SnippetNode2(null, node, null, null)));
                        return folderGroup;
                    }

                    wsnode.Groups.AddRange(groups);

                    return wsnode;
                };

                vm.Workspaces = new List<WorkspaceNode>(
                    new[] {
                        CreateWorkspace("Workspace 1"),
                        CreateWorkspace("Workspace 2"),
                        CreateWorkspace("Workspace 3"), 
                    }
                    );

                vm.ActiveWorkspace = vm.Workspaces.First();

                return vm;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Enabled only while a snippet is selected. Any exception from LoadSnippetAction is
        /// reported through Atlas instead of reaching the UI.
        /// </summary>
        public RelayCommand LoadSnippetCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            LoadSnippetAction(SelectedSnippet.SnippetNode.Snippet);
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Failed to load the snippet", ex);
                        }
                    },
                    () => SelectedSnippet != null);
            }
        }

        /// <summary>
        /// Enabled only when CanBrowseAndLoadSnippet is true, and that flag starts false. A null
        /// result from the dialog means nothing was picked, so nothing is loaded.
        /// </summary>
        public RelayCommand BrowseAndLoadSnippetCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            var snippet = Atlas.OpenSnippetDialog();
                            if (snippet != null)
                            {
                                LoadSnippetAction(snippet);
                            }
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Failed to load snippet", ex);
                        }
                    },
                    () => this.CanBrowseAndLoadSnippet);
            }
        }

        private bool _canBrowseAndLoadSnippet;
        public bool CanBrowseAndLoadSnippet
        {
            get
            {
                return _canBrowseAndLoadSnippet;
            }
            set
            {
                Set(() => this.CanBrowseAndLoadSnippet, ref _canBrowseAndLoadSnippet, value);
            }
        }

        #region Presentation controls
        /// <summary>
        /// Returns a new fixed-size array on each read, so calling Add on the result throws
        /// NotSupportedException. When assigned to SupportedSnippetTypes, it limits LoadSnippets to
        /// report and chart snippets.
        /// </summary>
        public static IList<SnippetPresentationType> ReportingTypes
        {
            get
            {
                var supportedTypes = new[]
                {
                    SnippetPresentationType.Balance,
                    SnippetPresentationType.Table,
                    SnippetPresentationType.ReportMatrix, 
                    SnippetPresentationType.ReportList,
                    SnippetPresentationType.ReportPivotTable,
                    SnippetPresentationType.ReportSummary,
                    SnippetPresentationType.Lookup,
                    SnippetPresentationType.ChartBar,
                    SnippetPresentationType.ChartLine,
                    SnippetPresentationType.ChartArea,
                    SnippetPresentationType.ChartPie,
                    SnippetPresentationType.ChartScatter
                };
                return supportedTypes;
            }
        }

        public static IList<SnippetPresentationType> UploadTypes
        {
            get
            {
                var supportedTypes = new[]
                {
                    SnippetPresentationType.Append,
                    SnippetPresentationType.Update,
                    SnippetPresentationType.Replace,
                    SnippetPresentationType.Journal,
                    SnippetPresentationType.BatchTask,
                };
                return supportedTypes;
            }
        }

        private IList<SnippetPresentationType> _supportedSnippetTypes;
        /// <summary>
        /// Never returns null: a missing list is replaced by a new empty one, and an empty list
        /// turns off type filtering in LoadSnippets.
        /// </summary>
        public IList<SnippetPresentationType> SupportedSnippetTypes
        {
            get
            {
                return _supportedSnippetTypes ?? (_supportedSnippetTypes = new List<SnippetPresentationType>());
            }
            set
            {
                _supportedSnippetTypes = value;
            }
        }
        #endregion

        #region Search
        private CommonViewState _viewState;
        /// <summary>
        /// Chooses which list GetActiveViewSnippetNodes returns. Search results themselves are
        /// rebuilt only by FilterText changes.
        /// </summary>
        public CommonViewState ViewState
        {
            get
            {
                return _viewState;
            }
            set
            {
                Set(() => this.ViewState, ref _viewState, value);
            }
        }

        public RelayCommand BeginSearchCommand
        {
            get
            {
                return new RelayCommand(() => { this.ViewState = CommonViewState.Search; });
            }
        }

        /// <summary>
        /// Clearing FilterText runs Search with empty text, which clears both result holders. This
        /// happens only if the text was not already empty.
        /// </summary>
        public RelayCommand CancelSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    this.ViewState = CommonViewState.Normal;
                    this.FilterText = string.Empty;
                });
            }
        }

        private string _filterText;
        /// <summary>
        /// Reads as an empty string when unset. The search reruns only when the assigned value
        /// differs from the stored one.
        /// </summary>
        public string FilterText
        {
            get
            {
                return _filterText ?? "";
            }
            set
            {
                if (Set(() => this.FilterText, ref _filterText, value))
                {
                    Search(value);
                }
            }
        }

        /// <summary>
        /// Results are cleared first, so empty text leaves no results. Matching is a
        /// case-insensitive substring test on the title. For example, "rep" matches a title
        /// "Monthly Report".
        /// </summary>
        void Search(string searchText)
        {
            SearchResult.Clear();
            ActiveWorkspaceSearchResult = null;

            if (!String.IsNullOrEmpty(searchText))
            {
                // Walks the existing library nodes, so results share the same SnippetNode2
                // instances and selection flags as the folder view.
                var filtered = from ws in Workspaces
                               from g in ws.Groups
                               from s in g.Snippets
                               where s.SnippetNode.Title.ToUpperInvariant().Contains(searchText.ToUpperInvariant())
                               select s;

                if (ActiveWorkspace != null)
                {   // place active workspace on top
                    // Puts snippets whose workspace name exactly equals the active title first,
                    // then materializes the list. The later orderby sorts again by LastWrite, and
                    // because OrderBy is stable, this first ordering only decides ties.
                    filtered = (from snippet in filtered
                               orderby snippet.SnippetNode.Workspace.Equals(ActiveWorkspace.Workspace.Title) ? -1 : 1
                               select snippet).ToList();
                }

                filtered = from snippet in filtered
                           orderby snippet.SnippetNode.LastWrite descending
                           select snippet;

                // GroupBy keeps first-occurrence order, so the workspace that owns the newest
                // matching snippet comes first. Within each group, snippets stay newest first.
                foreach (var workspaceGroup in filtered.GroupBy(snippet => snippet.SnippetNode.Workspace))
                {
                    var workspaceName = workspaceGroup.Key;
                    var isActiveWorkspace = false;
                    if (ActiveWorkspace != null)
                    {
                        // Here the active workspace is recognized by title ignoring case. The
                        // earlier ordering compares exactly.
                        isActiveWorkspace = ActiveWorkspace.Title.Equals(workspaceName, StringComparison.InvariantCultureIgnoreCase);
                    }

                    var workspaceSearch = new SearchWorkspaceGroup { Label = workspaceName };


                    foreach (var folderGroup in workspaceGroup.GroupBy(item => item.SnippetNode.DirectoryName))
                    {
                        var folder = new SnippetFolderGroup(folderGroup.Key, this) { Callback = this };
                        folder.Snippets.AddRange(folderGroup);
                        workspaceSearch.Groups.Add(folder);
                    }

                    // The active workspace's group goes to its own property, so the all-workspaces
                    // list leaves it out.
                    if (isActiveWorkspace)
                    {
                        ActiveWorkspaceSearchResult = workspaceSearch;
                    }
                    else
                    {
                        SearchResult.Add(workspaceSearch);
                    }
                }
                // An empty property name tells WPF bindings that every property changed. This is
                // raised only after a non-empty search.
                RaisePropertyChanged("");
            }
        }

        /// <summary>
        /// A single collection that is cleared and refilled, so bindings keep the same instance.
        /// </summary>
        public ObservableCollection<SearchWorkspaceGroup> SearchResult
        {
            get
            {
                return _searchResult;
            }
        }


        private readonly ObservableCollection<SearchWorkspaceGroup> _searchResult = new ObservableCollection<SearchWorkspaceGroup>();
        private SearchWorkspaceGroup _activeWorkspaceSearchResult;
        public SearchWorkspaceGroup ActiveWorkspaceSearchResult
        {
            get
            {
                // When nothing is stored, each read returns a new empty group rather than null.
                return _activeWorkspaceSearchResult ?? new SearchWorkspaceGroup();
            }
            set
            {
                Set(() => this.ActiveWorkspaceSearchResult, ref _activeWorkspaceSearchResult, value);
            }
        }

        /// <summary>
        /// Lists the snippet types a query of the given type may switch to. Balance and Table map
        /// only to themselves. Cache maps to itself plus the four report layouts. Every report,
        /// lookup and chart type maps to the full report and chart set plus Cache. Any other value
        /// throws.
        /// </summary>
        public static SnippetPresentationType[] GetSwitchableTypes(CyriRen.Atlas6.Controls.MVM.QueryPresentationType type)
        {
            switch (type)
            {
                case QueryPresentationType.Balance:
                    return new[] 
                    {
                        SnippetPresentationType.Balance
                    };
                case QueryPresentationType.Table:
                    return new[]
                    {
                        SnippetPresentationType.Table,
                    };
                case QueryPresentationType.Cache:
                    return new[]
                    {
                        SnippetPresentationType.Cache,
                        SnippetPresentationType.ReportMatrix,
                        SnippetPresentationType.ReportList,
                        SnippetPresentationType.ReportPivotTable,
                        SnippetPresentationType.ReportSummary,
                    };
                case QueryPresentationType.ReportMatrix:
                case QueryPresentationType.ReportList:
                case QueryPresentationType.ReportPivotTable:
                case QueryPresentationType.ReportSummary:
                case QueryPresentationType.Lookup:
                case QueryPresentationType.ChartBar:
                case QueryPresentationType.ChartLine:
                case QueryPresentationType.ChartArea:
                case QueryPresentationType.ChartPie:
                case QueryPresentationType.ChartScatter:
                    return new[]
                       {
                            SnippetPresentationType.ReportMatrix, 
                            SnippetPresentationType.ReportList,
                            SnippetPresentationType.ReportPivotTable,
                            SnippetPresentationType.ReportSummary,
                            SnippetPresentationType.Lookup,
                            SnippetPresentationType.ChartBar,
                            SnippetPresentationType.ChartLine,
                            SnippetPresentationType.ChartArea,
                            SnippetPresentationType.ChartPie,
                            SnippetPresentationType.ChartScatter,
                            SnippetPresentationType.Cache,
                        };
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        /// <summary>
        /// A one-to-one mapping in which FindReplace becomes Replace and Batch becomes BatchTask.
        /// Any other value throws.
        /// </summary>
        public static SnippetPresentationType GetSupportedType(UploadQueryType type)
        {
            switch (type)
            {
                case UploadQueryType.Append:
                    return SnippetPresentationType.Append;
                case UploadQueryType.Update:
                    return SnippetPresentationType.Update;
                case UploadQueryType.FindReplace:
                    return SnippetPresentationType.Replace;
                case UploadQueryType.Journal:
                    return SnippetPresentationType.Journal;
                case UploadQueryType.Batch:
                    return SnippetPresentationType.BatchTask;
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }
        #endregion

        #region Manage snippets
        /// <summary>
        /// Guarded by IsSnippetsManagementEnabled, which the constructor sets to true.
        /// </summary>
        public RelayCommand ManageSnippetsCommand
        {
            get
            {
                return new RelayCommand(
                    OnManageSnippets,
                    () => IsSnippetsManagementEnabled
                    );
            }
        }
        /// <summary>
        /// Points the manager at the active workspace before showing its window through Callback.
        /// Any exception, including one caused by a missing active workspace or callback, is
        /// reported through Atlas.
        /// </summary>
        void OnManageSnippets()
        {
            try
            {
                SnippetsManager.ShowDirectorySelector(this.ActiveWorkspace.Workspace);
                var param = ShowDialogParameter.CreateWindow(SnippetsManager).SetTitle("MANAGE SNIPPETS");
                this.Callback.ShowPopup(param);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Unexpected error when managing snippets", ex);
            }
        }


        public bool IsSnippetsManagementEnabled { get; set; }
        #endregion

        /// <summary>
        /// Only a SnippetNode2 context starts a snippet drag. The data object carries only a marker
        /// string as both format data and text, while the snippet itself goes to Atlas. Any other
        /// context returns an empty DataObject.
        /// </summary>
        public DataObject BeginDrag(object dataContext)
        {
            var snippetNode = dataContext as SnippetNode2;
            var dataObject = new DataObject();
            if (snippetNode != null)
            {
                var format = "AtlasSnippet";
                dataObject.SetData(format, format);
                dataObject.SetText(format);
                Atlas.BeginDragSnippet(snippetNode.SnippetNode.Snippet);
            }

            return dataObject;
        }

        public void EndDrag()
        {
            Atlas.EndDragSnippet();
        }

        public void CancelDrag()
        {
            Atlas.CancelDragSnippet();
        }

        /// <summary>
        /// Decides each node's IsVisible. A hidden snippet stays in its folder group and in search
        /// results. Null means every snippet is visible.
        /// </summary>
        Predicate<SnippetNode> ShowSnippet { get; set; }

        IAtlasController Atlas { get; set; }
        /// <summary>
        /// Created once, on the first CreateSnippetNode call, and shared by every node. Its change
        /// action reloads the whole library.
        /// </summary>
        SnippetOperationDialogPanes SnippetDialogPanes { get; set; }

        /// <summary>
        /// A lazy iterator: snippet files are loaded while the caller enumerates, not when the
        /// method is called. It applies no type or visibility filter. searchText must not be null,
        /// and an empty string matches every title.
        /// </summary>
        public static IEnumerable<SnippetNode> SearchSnippets(IAtlasController atlas, string searchText)
        {
            foreach (var ws in atlas.Workspaces)
            {
                var snippetFiles = ws.GetSnippets();
                foreach (var snippetFile in snippetFiles)
                {
                    var snippetNode = CreateNode(snippetFile, ws);
                    if (snippetNode != null && snippetNode.Title.ToUpperInvariant().Contains(searchText.ToUpperInvariant()))
                    {
                        yield return snippetNode;
                    }
                }
            }
        }

        /// <summary>
        /// Any failure yields null, so one unreadable file is skipped rather than stopping the
        /// load.
        /// </summary>
        private SnippetNode2 CreateSnippetNode(SnippetFileInfo file, IWorkspace workspace)
        {
            SnippetNode2 result = null;
            try
            {
                if (SnippetDialogPanes == null)
                {
                    // Requires a non-null Callback. Otherwise this line throws, the catch returns
                    // null, and no snippet gets listed.
                    SnippetDialogPanes = new SnippetOperationDialogPanes(Atlas, Callback.ShowPopup)
                    {
                        AreSnippetOperationsEnabled = IsSnippetsManagementEnabled,
                        SnippetsChangedAction = LoadSnippets,
                    };
                }

                var node = CreateNode(file, workspace);
                if (node != null)
                {
                    node.IsVisible = ShowSnippet == null || ShowSnippet(node);
                    result = new CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager.SnippetNode2(
                        Atlas, node, SnippetDialogPanes, this);
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Loads one snippet file and tags it with the directory used for grouping, the file's
        /// last-write time used for search ordering, and the workspace title used to group search
        /// results.
        /// </summary>
        private static SnippetNode CreateNode(SnippetFileInfo file, IWorkspace workspace)
        {
            SnippetNode node = null;
            // This is read outside the try, so an exception here reaches the caller instead of
            // becoming null.
            var fileDate = new FileInfo(file.FileName).LastWriteTime;
            try
            {
                var snippet = workspace.LoadSnippet(file.FileName);
                node = new SnippetNode(file, snippet);
                node.DirectoryName = file.QueryInfo.Directory;
                node.LastWrite = fileDate;
                node.Workspace = workspace.Title;
            }
            catch
            {
                node = null;
            }

            return node;
        }

        /// <summary>
        /// Search results hold nodes from before the change, so the view returns to Normal before
        /// the reload.
        /// </summary>
        public void OnSnippetDeleted()
        {
            this.ViewState = CommonViewState.Normal;
            LoadSnippets();
        }

        /// <summary>
        /// The file name is not used; the whole library is reloaded.
        /// </summary>
        public void OnSnippetDuplicated(string duplicatedFileName)
        {
            this.ViewState = CommonViewState.Normal;
            LoadSnippets();
        }

        public void OnSnippetRenamed()
        {
            this.ViewState = CommonViewState.Normal;
            LoadSnippets();
        }

        private int _activeSearchTabIndex;
        /// <summary>
        /// 0 selects the active-workspace results tab in GetActiveViewSnippetNodes, and any other
        /// value selects the other workspaces.
        /// </summary>
        public int ActiveSearchTabIndex
        {
            get
            {
                return _activeSearchTabIndex;
            }
            set
            {
                Set(() => this.ActiveSearchTabIndex, ref _activeSearchTabIndex, value);
            }
        }
    }
}
