/*
 * Drives the desktop client's main window. It has two view states: a list of every presentation in
 * the selected workspace, and one opened presentation shown as tabs. The constructor wires up the
 * add-ins, the dialog services and an AtlasController. A project opens through LoadProjectModel
 * and then LoadProjectViewModel, which detaches the old project, switches ViewState and rebuilds
 * TabPages through BuildTabPages. Each save here renders a fresh thumbnail before writing.
 * Commands gate on the view state, the current workspace and the designer licence, and node
 * messages from child view models arrive in Handle.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.ManageWorkspaces;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.Controls.MVM.Projects;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Layouts;
using CyriRen.Atlas6.DesktopClient.MVM.AddInImpl;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog.PageManagement;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.PaneContent;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Tabs;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using CommonServiceLocator;
using Unity;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel
{
    public partial class MainViewModel : ViewModelNodeBase
    {
        /// <summary>
        /// Returns a new MainSample on every read. Its string indexer builds a configured instance
        /// for design-time data.
        /// </summary>
        public static MainSample Sample => new MainSample();

        public AddInCore AddInCore { get; private set; }
        public AddInAtlas AddInAtlas { get; private set; }
        public IAddInView AddInView { get; private set; }
        public AddInRibbon AddInRibbon { get; private set; }
        public AtlasController Controller { get; private set; }

        /// <summary>
        /// Container handed to the constructor. It resolves the dialog service, the add-in view and
        /// the main window, and it is passed on to each tab and workspace view model this class
        /// creates.
        /// </summary>
        private ISimpleIoc Ioc { get; set; }

        private string _title;
        /// <summary>
        /// Backing field of LoadedProject. LoadProjectViewModel reads it before replacing it, so it
        /// can unhook the outgoing project.
        /// </summary>
        private ProjectViewModel _loadedProject;
        private IContentContainer _selectedContent;
        private RelayCommand _newProjectCommand;
        private RelayCommand _saveCommand;
        private RelayCommand _loadProjectCommand;
        private WorkspaceViewModel _currentWorkspace;

        /// <summary>
        /// Leaves Ioc, Controller and the add-ins unset. Members that dereference them need the
        /// constructor that takes a container.
        /// </summary>
        public MainViewModel()
        {
        }

        public MainViewModel(ISimpleIoc ioc)
        {
            InitializeMainViewModel(ioc);
        }

        /// <summary>
        /// Order matters here. The add-ins must exist before the controller, which receives them,
        /// and the navigation view models get this instance as their owner.
        /// </summary>
        private void InitializeMainViewModel(ISimpleIoc ioc)
        {
            Ioc = ioc;

            // Installs a dispatcher-backed synchronization context on the constructing thread.
            // Work posted to SynchronizationContext.Current from that thread then runs on the WPF
            // dispatcher.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());

            Title = AtlasVersion.VersionTitle("Desktop Client");
            AddInCore = new AddInCore(Ioc);
            AddInAtlas = new AddInAtlas(Ioc);
            AddInRibbon = new AddInRibbon();
            WorkspacesNavigation = new WorkspacesNavigationViewModel(this);
            ProjectsNavigation = new ProjectsNavigationViewModel(this);

            // In design mode DialogService, AddInView and Controller stay null. Any command that
            // touches them works only at runtime.
            if (!IsInDesignMode)
            {                
                DialogService = Ioc.GetInstance<IDialogService>();
                AddInView = Ioc.GetInstance<IAddInView>();
                // Registers the resilient proxy as the IManagementService implementation before
                // the controller is built. Later resolutions through this container get that
                // proxy.
                ClientService.Container.RegisterType<IManagementService, ManagementResilientProxy>();
                // The last argument is a factory, so the controller obtains the client only when
                // it calls it, not during construction.
                Controller = new AtlasController(
                    AddInCore,
                    AddInAtlas,
                    AddInView,
                    AddInRibbon,
                    new AtlasIO(),
                    () => ClientService.Client(true)
                    );
            }

            IsWorkspaceNavigationEnabled = true;
            IsPresentationsNavigationEnabled = true;
        }

        /// <summary>
        /// Calls ClientService.Client(true) first, so an unreachable endpoint surfaces here, before
        /// the controller starts. Only exceptions thrown synchronously by that call or by
        /// Controller.Initialize are caught. A fault inside the returned task reaches whoever
        /// awaits it.
        /// </summary>
        public Task InitializeAsync()
        {
            try
            {
                ClientService.Client(true);
                return Controller.Initialize(); 
            }
            catch (EndpointNotFoundException ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Client);
                // Logs the failure, then returns a task scheduled on the add-in core's UI
                // scheduler, so the error dialog and the exit run on the UI thread.
                return Task.Factory.StartNew(() =>
                {
                    DialogService.ShowErrorMessageAndExit("Please login using your Atlas Client.");
                }, CancellationToken.None, TaskCreationOptions.AttachedToParent, AddInCore.GetUIScheduler());
            }
        }

        /// <summary>
        /// The left, bottom and right panes have fixed dock sides. ActiveTab, OnAtlasDisabled and
        /// ManageWorkspacesCommand hide them by setting Visible to false.
        /// </summary>
        private PaneViewModel _leftPaneViewModel = new PaneViewModel
        {
            Dock = PaneDock.Left
        };

        private PaneViewModel _bottomPaneViewModel = new PaneViewModel
        {
            Dock = PaneDock.Bottom
        };

        private PaneViewModel _rightPaneViewModel = new PaneViewModel
        {
            Dock = PaneDock.Right
        };

        /// <summary>
        /// Readonly so that bindings keep one instance. RefreshAllProjects clears and refills it
        /// instead of replacing it.
        /// </summary>
        private readonly ObservableCollection<ProjectFileViewModel> _projectFiles = new ObservableCollection<ProjectFileViewModel>();

        public IContentContainer SelectedContent
        {
            get { return _selectedContent; }
            // After the change notification, looks at the content the container displays. If that
            // is text content, its style becomes LastSelectedTextStyle. A null container or
            // non-text content leaves the last style unchanged.
            set
            {
                Set(() => SelectedContent, ref _selectedContent, value);
                var containerContent = value?.DisplayedContent;
                var textContent = containerContent as TextContentViewModel;
                if (textContent != null)
                {
                    LastSelectedTextStyle = textContent.Style;
                }
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification. LoadProjectViewModel resets it to null
        /// when a project is swapped.
        /// </summary>
        public TextStyleViewModel LastSelectedTextStyle { get; set; }

        /// <summary>
        /// The ViewState setter runs first. It clears LoadedProject and points the application New
        /// and Refresh commands at the list, and only then is the list refreshed and the single
        /// list tab built.
        /// </summary>
        public void LoadAllProjects()
        {
            ViewState = ViewState.AllProjects;
            RefreshAllProjects();
            BuildTabPages();
        }

        /// <summary>
        /// Does nothing without a current workspace. Otherwise it loads every presentation listed
        /// by the workspace and skips entries whose load returns null. Projects with no thumbnail
        /// are queued to be rendered and saved back.
        /// </summary>
        private void RefreshAllProjects()
        {
            var workspace = CurrentWorkspace;
            if (workspace != null)
            {
                List<ProjectFileViewModel> files = new List<ProjectFileViewModel>();
                var presentationFileList = workspace.Workspace.GetPresentationFileList().ToList();
                // Keeps each model together with the view model built from it, so the thumbnail
                // pass can save the model and then reload the same list entry.
                var missingThumbnails = new List<Tuple<CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project, ProjectFileViewModel>>();
                foreach (var presentationFileInfo in presentationFileList)
                {
                    var project = Workspace.LoadPresentation(presentationFileInfo.FileName);
                    if (project != null)
                    {
                        var file = new ProjectFileViewModel(project)
                        {
                            FileName = presentationFileInfo.FileName
                        };
                        files.Add(file);
                        if (project.Thumbnail == null)
                        {
                            missingThumbnails.Add(Tuple.Create(project, file));
                        }
                    }
                }

                // A progress dialog opens only when at least one thumbnail is missing. For each
                // queued project it reports progress, renders, saves into the workspace and
                // reloads the entry. With three missing it reports 0/3, 1/3 and 2/3, then closes.
                if (missingThumbnails.Any())
                {
                    var progress = new ProgressViewModel
                    {
                        Label = "Updating presentations"
                    };
                    AddInView.ShowProgressDialog(progress, () =>
                    {
                        for (int i = 0; i < missingThumbnails.Count; i++)
                        {
                            var tuple = missingThumbnails[i];
                            var project = tuple.Item1;
                            var projectViewModel = tuple.Item2;
                            progress.Report(i, missingThumbnails.Count);
                            UpdateProjectThumbnail(project);
                            workspace.Workspace.SavePresentation(project);
                            projectViewModel.Load(project);
                        }
                        progress.Close();
                    });
                }

                // Rebuilt from the local list, so a reload never shows duplicates from an earlier
                // refresh.
                ProjectFiles.Clear();
                foreach (var file in files)
                {
                    ProjectFiles.Add(file);
                }

                // Takes the ten most recently modified files, newest first. With 25 files only the
                // ten newest appear; with 4 files all four appear.
                ProjectsNavigation.LastModifiedProjects = new ObservableCollection<ProjectFileViewModel>(ProjectFiles.OrderByDescending(project => project.DateModified).Take(10));
            }
        }

        public ObservableCollection<ProjectFileViewModel> ProjectFiles => _projectFiles;

        /// <summary>
        /// Loads the file by name and delegates to ImportProjectModel. It returns false when the
        /// load yields null or no workspace is selected.
        /// </summary>
        public bool ImportProjectFile(string fileName, bool isVerifyConnection = false)
        {
            var project = Workspace.LoadPresentation(fileName);
            return ImportProjectModel(project, isVerifyConnection);
        }

        /// <summary>
        /// Saves the project into the current workspace and opens it. When asked, its reports,
        /// uploads and batch tasks are first checked against the user's data sources, and the fix
        /// dialog shows only for connections that match none. False when there is no project or
        /// no workspace to hold it.
        /// </summary>
        private bool ImportProjectModel(CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project project, bool isVerifyConnection)
        {
            if (project == null || CurrentWorkspace == null)
            {
                return false;
            }
            if (isVerifyConnection)
            {
                // The empty IQuery array seeds the chain, so the three dictionaries of different
                // value types join into one IQuery sequence. That sequence holds the page queries,
                // the upload queries and the batch tasks.
                var queries = new IQuery[0].Concat(project.ContentIdToPresentationQueryDict.Values).Concat(project.UploadQueries.Values).Concat(project.BatchTasks.Values).ToArray();
                // The callback runs only when some connection needs attention, and it opens the
                // data-source dialog through ShowVerifyConnectionDialog.
                new VerifyConnectionViewModel(Controller).VerifyConnections(new VerifyConnectionParameter(queries).OnNeedToFixConnection(ShowVerifyConnectionDialog));
            }
            // Saved into the workspace, with a new thumbnail, before it is opened, so the
            // workspace holds a copy even if loading changes the view model.
            SaveProjectWorkspace(CurrentWorkspace.Workspace, project);
            LoadProjectModel(project);
            return true;
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(() => IsBusy, ref _isBusy, value); }
        }

        /// <summary>
        /// Wraps the model in a new ProjectViewModel. The view model is read-only unless the
        /// controller's state allows interacting with contents.
        /// </summary>
        private void LoadProjectModel(CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project project)
        {
            var projectViewModel = new ProjectViewModel(project);
            var canInteractWithContents = Controller.State.CanInteractWithContents;
            projectViewModel.SetIsReadOnly(!canInteractWithContents);

            LoadProjectViewModel(projectViewModel);
        }

        private DesktopClientStartOptions _startupOptions;

        public DesktopClientStartOptions StartupOptions
        {
            // Creates standalone options lazily, so the getter never returns null. Assigning null
            // makes the next read create a fresh standalone set.
            get { return _startupOptions ?? (_startupOptions = DesktopClientStartOptions.CreateStandalone()); }
            set
            {
                _startupOptions = value;
                RaisePropertyChanged(() => StartupOptions);
            }
        }

        /// <summary>
        /// Stores the options first, because BuildTabPages reads StartupOptions while the project
        /// loads. A page index applies only when it is zero or more, and SetActivePage also checks
        /// the upper bound. Errors are shown to the user, not rethrown.
        /// </summary>
        public void Start(DesktopClientStartOptions startOptions)
        {
            try
            {
                StartupOptions = startOptions;
                if (startOptions.Project != null)
                {
                    LoadProjectModel(startOptions.Project);
                    if (startOptions.ActivePageIndex >= 0)
                    {
                        SetActivePage(startOptions.ActivePageIndex);
                    }

                    // The controller refresh runs only when a project was supplied.
                    Controller.OnRefresh();
                }
            }
            catch (Exception ex)
            {
                AddInView.ShowErrorMessage("Failed to start the Desktop Client", ex);
            }
        }

        /// <summary>
        /// Swaps the loaded project in a fixed order. The old project is unlinked and its page
        /// events unhooked before anything changes, so teardown cannot trigger tab rebuilds.
        /// Selection and panes are cleared, the new project is installed, and the old one is
        /// cleaned up only after the swap.
        /// </summary>
        private void LoadProjectViewModel(ProjectViewModel projectViewModel)
        {             
            var newProject = projectViewModel;
            var loadedProject = _loadedProject;
            // Captured before the LoadedProject setter replaces ActiveProject, so the outgoing
            // document's panes can still be closed.
            var projectDocment = ActiveProject;
            if (loadedProject != null)
            {
                NodeHelper.UnlinkLogicalParent(loadedProject);
                loadedProject.Pages.CollectionChanged -= OnPageCollectionChanged;
            }
            
            // Both the selection and the remembered text style belong to the outgoing project, so
            // they are reset before the new one appears.
            LastSelectedTextStyle = null;
            SelectedContent = null;
            if (projectDocment != null)
            {
                projectDocment.ClosePanes();
            }

            // The setter also builds a new ProjectDocument for the incoming project.
            LoadedProject = newProject;
            
            if (loadedProject != null)
            {
                loadedProject.Cleanup();
            }
            if (newProject != null)
            {
                // From here on, adding or removing pages in the new project rebuilds the tabs
                // through OnPageCollectionChanged.
                newProject.Pages.CollectionChanged += OnPageCollectionChanged;
                // Only saved queries whose presentation is a CachePresentation get their schema
                // run. A failure is logged for that query and does not stop the others or the
                // load.
                foreach (var query in newProject.DocumentQueryManager.GetSavedQueries().Where(query => query.Presentation is CachePresentation))
                {
                    try
                    {
                        Controller.RunCacheSchemaOnly(query);
                    }
                    catch (Exception ex)
                    {
                        //this is best effort
                        AtlasEventLog.Write(string.Format("Failed to initialize cache '{0}' on document open", query.ContentControlTitle), ex, EventLogEntryType.Error);
                    }
                }

                if (AddInCore != null)
                {
                    AddInCore.RaiseDocumentOpened();
                }

                // The page style inspector is rebuilt for each opened project, with the controller
                // and the new view model.
                ActiveProjectInspector = new PageStyleInspectorViewModel(Controller, newProject);

                // Links the project under this node, so messages raised by its children reach
                // Handle.
                NodeHelper.LinkLogicalParent(newProject, this);
            }

            // Assigning the same instance raises no property change, but the setter's second
            // statement still runs and builds a new ProjectDocument.
            LoadedProject = projectViewModel;

            // The ViewState setter reads LoadedProject.NewPageCommand, so LoadedProject must
            // already be set here. BuildTabPages then creates the page tabs.
            ViewState = ViewState.LoadedProject;
            BuildTabPages();
        }

        /// <summary>
        /// A null file makes LoadProjectFile return null, and then nothing happens. Any exception
        /// is shown together with the file's name.
        /// </summary>
        private void LoadProjectFileViewModel(ProjectFileViewModel file)
        {
            try
            {
                var project = LoadProjectFile(file);
                if (project != null)
                {
                    LoadProjectModel(project);
                   
                }

            }
            catch (Exception ex)
            {
                AddInView.ShowErrorMessage(string.Format("Failed to load project file: '{0}'", file.FileName), ex);
            }
        }

        /// <summary>
        /// Resolved in the constructor at runtime. It stays null in design mode.
        /// </summary>
        private IDialogService DialogService { get; set; }
        public WorkspacesNavigationViewModel WorkspacesNavigation { get; set; }
        public ProjectsNavigationViewModel ProjectsNavigation { get; set; }

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        public PaneViewModel LeftPaneViewModel
        {
            get { return _leftPaneViewModel; }
            set { Set(() => LeftPaneViewModel, ref _leftPaneViewModel, value); }
        }

        public PaneViewModel RightPaneViewModel
        {
            get { return _rightPaneViewModel; }
            set { Set(() => RightPaneViewModel, ref _rightPaneViewModel, value); }
        }

        public PaneViewModel BottomPaneViewModel
        {
            get { return _bottomPaneViewModel; }
            set { Set(() => BottomPaneViewModel, ref _bottomPaneViewModel, value); }
        }

        public ProjectDocument ActiveProject { get; set; }

        public PageStyleInspectorViewModel ActiveProjectInspector { get; set; }

       

        /// <summary>
        /// Rebuilds ActiveProject after every assignment, even when the value is unchanged.
        /// Assigning null clears it.
        /// </summary>
        public ProjectViewModel LoadedProject
        {
            get { return _loadedProject; }
            set
            {
                Set(() => LoadedProject, ref _loadedProject, value);
                ActiveProject = value == null ? null : new ProjectDocument(value, this);
            }
        }

        /// <summary>
        /// Any add, remove or move on the loaded project's pages rebuilds every tab.
        /// </summary>
        private void OnPageCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildTabPages();
        }

        /// <summary>
        /// Created once and cached. Enabled only with a workspace selected and a designer licence,
        /// because the dialog creates the project inside that workspace.
        /// </summary>
        public RelayCommand NewProjectCommand => _newProjectCommand ??
            (_newProjectCommand = new RelayCommand(
            () =>
            {
                DialogService.ShowNewProjectDialog(CurrentWorkspace.Workspace);
            },
            () =>
            {
                return CurrentWorkspace != null && IsDesigner;
            }));

        /// <summary>
        /// A new command instance on every read. CanExecute allows it only on the list view with a
        /// selected file, which is what makes the cast of ActiveTab hold. The selected file is
        /// reloaded from disk and offered through a Save As dialog titled Duplicate.
        /// </summary>
        public RelayCommand DuplicateProjectCommand => new RelayCommand(
            () =>
            {
                try
                {
                    var projectFile = ((AllProjectsViewModel)ActiveTab).SelectedItem;
                    var project = LoadProjectFile(projectFile);
                    if (project != null)
                    {
                        ShowPresentationSaveAs(project, "Duplicate");
                    }
                }
                catch (Exception ex)
                {
                    DialogService.ShowErrorMessage("Unexpected exception while trying to save presentation", ex);
                }

            },
            () => CurrentWorkspace != null && ViewState == ViewState.AllProjects && ActiveTab is AllProjectsViewModel && ((AllProjectsViewModel)ActiveTab).SelectedItem != null && IsDesigner);

        /// <summary>
        /// Returns null for a null entry. Otherwise it reloads the model from the entry's file
        /// name, so the caller gets the saved state, not the list's view model.
        /// </summary>
        private static CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project LoadProjectFile(ProjectFileViewModel projectFile)
        {
            CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project project = null;
            if (projectFile != null)
            {
                project = Workspace.LoadPresentation(projectFile.FileName);
            }
            return project;
        }

        /// <summary>
        /// Does nothing without a workspace. After a save, the callback refreshes the list only
        /// when the list view is showing. Saving goes through SaveProjectWorkspace, so the
        /// thumbnail is rendered first.
        /// </summary>
        private void ShowPresentationSaveAs(CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project project, string title)
        {
            if (CurrentWorkspace != null)
            {
                var projectSaveAsViewModel = new ProjectSaveAsViewModel(title, Controller, CurrentWorkspace.Workspace, project, () =>
                {
                    if (ViewState == ViewState.AllProjects)
                    {
                        LoadAllProjects();
                    }
                },
                SaveProjectWorkspace
                );
                DialogService.ShowSaveAsDialog(projectSaveAsViewModel);
            }
        }


        /// <summary>
        /// Builds the model from the open view model, so unsaved edits are included in the copy.
        /// </summary>
        public RelayCommand SaveAsCommand => new RelayCommand(
            () =>
            {
                try
                {
                    var project = LoadedProject.BuildModel();
                    ShowPresentationSaveAs(project, "Save As");
                }
                catch (Exception ex)
                {
                    DialogService.ShowErrorMessage("Failed to save presentation", ex);
                }
            },
            () =>
            {
                return CurrentWorkspace != null && ViewState == ViewState.LoadedProject && LoadedProject != null && IsDesigner;
            });

        /// <summary>
        /// Cached. Execute dereferences CurrentWorkspace and LoadedProject without checking them;
        /// CanExecute is where those, the view state and the licence are checked.
        /// </summary>
        public RelayCommand SaveCommand => _saveCommand ??
            (_saveCommand = new RelayCommand(
            () =>
            {
                SaveProjectWorkspace(this.CurrentWorkspace.Workspace, this.LoadedProject.BuildModel());
                
            },
            () =>
            {
                return CurrentWorkspace != null && ViewState == ViewState.LoadedProject && LoadedProject != null && IsDesigner;
            }));

        /// <summary>
        /// The source depends on the view state: the open project's current model, or the list's
        /// selected file reloaded from disk. Nothing is exported when neither yields a project.
        /// </summary>
        public RelayCommand ExportProjectCommand => new RelayCommand(
            () =>
            {
                try
                {
                    CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project project = null;
                    if (ViewState == ViewState.LoadedProject)
                    {
                        project = LoadedProject.BuildModel();
                    }
                    else if (ViewState == ViewState.AllProjects)
                    {
                        // In the list state BuildTabPages puts exactly one AllProjectsViewModel in
                        // TabPages, so casting each tab succeeds.
                        var allProjectsViewModel = TabPages.Select(tab => (AllProjectsViewModel)tab).FirstOrDefault();
                        if (allProjectsViewModel != null && allProjectsViewModel.SelectedItem != null)
                        {
                            project = LoadProjectFile(allProjectsViewModel.SelectedItem);
                        }
                    }
                    if (project != null)
                    {
                        ExportProject(project);
                    }
                }
                catch (Exception ex)
                {
                    // Export errors go through the controller's error display instead of
                    // DialogService.
                    Controller.ShowErrorMessage("Unexpected exception while exporting presentation", ex);
                }
            },
            () =>
            {
                if (ViewState == ViewState.LoadedProject)
                {
                    return LoadedProject != null;
                }
                if (ViewState == ViewState.AllProjects)
                {
                    var allProjectsViewModel = TabPages.Select(tab => (AllProjectsViewModel)tab).FirstOrDefault();
                    if (allProjectsViewModel != null)
                    {
                        return allProjectsViewModel.SelectedItem != null;
                    }
                }
                return false;
            });

        /// <summary>
        /// Cached. Canceling the file dialog or having no workspace imports nothing.
        /// </summary>
        public RelayCommand ImportProjectCommand => _loadProjectCommand ??
            (_loadProjectCommand = new RelayCommand(
            () =>
            {
                try
                {
                    var fileName = DialogService.ShowOpenFileDialog();
                    if (!String.IsNullOrEmpty(fileName) && CurrentWorkspace != null)
                    {
                        var project = Workspace.LoadPresentation(fileName);
                        var promptOverwrite = false;

                        // promptOverwrite ends up true only when the name already exists and the
                        // user answers No, and then the import is skipped. With Yes, or with no
                        // clash, the project is imported with connection verification.
                        if (CurrentWorkspace.Workspace.IsProjectFileExists(project.Name))
                        {
                            promptOverwrite = Controller.View.ShowMessage(string.Format(
                                    "Presentation '{0}' already exist in workspace '{1}'. Overwrite?",
                                    project.Name, CurrentWorkspace.Workspace.Title), 
                                    "Overwrite Presentation", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No;
                        }

                        if (!promptOverwrite)
                        {
                            ImportProjectModel(project, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Controller.View.ShowErrorMessage("Failed to import presentation", ex);
                }
             
            },
            () => CurrentWorkspace != null));
        

        /// <summary>
        /// The IsActive flags flip only when Set reports a change: the previous workspace is
        /// deactivated and the new one activated. Controller.CurrentWorkspace is assigned on every
        /// call, and null clears it.
        /// </summary>
        public WorkspaceViewModel CurrentWorkspace
        {
            get { return _currentWorkspace; }
            set
            {
                var oldWorkspace = _currentWorkspace;
                var result = Set(() => CurrentWorkspace, ref _currentWorkspace, value);
                if (result)
                {
                    if (oldWorkspace != null && oldWorkspace != value)
                    {
                        oldWorkspace.IsActive = false;
                    }

                    if (value != null)
                    {
                        value.IsActive = true;
                    }
                }

                Controller.CurrentWorkspace = value == null ? null : value.Workspace;
            }
        }

        /// <summary>
        /// Saves only when SaveCommand allows it, for example with a designer licence and an open
        /// project, then returns to the list. The wait cursor covers both steps.
        /// </summary>
        public RelayCommand BackToAllProjectsCommand => new RelayCommand(
            () =>
            {
                using (new WaitCursor(this))
                {
                    if (SaveCommand.CanExecute(null))
                    {
                        SaveCommand.Execute(null);
                    }
                    LoadAllProjects();
                }
            });

        /// <summary>
        /// Returns to the list without saving. The ViewState setter clears LoadedProject, so
        /// unsaved edits in the view model are no longer reachable.
        /// </summary>
        public RelayCommand CloseAndDiscardChangeCommand => new RelayCommand(
                    () =>
                    {
                        using (new WaitCursor(this))
                        {
                            LoadAllProjects();
                        }
                    });

        public RelayCommand ExitCommand => new RelayCommand(
            () =>
            {
                Ioc.GetInstance<IMainWindow>().CloseWindow();
            });

        private bool _isShowCanvasGrid;

        public bool IsShowCanvasGrid
        {
            get { return _isShowCanvasGrid; }
            set
            {
                Set(() => IsShowCanvasGrid, ref _isShowCanvasGrid, value);
            }
        }

        private bool _isCanvasSnappingEnabled;

        public bool IsCanvasSnappingEnabled
        {
            get { return _isCanvasSnappingEnabled; }
            set
            {
                Set(() => IsCanvasSnappingEnabled, ref _isCanvasSnappingEnabled, value);
            }
        }

        private bool _isCanvasRulerEnabled;

        public bool IsCanvasRulerEnabled
        {
            get { return _isCanvasRulerEnabled; }
            set
            {
                Set(() => IsCanvasRulerEnabled, ref _isCanvasRulerEnabled, value);
            }
        }

        /// <summary>
        /// Runs under a busy cursor. A page tab makes its page the loaded project's active page,
        /// which assumes a project is loaded. Any other tab, or null, hides all three panes.
        /// </summary>
        private TabViewModel _activeTab;

        public TabViewModel ActiveTab
        {
            get { return _activeTab; }
            set
            {
                using (new BusyCursor())
                {
                    Set(() => ActiveTab, ref _activeTab, value);
                    var pageTab = value as PageTabViewModel;
                    if (pageTab != null)
                    {
                        LoadedProject.ActivePage = pageTab.Page;
                    }
                    else
                    {
                        LeftPaneViewModel.Visible = false;
                        RightPaneViewModel.Visible = false;
                        BottomPaneViewModel.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Supports SuspendEvents and ResumeEvents, which BuildTabPages uses around its replace.
        /// </summary>
        private readonly ObservableCollection2<TabViewModel> _tabPages = new ObservableCollection2<TabViewModel>();

        public ObservableCollection2<TabViewModel> TabPages => _tabPages;

        /// <summary>
        /// Builds the new tab set before touching the collection, then swaps it between
        /// SuspendEvents and ResumeEvents and activates the first tab. Example: a loaded project
        /// with the thumbnails option and three visible pages gets four tabs, and the thumbnails
        /// tab becomes active.
        /// </summary>
        public void BuildTabPages()
        {
            List<TabViewModel> tabs = new List<TabViewModel>();
            TabPages.SuspendEvents();
            switch (ViewState)
            {
                case ViewState.AllProjects:
                    {
                        tabs.Add(new AllProjectsViewModel(Ioc));
                        break;
                    }
                case ViewState.LoadedProject:
                    {
                        if (StartupOptions.IsShowPageThumbnailsTab)
                        {
                            tabs.Add(new LoadedProjectViewModel(Ioc, LoadedProject));
                        }
                        // Only visible pages get tabs. OnChangePageTitle is the rename callback
                        // each tab receives.
                        tabs.AddRange(LoadedProject.VisiblePages.Select(page => new PageTabViewModel(Ioc, page, OnChangePageTitle)));
                        break;
                    }
                default:
                    // Any view state other than the two handled above throws.
                    throw new ArgumentOutOfRangeException();
            }
            TabPages.Clear();
            TabPages.AddRange(tabs);
            TabPages.ResumeEvents();
            ActiveTab = TabPages.FirstOrDefault();
        }

        /// <summary>
        /// A new command on every read. The file comes from the command parameter, usually the
        /// clicked list entry.
        /// </summary>
        public RelayCommand<ProjectFileViewModel> LoadProjectViewModelCommand
        {
            get
            {
                return new RelayCommand<ProjectFileViewModel>(
                    (file) =>
                    {
                        LoadProjectFileViewModel(file);
                    });
            }
        }

        
        private void OnChangePageTitle(PageViewModel page, string title)
        {
            page.Title = title;
        }
        private ViewState _viewState;

        /// <summary>
        /// The side effects run even when the value is unchanged. AllProjects clears LoadedProject
        /// and routes New and Refresh to the list. Any other value takes the loaded-project branch,
        /// which dereferences LoadedProject, so a project must be loaded before switching.
        /// </summary>
        public ViewState ViewState
        {
            get { return _viewState; }
            set
            {
                Set(() => ViewState, ref _viewState, value);
                if (value == ViewState.AllProjects)
                {
                    LoadedProject = null;
                    ApplicationNewCommand = NewProjectCommand;
                    ApplicationRefreshCommand = RefreshAllProjectsCommand;
                }
                else// ViewState == ViewState.LoadedProject
                {
                    ApplicationNewCommand = LoadedProject.NewPageCommand;
                    ApplicationRefreshCommand = null;
                }
            }
        }

        /// <summary>
        /// Private. It reaches the UI only through ApplicationRefreshCommand, which the list state
        /// assigns.
        /// </summary>
        private RelayCommand RefreshAllProjectsCommand => new RelayCommand(() =>
        {
            LoadAllProjects();
        },
       () =>
       {
           return CurrentWorkspace != null;
       });

        /// <summary>
        /// A page with no tab is added to the given project's visible pages, then the tabs are
        /// rebuilt. BuildTabPages reads LoadedProject's visible pages, so the tab appears only when
        /// projectViewModel is the loaded project.
        /// </summary>
        public void NavigateToPage(ProjectViewModel projectViewModel, PageViewModel pageViewModel)
        {
            if (FindPageTab(pageViewModel) == null)
            {
                projectViewModel.VisiblePages.Add(pageViewModel);
                BuildTabPages();

            }
            ActiveTab = FindPageTab(pageViewModel);
        }

        /// <summary>
        /// Matches tabs by the page's Equals and returns null when no tab shows the page.
        /// </summary>
        private PageTabViewModel FindPageTab(PageViewModel pageViewModel)
        {
            return TabPages.OfType<PageTabViewModel>().FirstOrDefault(tab => tab.Page.Equals(pageViewModel));
        }

        /// <summary>
        /// Result is set before the window closes, so the code that opened the window can read it
        /// afterwards.
        /// </summary>
        public RelayCommand ApplyCommand => new RelayCommand(() =>
        {
            Result = ProjectDialogResult.Ok;
            Ioc.GetInstance<IMainWindow>().CloseWindow();
        });

        public RelayCommand CancelCommand => new RelayCommand(() =>
        {
            Result = ProjectDialogResult.Cancel;
            Ioc.GetInstance<IMainWindow>().CloseWindow();
        });

        /// <summary>
        /// Saves first only when the startup options request saving on close and a save is
        /// possible. It then returns to the list through BackToAllProjectsCommand, which checks its
        /// own CanExecute.
        /// </summary>
        public RelayCommand CloseProjectCommand => new RelayCommand(
            () =>
            {
                if (StartupOptions != null && StartupOptions.IsSavePresentationOnClose && SaveCommand.CanExecute(null))
                {
                    SaveCommand.Execute(null);
                }

                if (BackToAllProjectsCommand.CanExecute(null))
                {
                    BackToAllProjectsCommand.Execute(null);
                }
            },
            () => ViewState == ViewState.LoadedProject && LoadedProject != null && IsDesigner);

        /// <summary>
        /// Goes through CloseAndDiscardChangeCommand, so the list reloads without a save.
        /// </summary>
        public RelayCommand DiscardChangesCommand => new RelayCommand(
            () =>
            {
                if (CloseAndDiscardChangeCommand.CanExecute(null))
                {
                    CloseAndDiscardChangeCommand.Execute(null);
                }
            },
            () =>
            {
                return ViewState == ViewState.LoadedProject && LoadedProject != null && IsDesigner;
            });
        
        /// <summary>
        /// The dialog calls CreateNewVersion with the entered description.
        /// </summary>
        public RelayCommand CreateNewVersionCommand => new RelayCommand(
            () =>
            {
                DialogService.ShowNewProjectVersionDialog(CreateNewVersion);
            },
            () =>
            {
                return ViewState == ViewState.LoadedProject && LoadedProject != null && IsDesigner;
            });

        /// <summary>
        /// Saves, then snapshots the current model as a version. The clone's own version list is
        /// cleared, so a snapshot never carries earlier snapshots. The snapshot is appended to the
        /// live model's list with a UTC timestamp, then saved again.
        /// </summary>
        private void CreateNewVersion(NewProjectVersionViewModel newProjectVersionViewModel)
        {
            if (SaveCommand.CanExecute(null))
            {
                SaveCommand.Execute(null);
            }

            var resultModel = LoadedProject.BuildModel();
            var projectVersionModel = resultModel.Clone<CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project>();

            if (projectVersionModel.ProjectVersions != null)
            {                                
                projectVersionModel.ProjectVersions.Clear();
            }

            // Older models may have no version list, so one is created before the append.
            if (resultModel.ProjectVersions == null)
            {
                resultModel.ProjectVersions = new List<ProjectVersion>();
            }

            resultModel.ProjectVersions.Add(new ProjectVersion
            {
                Project = projectVersionModel,
                CreatedDateTime = DateTime.UtcNow,
                Description = newProjectVersionViewModel.Description
            });

            if (SaveCommand.CanExecute(null))
            {
                SaveCommand.Execute(null);
            }
        }

        /// <summary>
        /// The chosen version's project is cloned and given the current version history, so
        /// reverting keeps every version. The open project is closed, which may save it, then the
        /// clone is loaded and saved.
        /// </summary>
        public RelayCommand RevertToVersionCommand => new RelayCommand(
            () =>
            {
                DialogService.ShowRevertToVersionDialog(LoadedProject.BuildModel().ProjectVersions, (projectVersion) =>
                {
                    var projectVersionClone = projectVersion.Project.Clone();
                    projectVersionClone.ProjectVersions = LoadedProject.BuildModel().ProjectVersions;

                    if (CloseProjectCommand.CanExecute(null))
                    {
                        CloseProjectCommand.Execute(null);
                    }

                    LoadProjectModel(projectVersionClone);

                    if (SaveCommand.CanExecute(null))
                    {
                        SaveCommand.Execute(null);
                    }
                });
            },
            () =>
            {
                return ViewState == ViewState.LoadedProject && LoadedProject != null && IsDesigner;
            });

        /// <summary>
        /// The delete callback removes the chosen versions from the model's list and saves. The
        /// export callback writes a version's stored project to a file through ExportProject.
        /// </summary>
        public RelayCommand ManageVersionsCommand => new RelayCommand(
            () =>
            {
                DialogService.ShowManageVersionsDialog(LoadedProject.BuildModel().ProjectVersions, (projectVersionList) => { LoadedProject.BuildModel().ProjectVersions.RemoveRange(projectVersionList); SaveCommand.Execute(null); },
                    (projectVersion) => 
                    {
                        var project = projectVersion.Project;
                        ExportProject(project);
                    });
            },
            () =>
            {
                return ViewState == ViewState.LoadedProject && LoadedProject != null && IsDesigner;
            });

        /// <summary>
        /// Does nothing for a null project or a canceled dialog. The project is renamed after the
        /// chosen file, and only the folder is passed on. Choosing Q3.atlas6proj in folder Out sets
        /// Name to Q3 and saves into Out.
        /// </summary>
        private void ExportProject(CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project project)
        {
            if (project != null)
            {
                var newFile = AddInView.ShowSaveDialog("Save File As", "Atlas 6 Projects (*.atlas6proj)|*.atlas6proj");
                if (newFile != null)
                {
                    project.Name = Path.GetFileNameWithoutExtension(newFile.Name);
                    var fileName = newFile.DirectoryName;
                    SaveProjectFile(project, fileName);
                }
            }
        }

        /// <summary>
        /// Saves and refreshes the list first, so the wizard sees current files. The active page's
        /// position among the view model's pages indexes the built model's pages, which relies on
        /// both keeping the same order; the third page gives index 2.
        /// </summary>
        public RelayCommand CopyToCommand => new RelayCommand(
            () =>
            {
                try
                {
                    SaveCommand.Execute(null);
                    RefreshAllProjects();

                    var index = LoadedProject.Pages.IndexOf(LoadedProject.ActivePage);
                    var projectFile = LoadedProject.BuildModel();
                    var page = projectFile.Pages[index];
                    // When the wizard finishes, OnCopyPagesCompleted selects the target workspace
                    // and opens the resulting project.
                    DialogService.ShowCopyPageDialog(new CopyPageWizardViewModel(Controller, AddInCore, CurrentWorkspace.Workspace, projectFile, page, OnCopyPagesCompleted, Ioc, SaveProjectWorkspace));
                }
                catch (Exception ex)
                {
                    DialogService.ShowErrorMessage("Error while copying presentation page", ex);
                }
            },
            () => CurrentWorkspace != null && ViewState == ViewState.LoadedProject && LoadedProject != null && ActiveTab is PageTabViewModel && IsDesigner);

        /// <summary>
        /// Selects the target workspace in the navigation, then opens the project it received.
        /// </summary>
        private void OnCopyPagesCompleted(IWorkspace workspace, CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project project)
        {
            WorkspacesNavigation.SetSelectedWorkspace(workspace);
            LoadProjectModel(project);
        }

        /// <summary>
        /// The wizard gets both save delegates, one for saving into a workspace and one for saving
        /// to a file, and each renders thumbnails.
        /// </summary>
        public RelayCommand ExportPagesCommand => new RelayCommand(
            () =>
            {
                try
                {
                    SaveCommand.Execute(null);

                    var project = LoadedProject.BuildModel();
                    DialogService.ShowExportPagesDialog(new ExportPagesViewModel(Controller, AddInView, project, SaveProjectWorkspace, SaveProjectFile));
                }
                catch (Exception ex)
                {
                    DialogService.ShowErrorMessage("Error while exporting pages", ex);
                }
            },
            () => ViewState == ViewState.LoadedProject && LoadedProject != null && IsDesigner);

        /// <summary>
        /// The selected entry's Title is the name passed to DeletePresentation. Deletion happens
        /// only after a Yes, and then the list reloads.
        /// </summary>
        public RelayCommand DeleteProjectCommand => new RelayCommand(
            () =>
            {
                var projectTitle = TabPages.Select((tab) => (AllProjectsViewModel)tab).First().SelectedItem.Title;
                var result = AddInView.ShowMessage(string.Format("Are you sure you want to delete {0}?", projectTitle), "Confirm delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    CurrentWorkspace.Workspace.DeletePresentation(projectTitle);
                    LoadAllProjects();
                }
            },
            () =>
            {
                // Enabled only on the list view with an AllProjectsViewModel tab whose selection
                // is set, and only for designers.
                if (CurrentWorkspace != null && ViewState == ViewState.AllProjects)
                {
                    if (TabPages.Any(tab => tab is AllProjectsViewModel) && TabPages.Select(tab => (AllProjectsViewModel)tab).First().SelectedItem != null)
                    {
                        return IsDesigner;
                    }
                }
                return false;
            });

        /// <summary>
        /// Reloads the selected presentation and works out the old file title, so the old entry can
        /// be removed after the rename.
        /// </summary>
        public RelayCommand RenameProjectCommand => new RelayCommand(
            () =>
            {
                try
                {
                    var projectFileViewModel = TabPages.Select((tab) => (AllProjectsViewModel)tab).First().SelectedItem;
                    var selectedProject = LoadProjectFile(projectFileViewModel);
                    if (selectedProject != null)
                    {
						string oldProjectFileTitle;
                        var projectFileName = projectFileViewModel.FileName;
                        // Prefers the file's base name, since that names the stored entry, and
                        // falls back to the project's name when the file name is empty.
                        if (!string.IsNullOrEmpty(projectFileName))
                        {
                            oldProjectFileTitle = Path.GetFileNameWithoutExtension(projectFileName);
                        }
						else
						{	
	                        oldProjectFileTitle = selectedProject.Name;
						}
                        // The rename callback saves under the new name before deleting the old
                        // entry, so a failed save leaves the original in place. The list reloads
                        // after the dialog call returns.
                        DialogService.ShowRenameDialog(new RenameProjectViewModel(selectedProject, (fileName) =>
                        {
                            selectedProject.Name = fileName;
                            var wrkspc = CurrentWorkspace.Workspace;
                            SaveProjectWorkspace(wrkspc, selectedProject);
                            wrkspc.DeletePresentation(oldProjectFileTitle);
                        }));
                        LoadAllProjects();
                    }
                }
                catch (Exception ex)
                {
                    DialogService.ShowErrorMessage("Unexpected exception while renaming a presentation", ex);
                }
            },
            () =>
            {
                if (CurrentWorkspace != null && ViewState == ViewState.AllProjects)
                {
                    if (TabPages.Any(tab => tab is AllProjectsViewModel) && TabPages.Select(tab => (AllProjectsViewModel)tab).First().SelectedItem != null)
                    {
                        return IsDesigner;
                    }
                }
                return false;
            });

        /// <summary>
        /// Saves the open project, loads the chosen file and builds the current model. The import
        /// wizard opens only when the source project's type maps to the current project's type
        /// through SwitchTargetProjectTypes; otherwise an error is shown.
        /// </summary>
        public RelayCommand ImportPagesCommand => new RelayCommand(
            () =>
            {
                var fileToImport = AddInView.ShowOpenDialog("Import Presentation", "Atlas 6 Projects (*.atlas6proj)|*.atlas6proj");
                if (fileToImport != null)
                {
                    try
                    {
                        SaveCommand.Execute(null);

                        var projectToImport = Workspace.LoadPresentation(fileToImport.FullName);
                        var currentProject = LoadedProject.BuildModel();
                        if (ProjectDefaultConstants.SwitchTargetProjectTypes(projectToImport.ProjectType).Contains(currentProject.ProjectType))
                        {
                            DialogService.ShowImportPagesDialog(new ImportPagesViewModel(Controller, AddInCore, projectToImport, CurrentWorkspace.Workspace, currentProject,
                                OnCopyPagesCompleted, SaveProjectWorkspace));
                        }
                        else
                        {
                            DialogService.ShowErrorMessage("Import failed because the project type is incompatible.", null);
                        }
                    }
                    catch(Exception ex)
                    {
                        DialogService.ShowErrorMessage("Failed to load file.", ex);
                    }
                }
            },
            () =>
            {
                return LoadedProject != null && CurrentWorkspace != null && ViewState == ViewState.LoadedProject && IsDesigner;
            });

       /// <summary>
       /// Saves, then takes the page's position in its own project and uses that index on the
       /// freshly built model. This relies on matching page order. Completion goes through
       /// OnCopyPagesCompleted.
       /// </summary>
       public RelayCommand<PageViewModel> DuplicatePageCommand => new RelayCommand<PageViewModel>(
            (pageToDuplicate) =>
            {
                try
                {
                    SaveCommand.Execute(null);

                    var index = pageToDuplicate.Project.Pages.IndexOf(pageToDuplicate);
                    var projectFile = LoadedProject.BuildModel();
                    var page = projectFile.Pages[index];
                    DialogService.ShowDuplicatePageDialog(new DuplicatePageViewModel(Controller, CurrentWorkspace.Workspace, projectFile, page, OnCopyPagesCompleted, SaveProjectWorkspace));
                }
                catch (Exception ex)
                {
                    DialogService.ShowErrorMessage("Error while duplicating pages", ex);
                }
            },
            pageToDuplicate =>
            {
                // Allowed with a workspace and an open project when a page tab is showing or a
                // page is passed, and only for designers.
                if (CurrentWorkspace != null && ViewState == ViewState.LoadedProject && LoadedProject != null)
                {
                    if (ActiveTab is PageTabViewModel || pageToDuplicate != null)
                    {
                        return IsDesigner;
                    }
                }
                return false;
            });

        /// <summary>
        /// An open project is built into a model and saved before the dialog opens. On the list
        /// view, the selected file is reloaded from disk. The dialog receives the controller's
        /// client and a file-save delegate.
        /// </summary>
        public RelayCommand PublishCommand => new RelayCommand(
            () =>
            {
                try
                {
                    CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project project = null;

                    if (ViewState == ViewState.LoadedProject)
                    {
                        project = LoadedProject.BuildModel();

                        SaveCommand.Execute(null);
                    }
                    else
                    {
                        var projectFileViewModel = ((AllProjectsViewModel)ActiveTab).SelectedItem;
                        if (projectFileViewModel != null)
                        {
                            project = LoadProjectFile(projectFileViewModel);
                        }
                    }

                    if (project != null)
                    {
                        DialogService.ShowPublishDialog(new PublishProjectViewModel(project, Controller.Client, AddInView, SaveProjectFile));
                    }
                }
                catch (Exception ex)
                {
                    DialogService.ShowErrorMessage("Unexpected exception when publishing a presentation", ex);
                }

            },
            () => ViewState == ViewState.LoadedProject && LoadedProject != null && LoadedProject.ProjectType == ProjectType.Infographic
                  || (ViewState == ViewState.AllProjects && ActiveTab is AllProjectsViewModel && ((AllProjectsViewModel)ActiveTab).SelectedItem != null && ((AllProjectsViewModel)ActiveTab).SelectedItem.ProjectType == ProjectType.Infographic && IsDesigner));

        public ProjectDialogResult Result { get; set; }
        public bool IsWorkspaceNavigationEnabled { get; set; }
        public bool IsPresentationsNavigationEnabled { get; set; }

        /// <summary>
        /// Null containers are ignored. Otherwise the container is wrapped in a
        /// DesktopClientDropInfo and handed to the add-in core.
        /// </summary>
        private void OnDropContainer(IContentContainer container)
        {
            if (container != null)
            {
                var queryInfo = new DesktopClientDropInfo(container);
                AddInCore.OnDropSnippet(queryInfo);
            }
        }

        /// <summary>
        /// Remembers whether a page tab was showing, because BuildTabPages activates the first tab.
        /// When one was, the tab for the project's active page is restored, or the last tab when
        /// that page has none, as after removing it.
        /// </summary>
        private void RefreshProjectPages(ProjectViewModel project)
        {
            var isPageTabDisplayed = ActiveTab is PageTabViewModel;
            BuildTabPages();
            if (isPageTabDisplayed)
            {
                ActiveTab = FindPageTab(project.ActivePage) ?? TabPages.LastOrDefault();
            }
        }

        /// <summary>
        /// Rebuilds the tabs and activates the new page. This assumes the project's active page is
        /// the added one.
        /// </summary>
        private void OnAddNewPage(ProjectViewModel project)
        {
            BuildTabPages();
            ActiveTab = FindPageTab(project.ActivePage);
        }

        private void OnRemovePage(ProjectViewModel project)
        {
            RefreshProjectPages(project);
        }

        private void OnClosePage(ProjectViewModel project)
        {
            RefreshProjectPages(project);
        }

        private void OnAddNewPageExecuteCommand(ProjectViewModel project)
        {
            DialogService.ShowNewPageDialog(project);
        }

        /// <summary>
        /// Routes the project page messages and drop messages to the handlers here. A drop is
        /// marked handled once processed; every other message goes to the base handler.
        /// </summary>
        public override void Handle(INodeMessage message)
        {
            if (message is ProjectAddNewPageWizardMessage newPage)
                OnAddNewPageExecuteCommand(newPage.Project);
            else if (message is ProjectAddedPageMessage added)
                OnAddNewPage(added.Project);
            else if (message is ProjectRemovedPageMessage removed)
                OnRemovePage(removed.Project);
            else if (message is ProjectClosedPageMessage closed)
                OnClosePage(closed.Project);
            else if (message is DropContainerMessage drop)
            {
                OnDropContainer(drop.Container);
                drop.DropHandled = true;
            }
            else
                base.Handle(message);
        }

        /// <summary>
        /// Does nothing without a workspace. The empty project is saved into the workspace with a
        /// thumbnail before it opens, so the list has it on return.
        /// </summary>
        public void AddNewProject(string projectName, CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.ProjectType projectType)
        {
            var workspace = CurrentWorkspace;
            if (workspace != null)
            {
                var emptyProject = new CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project
                {
                    Name = projectName,
                    ProjectType = projectType
                };
                SaveProjectWorkspace(workspace.Workspace, emptyProject);
                LoadProjectModel(emptyProject);
            }
        }

        /// <summary>
        /// The index must lie in [0, Count); with four pages, indexes 0 to 3 work and 4 is ignored.
        /// When the page has no tab, for example a hidden page, the first tab is activated instead.
        /// </summary>
        public void SetActivePage(int page)
        {
            if (LoadedProject != null && page >= 0 && page < LoadedProject.Pages.Count)
            {
                LoadedProject.ActivePage = LoadedProject.Pages[page];
                var tab = FindPageTab(LoadedProject.ActivePage) ?? TabPages.FirstOrDefault();
                ActiveTab = tab;
            }
        }

        private bool _isShowItemHeader;

        public bool IsShowItemHeader
        {
            get { return _isShowItemHeader; }
            set
            {
                Set(() => IsShowItemHeader, ref _isShowItemHeader, value);
            }
        }
    
        private RelayCommand _applicationNewCommand;

        /// <summary>
        /// The ViewState setter swaps this between creating a project and creating a page.
        /// </summary>
        public RelayCommand ApplicationNewCommand
        {
            get { return _applicationNewCommand; }
            set { Set(() => ApplicationNewCommand, ref _applicationNewCommand, value); }
        }

        private RelayCommand _applicationRefreshCommand;

        /// <summary>
        /// Null while a project is loaded. The list state points it at RefreshAllProjectsCommand.
        /// </summary>
        public RelayCommand ApplicationRefreshCommand
        {
            get { return _applicationRefreshCommand; }
            set
            {
                Set(() => ApplicationRefreshCommand, ref _applicationRefreshCommand, value);
            }
        }

        public RelayCommand GlobeUrl => new RelayCommand(
            () =>
            {
                Process.Start("http://www.vendor.example");
            });

        public RelayCommand YoutubeUrl => new RelayCommand(
            () =>
            {
                Process.Start("http://www.youtube.com/user/ExampleChannel");
            });

        private ListViewMode _pageListViewMode;

        public ListViewMode PageListViewMode
        {
            get { return _pageListViewMode; }
            set { Set(() => PageListViewMode, ref _pageListViewMode, value); }
        }

        private ListViewMode _projectListViewMode;

        public ListViewMode ProjectListViewMode
        {
            get { return _projectListViewMode; }
            set { Set(() => ProjectListViewMode, ref _projectListViewMode, value); }
        }

        /// <summary>
        /// Shows the workspace dialog. When workspaces changed, it hides the panes, reloads the
        /// controller's workspaces and rebuilds the navigation list. The previously selected
        /// workspace is reselected by title, or the first workspace is selected when that title is
        /// gone.
        /// </summary>
        public RelayCommand ManageWorkspacesCommand => new RelayCommand(
            () =>
            {
                var viewModel = new ManageWorkspacesViewModel(Controller, CurrentWorkspace.Workspace);
                viewModel.Update();
                var dialogResult = viewModel.CreateDialogParameter();
                AddInView.ShowPopup(dialogResult);
                if (viewModel.IsWorkspacesChanged)
                {
                    var lastSelection = WorkspacesNavigation.SelectedWorkspace;

                    LeftPaneViewModel.Visible = false;
                    RightPaneViewModel.Visible = false;
                    BottomPaneViewModel.Visible = false;

                    Controller.LoadWorkspaces();

                    LoadWorkspaceViewModels();

                    var selectWorkspace = WorkspacesNavigation.WorkSpaces.FirstOrDefault(c => c.Title.Equals(lastSelection.Title));
                    if (selectWorkspace == null)
                    {
                        WorkspacesNavigation.SetSelectedWorkspace(WorkspacesNavigation.WorkSpaces.FirstOrDefault(), true);
                    }
                    else
                    {
                        WorkspacesNavigation.SetSelectedWorkspace(selectWorkspace, false);
                    }

                }
            },
            () =>
            {
                return CurrentWorkspace != null;
            });

        /// <summary>
        /// Only enabled when the thumbnails tab exists, which BuildTabPages creates only when the
        /// startup options ask for it.
        /// </summary>
        public RelayCommand BackToLoadedProjectCommand => new RelayCommand(
            () =>
            {
                using (new WaitCursor(this))
                {
                    ActiveTab = TabPages.OfType<LoadedProjectViewModel>().FirstOrDefault();
                }
            },
            () =>
            {
                return ViewState == ViewState.LoadedProject && TabPages.OfType<LoadedProjectViewModel>().Any();
            });

        private bool _isAtlasInitialised;

        /// <summary>
        /// Loads the workspace list and selects the controller's current workspace only on the
        /// first call. Later calls only raise the IsAtlasEnabled notification.
        /// </summary>
        public void OnAtlasEnabled()
        {
            if (!_isAtlasInitialised)
            {
                LoadWorkspaceViewModels();
                var workspaceViewModel = WorkspacesNavigation.GetWorkspace(Controller.CurrentWorkspace);
                if (workspaceViewModel != null)
                {
                    WorkspacesNavigation.SelectedWorkspace = workspaceViewModel;
                }
            }
            _isAtlasInitialised = true;
            RaisePropertyChanged(() => IsAtlasEnabled);
        }

        /// <summary>
        /// Hides only the left and right panes. The bottom pane keeps its visibility.
        /// </summary>
        public void OnAtlasDisabled()
        {
            LeftPaneViewModel.Visible = false;
            RightPaneViewModel.Visible = false;
            RaisePropertyChanged(() => IsAtlasEnabled);
        }

        /// <summary>
        /// Read directly from the controller. It changes on screen only when OnAtlasEnabled or
        /// OnAtlasDisabled raise the notification.
        /// </summary>
        public bool IsAtlasEnabled
        {
            get
            {
                return Controller.IsEnabled;
            }
        }

        /// <summary>
        /// Enabled only while the controller is disabled, and then tries to enable it, showing any
        /// error.
        /// </summary>
        public RelayCommand RefreshToolBarCommand => new RelayCommand(() =>
        {
            try
            {
                if (!Controller.IsEnabled)
                {
                    Controller.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                AddInView.ShowErrorMessage("Failed to refresh Atlas", ex);
            }
        },
        () =>
        {
            return Controller != null && !Controller.IsEnabled;
        });

        /// <summary>
        /// Clears and refills the navigation's workspace list with one view model per controller
        /// workspace.
        /// </summary>
        private void LoadWorkspaceViewModels()
        {
            WorkspacesNavigation.WorkSpaces.Clear();
            foreach (var workspace in Controller.Workspaces.Select(workspace => new WorkspaceViewModel(workspace, Ioc)))
            {
                WorkspacesNavigation.WorkSpaces.Add(workspace);
            }
        }

        /// <summary>
        /// Switching workspaces always returns to the list view, so a project open in the old
        /// workspace is cleared by the ViewState setter.
        /// </summary>
        public void OnSelectedWorkspaceChanged(WorkspaceViewModel workspace)
        {
            CurrentWorkspace = workspace;
            ViewState = ViewState.AllProjects;
            LoadAllProjects();
            BuildTabPages();
        }

        /// <summary>
        /// Renders the project through the add-in view and stores the image on the model. Both save
        /// helpers call this before writing.
        /// </summary>
        private void UpdateProjectThumbnail(CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project project)
        {
            var thumbnail = AddInView.RenderProject(project);
            project.Thumbnail = thumbnail;
        }

        /// <summary>
        /// ExportProject passes a folder here, and the project's Name supplies the file's title.
        /// </summary>
        private void SaveProjectFile(CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project project, string fileName)
        {
            UpdateProjectThumbnail(project);
            Workspace.SavePresentation(project, fileName);
        }

        private void SaveProjectWorkspace(IWorkspace workspace, CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project project)
        {
            UpdateProjectThumbnail(project);
            workspace.SavePresentation(project);
        }

        /// <summary>
        /// Computed on each read with no change notification. It is hidden when the startup options
        /// disable the button or when the user is not a designer.
        /// </summary>
        public Visibility AddNewPageButtonVisibility
        {
            get
            {
                if (!StartupOptions.IsShowAddNewPageButtonInTab || !IsDesigner)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// False when the controller has no licence capabilities. Most editing commands check this
        /// flag.
        /// </summary>
        public bool IsDesigner
        {
            get
            {
                return Controller.LicenseCapabilities != null && Controller.LicenseCapabilities.IsDesigner;
            }
        }

        /// <summary>
        /// Passes shutdown to the controller. Nothing else here is released.
        /// </summary>
        public void OnShutdown()
        {
            Controller.Shutdown();
        }

        /// <summary>
        /// The indexer parses a string such as "mode:page menu:false". That example loads the
        /// sample project, activates its first page tab, sets IsShowMainMenu to false and titles
        /// the window "Display Mode: page Menu: false". Text that matches no key is ignored, and
        /// any failure is rethrown wrapped.
        /// </summary>
        public class MainSample
        {
            public MainViewModel this[string parameter]
            {
                get
                {
                    try
                    {
                        string[] keyValues = new[]
                        {
                        @"mode:(?<mode>all|project|page)",
                        @"menu:(?<menu>true|false)",
                        @"dialog:(?<dialog>true|false)",
                        @"thumbnails:(?<thumbnails>true|false)",
                    };

                        var main = CreateMain();

                        // Joining with | makes each match fill exactly one named group, which the
                        // Success checks below test.
                        string pattern = string.Join("|", keyValues);
                        var startupOptions = main.StartupOptions;

                        var titleItems = new List<string>();
                        foreach (Match match in System.Text.RegularExpressions.Regex.Matches(parameter, pattern))
                        {
                            var mode = match.Groups["mode"];
                            var menu = match.Groups["menu"];
                            var dialog = match.Groups["dialog"];
                            var thumbnails = match.Groups["thumbnails"];

                            if (mode.Success)
                            {
                                titleItems.Add("Display Mode: " + mode.Value);
                                switch (mode.Value)
                                {
                                    case "all":
                                        break;
                                    case "project":
                                        {
                                            var projectViewModel = new ProjectViewModel(CreateSampleProject());
                                            main.LoadProjectViewModel(projectViewModel);
                                            break;
                                        }
                                    case "page":
                                        {
                                            var projectViewModel = new ProjectViewModel(CreateSampleProject());
                                            main.LoadProjectViewModel(projectViewModel);
                                            main.ActiveTab = main.TabPages.OfType<PageTabViewModel>().FirstOrDefault();
                                            break;
                                        }
                                }
                            }

                            if (menu.Success)
                            {
                                titleItems.Add("Menu: " + menu.Value);
                                startupOptions.IsShowMainMenu = bool.Parse(menu.Value);
                            }

                            if (dialog.Success)
                            {
                                titleItems.Add("Dialog: " + dialog.Value);
                                startupOptions.IsShowDialogButtons = bool.Parse(dialog.Value);
                            }

                            if (thumbnails.Success)
                            {
                                titleItems.Add("Thumbnails: " + thumbnails.Value);
                                startupOptions.IsShowPageThumbnailsTab = bool.Parse(thumbnails.Value);
                            }
                        }
                        main.Title = string.Join(" ", titleItems);
                        return main;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Sample exception: " + ex);
                    }
                }
            }

            /// <summary>
            /// The three services resolve to null, and the global service locator is pointed at
            /// this container. The instance is registered after construction, so anything resolving
            /// MainViewModel gets this one.
            /// </summary>
            private static MainViewModel CreateMain()
            {
                var ioc = new SimpleIoc();
                ioc.Register<IDialogService>(() => null);
                ioc.Register<IMainWindow>(() => null);
                ioc.Register<IAddInView>(() => null);
                ServiceLocator.SetLocatorProvider(() => ioc);

                var main = new MainViewModel(ioc);
                ioc.Register(() => main);
                return main;
            }

            /// <summary>
            /// Four pages, each visible and with an empty Canvas layout, so the page mode has tabs
            /// to show.
            /// </summary>
            private static CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project CreateSampleProject()
            {
                var project = new CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Project
                {
                    Name = "Sample Project",
                };

                var titles = new[] { "Page 1", "Page 2", "Page 3", "Page 4" };
                project.Pages.AddRange(titles.Select(title => new CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Page
                {
                    Title = title,
                    Layout = new Canvas(),
                    IsVisible = true
                }));

                return project;
            }
        }
    
        /// <summary>
        /// Opens the controller's connection dialog with the data-source labels from AtlasLabel.
        /// </summary>
        private void ShowVerifyConnectionDialog(VerifyConnectionViewModel verifyViewModel)
        {
            Controller.ShowVerifyConnectionDialog(verifyViewModel, AtlasLabel.Instance.FixDataSource,
            AtlasLabel.Instance.OneOrMoreInvalidDataSources);
        }
    }
}
