/*
 * Lets the user pick a workspace and then a project from it to load as a drill-down. The
 * constructor fills Workspaces from the controller and selects a workspace. Each change of
 * CurrentWorkspace rebuilds Files with the workspace's projects of supported types, rendering and
 * saving any missing thumbnails, and puts a blank sidebar project entry first. LoadCommand passes
 * the selected project through ObjectCopier.Clone and hands the result to LoadCallback. The static
 * Create helpers build that blank project: one page holding a single dashboard pane.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.Projects;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown
{
    public class ProjectSelectorViewModel : ViewModelBase, IActionCommand, IUpdateListener
    {
        /// <summary>
        /// With a null controller no workspaces are read and Files stays empty; Sample relies on
        /// this and fills both itself.
        /// </summary>
        public ProjectSelectorViewModel(IAtlasController atlas, Action<Project> loadCallback)
        {
            Atlas = atlas;
            LoadCallback = loadCallback;
            // Files are filtered by these types, and a null or empty list lets every project
            // through.
            SupportedProjectTypes = ProjectDefaultConstants.GetSupportedDrillDownProjectTypes();

            if (Atlas != null)
            {
                // initialize workspace to match the current workspace or the first available workspace
                Workspaces.AddRange(Atlas.Workspaces.Select(ws => new WorkspaceViewModel(ws)));
                // Matching is by title and ignores case. For example, a current workspace titled
                // "sales" selects a listed "Sales". With no match or no current workspace the
                // first workspace is used, or null if there are none.
                var found = (Atlas.CurrentWorkspace != null
                    ? Workspaces.Find(item => item.Title.Equals(Atlas.CurrentWorkspace.Title, StringComparison.CurrentCultureIgnoreCase))
                    : null) ?? Workspaces.FirstOrDefault();

                // Assigning the property rather than the field triggers the first
                // LoadWorkspaceProjects.
                CurrentWorkspace = found;
            }
        }
        public Action<Project> LoadCallback { get; private set; }
        public IList<ProjectType> SupportedProjectTypes { get; set; }
        public WorkspaceViewModel CurrentWorkspace
        {
            get { return _currentWorkspace; }
            set
            {
                // Projects are reloaded only when the selection actually changes; Update reloads
                // on demand.
                if (Set(() => CurrentWorkspace, ref _currentWorkspace, value))
                    LoadWorkspaceProjects();
            }
        }

        private void LoadWorkspaceProjects()
        {
            // The list is cleared before the null check, so a missing workspace leaves an empty
            // list rather than the previous workspace's projects.
            Files.Clear();
            if (CurrentWorkspace == null || CurrentWorkspace.Workspace == null) return;

            var ws = CurrentWorkspace.Workspace;
            // ToList reads the presentations at once, but the Select and Where steps are lazy and
            // run only when AddRange enumerates them below.
            var projectFiles = ws.GetPresentations().ToList()
                .Select(projectFile =>
                {
                    try
                    {
                        var project = projectFile.Presentation;
                        // A missing thumbnail is rendered through the controller and saved back to
                        // the workspace, so later loads find it already set.
                        if (project.Thumbnail == null)
                        {
                            project.Thumbnail = Atlas.View.RenderProject(project);
                            ws.SavePresentation(project);
                        }
                        return new ProjectFileViewModel(project);
                    }
                    catch
                    {
                        // A presentation that fails to load, render or save is dropped from the
                        // list instead of aborting the whole load.
                        return null;
                    }
                })
                .Where(file => file != null)
                .Where(file => SupportedProjectTypes == null
                               || !SupportedProjectTypes.Any()
                               || SupportedProjectTypes.Contains(file.Project.ProjectType));

            Files.AddRange(projectFiles);

            var newProjectItem = CreateDefaultProject();
            // Inserted at index 0 after the real projects are added, so the blank new-project
            // choice heads the list.
            Files.Insert(0, new NewProjectViewModel(newProjectItem));
        }

        /// <summary>
        /// A single-page sidebar project named "Side Bar" whose page is titled "Untitled" with side
        /// orientation.
        /// </summary>
        public static Project CreateDefaultProject()
        {
            return CreateProject("Side Bar", CreatePage("Untitled", PageOrientation.Side));
        }

        /// <summary>
        /// Pages are appended in the order given. The project type is set to Sidebar whatever the
        /// pages' orientations are.
        /// </summary>
        public static Project CreateProject(string title, params Page[] pages)
        {
            var project = new Project()
            {
                Name = title,
                ProjectType = ProjectType.Sidebar
            };
            project.Pages.AddRange(pages);
            return project;
        }

        public static Page CreatePage(string pageTitle, PageOrientation orientation = PageOrientation.Side)
        {
            // The page size is derived from the orientation's default aspect ratio. Both values
            // come from ProjectDefaultConstants and are stored as AtlasSize values.
            var aspectRatio = ProjectDefaultConstants.DefaultAspectRatio(orientation);
            var pageSize = ProjectDefaultConstants.DefaultPageSize(orientation, aspectRatio);

            var page = new Page()
            {
                Title = pageTitle,
                Layout = new Dashboard()
                {
                    DashboardPanes = new List<DashboardPane>()
                    {
                        new DashboardPane()
                        {
                            // Each new page starts with exactly one pane, whose id comes from
                            // Dashboard.NewPaneId.
                            PaneId = Dashboard.NewPaneId()
                        }
                    }
                },
                AspectRatio = new AtlasSize(aspectRatio.Width, aspectRatio.Height),
                Size = new AtlasSize(pageSize.Width, pageSize.Height),
                Orientation = orientation,
                IsVisible = true

            };
            return page;
        }

        public ProjectItemViewModelBase SelectedFile
        {
            get { return _selectedFile; }
            set { Set(() => SelectedFile, ref _selectedFile, value); }
        }

        public RelayCommand LoadCommand
        {
            get
            {
                // The command can execute only while a file is selected. The listed project goes
                // through ObjectCopier.Clone, and the result, not the instance held in Files, is
                // passed to LoadCallback.
                return new RelayCommand(() =>
                {
                    // Clone the project
                    var project = ObjectCopier.Clone(SelectedFile.Project);

                    LoadCallback(project);
                }, () => SelectedFile != null);
            }
        }

        public ObservableCollection<ProjectItemViewModelBase> Files { get { return _files; } }
        public IAtlasController Atlas { get; private set; }

        private WorkspaceViewModel _currentWorkspace;
        private ProjectItemViewModelBase _selectedFile;

        private readonly List<WorkspaceViewModel> _workspaces = new List<WorkspaceViewModel>();
        private readonly ObservableCollection<ProjectItemViewModelBase> _files = new ObservableCollection<ProjectItemViewModelBase>();

        /// <summary>
        /// Design-time instance with no controller. Setting CurrentWorkspace runs
        /// LoadWorkspaceProjects, which clears Files before the new-project entry and five sample
        /// projects are appended; Skip(1) then selects the entry after the first.
        /// </summary>
        public static ProjectSelectorViewModel Sample
        {
            get
            {
                try
                {
                    var vm = new ProjectSelectorViewModel(null, null);
                    vm.Workspaces.AddRange(new[]
                    {
                        WorkspaceViewModel.CreateSample("Workspace 1"),
                        WorkspaceViewModel.CreateSample("Workspace 2"),
                        WorkspaceViewModel.CreateSample("Workspace 3"),
                        WorkspaceViewModel.CreateSample("Workspace 4")
                    });
                    vm.CurrentWorkspace = vm.Workspaces.FirstOrDefault();

                    var newProjectItem = CreateDefaultProject();
                    vm.Files.Add(new NewProjectViewModel(newProjectItem));

                    for (int i = 0; i < 5; i++)
                    {
                        var project = ProjectSelectorViewModel.CreateDefaultProject();
                        project.Name = "Project " + i;
                        var vm1 = new ProjectFileViewModel(project);

                        // The counts vary with i. For example, i = 3 gives 3 pages, 3 side pages
                        // (odd i) and 0 full pages (i divisible by 3), so the summary reads "3
                        // side pages".
                        vm1.NumPages = i;
                        vm1.NumSidePages = i % 2 == 0 ? 0 : i;
                        vm1.NumFullPages = i % 3 == 0 ? 0 : i + 2;
                        // The summary is not recomputed when the counts change, so it must be
                        // rebuilt after setting them.
                        vm1.UpdatePageCountSummary();
                        vm.Files.Add(vm1);
                    }
                    vm.SelectedFile = vm.Files.Skip(1).FirstOrDefault();
                    return vm;
                }
                catch (Exception exc) { throw new Exception(exc.ToString()); }
            }

        }
        /// <summary>
        /// Exposes LoadCommand through IActionCommand.
        /// </summary>
        public ICommand ActionCommand { get { return LoadCommand; } }
        public List<WorkspaceViewModel> Workspaces
        {
            get { return _workspaces; }
        }

        /// <summary>
        /// Rebuilds the file list from the current workspace and renders any thumbnails that are
        /// still missing.
        /// </summary>
        public void Update()
        {
            LoadWorkspaceProjects();
        }
    }

    /// <summary>
    /// Copies the name, page count and thumbnail from the project once, at construction.
    /// </summary>
    public abstract class ProjectItemViewModelBase
    {
        public Project Project { get; set; }
        public string Title { get; set; }
        public int NumPages { get; set; }
        public Thumbnail Thumbnail { get; set; }

        protected ProjectItemViewModelBase(Project project)
        {
            Project = project;
            Title = Project.Name;
            NumPages = Project.Pages.Count;
            // The thumbnail is loaded only when the project carries one; otherwise it stays null.
            if (project.Thumbnail != null)
                Thumbnail = Thumbnail.Load(project.Thumbnail);
        }
    }

    public class NewProjectViewModel : ProjectItemViewModelBase
    {
        public NewProjectViewModel(Project project) : base(project) { }
    }

    public class ProjectFileViewModel : ProjectItemViewModelBase
    {
        public ProjectFileViewModel(Project project)
            : base(project)
        {
            if (project != null)
            {
                // Only Side and Full pages are counted here, while NumPages counts all pages.
                NumSidePages = project.Pages.Count(p => p.Orientation == PageOrientation.Side);
                NumFullPages = project.Pages.Count(p => p.Orientation == PageOrientation.Full);
                UpdatePageCountSummary();
            }
        }

        /// <summary>
        /// Zero counts are omitted, and exactly 1 takes singular wording. For example, 1 side page
        /// and 4 full pages give "1 side page, 4 pages"; 0 and 0 give "No pages".
        /// </summary>
        public void UpdatePageCountSummary()
        {
            var items = new List<string>();
            if (NumSidePages == 1)
            {
                items.Add(string.Format("{0} side page", NumSidePages));
            }
            else if (NumSidePages > 1)
            {
                items.Add(string.Format("{0} side pages", NumSidePages));
            }

            if (NumFullPages == 1)
            {
                items.Add(string.Format("{0} page", NumFullPages));
            }
            else if (NumFullPages > 1)
            {
                items.Add(string.Format("{0} pages", NumFullPages));
            }

            PageCountSummary = items.Any() ? String.Join(", ", items) : "No pages";
        }
        /// <summary>
        /// Set by the constructor from the project, or directly by callers, who must then call
        /// UpdatePageCountSummary.
        /// </summary>
        public int NumSidePages { get; set; }
        public int NumFullPages { get; set; }
        public string PageCountSummary { get; set; }
    }
}
