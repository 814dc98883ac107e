/*
 * Drives the drill-down side pane. Each Update reads the active selection from the controller and
 * builds a ContextInfo from it, sets the title and subtitle, and rebuilds the pane list only when
 * CurrentContext reports a change. Running the panes is debounced through a 200 ms DispatcherTimer
 * and the NeedsRefresh flag, so a burst of updates runs them once after the last one. Context
 * changes from the refresh command, the designer's apply callback and the add wizard go out
 * through the save callback given to the constructor, and LoadContext then rebuilds and runs the
 * panes at once. The nested Sample class builds configured instances from a parameter string
 * without a controller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane
{
    public class ContextPaneViewModel : ViewModelNodeBase, IUpdateListener, IAddDrillDownWizardCallback, IHelpSource
    {
        private ContextItemViewModelBase _activePane;
        private string _subTitle;
        private string _title;
        private string _noSidePageLabel;

        /// <summary>
        /// Each read returns a new Sample, whose string indexer builds a fresh, configured view
        /// model.
        /// </summary>
        public static Sample Samples
        {
            get { return new Sample(); }
        }

        public DrillDownItem CurrentContext { get; set; }

        /// <summary>
        /// A null atlas is allowed, as Sample passes one; ApplicationState and Help then stay
        /// unset. Initialize must run here because Update and the debounce rely on DelayTimer and
        /// Panes.
        /// </summary>
        public ContextPaneViewModel(IAtlasController atlas, Navigation navigation, Action<ContextInfo> saveContextCallback)
        {
            CurrentContext = new DrillDownItem(new ContextInfo());
            Navigation = navigation;
            // The lambda reads saveContextCallback only when Save runs, so a null callback fails
            // at the first Save and not at construction.
            SaveContextCallback = query => { saveContextCallback(query); };
            Atlas = atlas;
            if (Atlas != null)
            {
                ApplicationState = Atlas.State;
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.DrillDown);
            }
            Initialize();
        }

        public ContextItemViewModelBase ActivePane
        {
            // Falls back to the first pane and caches it; with no panes the field stays null and
            // the lookup repeats on the next read. This assignment bypasses Set, so no change
            // notification is raised.
            get { return _activePane ?? (_activePane = Panes.FirstOrDefault()); }
            set { Set(() => ActivePane, ref _activePane, value); }
        }

        public string SubTitle
        {
            get { return _subTitle; }
            set
            {
                Set(() => SubTitle, ref _subTitle, value);
                // SubTitleVisibility is derived from SubTitle, so its change must be raised as
                // well.
                RaisePropertyChanged(() => SubTitleVisibility);
            }
        }

        public Visibility SubTitleVisibility
        {
            get
            {
                if (string.IsNullOrWhiteSpace(SubTitle))
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public ObservableCollection<ContextItemViewModelBase> Panes { get; set; }

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        private IAtlasController Atlas { get; set; }
        private DispatcherTimer DelayTimer { get; set; }
        private Navigation Navigation { get; set; }
        private Action<ContextInfo> SaveContextCallback { get; set; }

        public bool CanAddDrillDown
        {
            get { return ApplicationState.CanAddDrillDown; }
        }

        private ApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Title and subtitle are refreshed from every new context, but the panes are rebuilt only
        /// when CurrentContext.Update returns true.
        /// </summary>
        public void Update()
        {
            var selection = Atlas.Core.GetActiveSelection();
            var context = ContextInfo.Build(Atlas.AtlasAddIn.GetDrillDownContext(selection));
            Title = context.IsLookupQuery ? "Lookup" : "Drill down";
            SubTitle = GetContextTitle(context);

            if (CurrentContext.Update(context))
            {
                RebuildPanes();
            }
            // Stopping and restarting the timer restarts its 200 ms window, so repeated Update
            // calls push the pane run back until the selection stops changing.
            DelayTimer.Stop();
            NeedsRefresh = true;
            DelayTimer.Start();
            // Makes WPF ask every command for CanExecute again, because those checks depend on the
            // new context.
            CommandManager.InvalidateRequerySuggested();
            // An empty property name tells bindings that all properties changed, which covers
            // derived flags such as CanEditDrillDown and IsDrillDownLoaded.
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Example: pages [Side, Full] give an empty label, [Full, Full] give "No side bars", no
        /// pages give the "not available" text, and no drill down gives "No Drill Down". When
        /// CurrentContext or its Info is null, the label is left as it was.
        /// </summary>
        private void UpdateNoSidePageLabels()
        {
            if (CurrentContext != null && CurrentContext.Info != null)
            {
                var drilldown = CurrentContext.Info.GetDrillDown();
                if (drilldown != null)
                {
                    if (drilldown.Pages.Any(page => !IsFullPage(page)))
                    {
                        NoSidePageLabel = "";
                    }
                    else if (drilldown.Pages.Any(IsFullPage))
                    {
                        NoSidePageLabel = "No side bars";
                    }
                    else
                    {
                        NoSidePageLabel = "No side bars or pages available";
                    }
                }
                else
                {
                    NoSidePageLabel = "No Drill Down";
                }
            }
        }

        /// <summary>
        /// Passed to the lookup pane as a delegate, so the control text is read when the pane asks
        /// for it; a null text becomes an empty string.
        /// </summary>
        private string GetSelectionValue()
        {
            return Atlas.Core.GetControlText(Atlas.Core.GetActiveSelection()) ?? string.Empty;
        }

        private void Initialize()
        {
            DelayTimer = new DispatcherTimer {Interval = TimeSpan.FromMilliseconds(200)};
            DelayTimer.Tick += OnTimerUp;
            Panes = new ObservableCollection<ContextItemViewModelBase>();
        }

        /// <summary>
        /// The active pane is kept by position, not by identity, because every pane is recreated.
        /// Example: active index 2 with three new panes selects the third one; with two new panes
        /// it falls back to the first. IndexOf gives -1 for a pane no longer in the list, which
        /// also falls back.
        /// </summary>
        private void RebuildPanes()
        {
            var activeIndex = 0;
            if (ActivePane != null)
            {
                activeIndex = Panes.IndexOf(ActivePane);
            }

            Panes.Clear();
            if (CurrentContext != null && CurrentContext.Info != null)
            {
                // The lookup pane always comes first, then one pane per Side page in project
                // order. Full pages get no pane and are reached through ViewMoreDrillDownCommand.
                if (CurrentContext.Info.IsLookupQuery)
                {
                    Panes.Add(new LookupContextItemViewModel(CurrentContext.Info.Query, Atlas, GetSelectionValue));
                }
                if (CurrentContext.DrillDownProject != null)
                {
                    Panes.AddRange(CurrentContext.DrillDownProject.Pages.Where(page => page.PageOrientation == PageOrientation.Side)
                        .Select(page => new PageContextItemViewModel(page, this)));
                }
            }
            if (activeIndex >= 0 && activeIndex < Panes.Count)
            {
                ActivePane = Panes[activeIndex];
            }
            else
            {
                ActivePane = Panes.FirstOrDefault();
            }
            UpdateNoSidePageLabels();
        }

        public string NoSidePageLabel
        {
            get { return _noSidePageLabel; }
            set { Set(() => NoSidePageLabel, ref _noSidePageLabel, value); }
        }

        /// <summary>
        /// Runs every current pane against the controller. It is called from the debounce tick and
        /// directly from LoadContext.
        /// </summary>
        private void RunPanes()
        {
            foreach (var pane in Panes)
            {
                pane.Run(Atlas);
            }
        }

        /// <summary>
        /// The timer is stopped only after a run. Update sets NeedsRefresh before starting it, so
        /// the first tick after the 200 ms window runs the panes and clears the flag.
        /// </summary>
        private void OnTimerUp(object sender, EventArgs e)
        {
            if (NeedsRefresh)
            {
                RunPanes();
                NeedsRefresh = false;
                DelayTimer.Stop();
            }
        }

        /// <summary>
        /// A new RelayCommand is built on each read. Failures are shown as an error message and not
        /// rethrown. The wizard gets this instance as its callback, so it reports back through the
        /// IAddDrillDownWizardCallback members below.
        /// </summary>
        public RelayCommand AddDrillDownCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var ctx = new SelectionContext(CurrentContext.Info);
                        var wizard = new AddDrillDownWizard(Atlas, ctx, this);
                        wizard.AddDrillDown();
                    }
                    catch (Exception ex)
                    {
                        Atlas.View.ShowErrorMessage("Failed to add new drill down", ex);
                    }
                }, () => CurrentContext != null && CurrentContext.Info != null);
            }
        }

        public RelayCommand RefreshCommand
        {
            get
            {
                // When a drill-down project view model exists, its model is rebuilt and written
                // back into the context. Then cached query data is cleared and the context is
                // handed to the save callback.
                return new RelayCommand(() =>
                {
                    var context = CurrentContext.Info;
                    if (CurrentContext.DrillDownProject != null)
                    {
                        var project = CurrentContext.DrillDownProject.BuildModel();
                        context.UpdateDrillDown(project);
                    }
                    
                    CleanDrillDownProjectData(context);
                    Save(context);
                }, () => CurrentContext != null && CurrentContext.Info.HasQuery);
            }
        }

        /// <summary>
        /// Hands the current context to the save callback without rebuilding the panes.
        /// </summary>
        public void Save()
        {
            Save(CurrentContext.Info);
        }

        /// <summary>
        /// Two overloads exist because the model Page exposes Orientation and the PageViewModel
        /// exposes PageOrientation.
        /// </summary>
        private static bool IsFullPage(Page page)
        {
            return page.Orientation == PageOrientation.Full;
        }

        private static bool IsFullPage(PageViewModel page)
        {
            return page.PageOrientation == PageOrientation.Full;
        }

        /// <summary>
        /// Apply callback from the designer opened by EditDrillDownCommand. The edited project
        /// replaces the context's drill down, its query-bound data is cleared, and LoadContext
        /// saves it and reloads the panes.
        /// </summary>
        private void OnDesktopClientApply(Project project)
        {
            CurrentContext.Info.UpdateDrillDown(project);
            CleanDrillDownProjectData(CurrentContext.Info);
            LoadContext(CurrentContext.Info);
        }

        #region IAddDrillDownWizardCallback Members

        void IAddDrillDownWizardCallback.OnContextDrillDownRemoved(ContextInfo context)
        {
            Save(context);
        }

        /// <summary>
        /// Resets the navigation stack to this pane alone and activates it before the new drill
        /// down is saved and loaded.
        /// </summary>
        void IAddDrillDownWizardCallback.AddDrillDownToContext(ContextInfo contextInfo)
        {
            Navigation.Pages.Clear();
            Navigation.Push(this);
            Navigation.SetActive(this, true);
            Save(contextInfo);
            LoadContext(contextInfo);
        }

        #endregion

        private void Save(ContextInfo context)
        {
            SaveContextCallback(context);
        }

        /// <summary>
        /// Covers the contents of every page's layout, but clears data only for contents whose
        /// Title is a key in ContentIdToPresentationQueryDict; other contents keep their data. Does
        /// nothing when the context has no drill down.
        /// </summary>
        private static void CleanDrillDownProjectData(ContextInfo context)
        {
            if (context.HasDrillDown())
            {
                var project = context.GetDrillDown();
                foreach (var content in project.Pages.SelectMany(page => page.Layout.GetContents()))
                {
                    if (project.ContentIdToPresentationQueryDict.ContainsKey(content.Title))
                    {
                        content.ClearData();
                    }
                }
            }
        }

        /// <summary>
        /// Uses ForceUpdate instead of the change check in Update, and runs the panes at once
        /// instead of going through the timer.
        /// </summary>
        private void LoadContext(ContextInfo context)
        {
            Save(context);
            SubTitle = GetContextTitle(context);
            CurrentContext.ForceUpdate(context);
            RebuildPanes();
            RunPanes();
        }

        private bool NeedsRefresh { get; set; }

        /// <summary>
        /// None and Query give an empty string, which collapses SubTitleVisibility. Column and
        /// Series use their Label, and Name uses Name.Name. Any other level throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string GetContextTitle(ContextInfo context)
        {
            switch (context.Level)
            {
                case ContextLevel.None:
                case ContextLevel.Query:
                    return string.Empty;
                case ContextLevel.Column:
                    return "Drill down on " + context.Column.Label;
                case ContextLevel.Series:
                    return "Drill down on " + context.Series.Label;
                case ContextLevel.Name:
                    return "Drill down on " + context.Name.Name;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A lookup query counts as loaded even when there is no drill-down project.
        /// </summary>
        public bool IsLookupOrDrillDownLoaded
        {
            get { return CurrentContext != null && CurrentContext.Info != null && (CurrentContext.DrillDownProject != null || CurrentContext.Info.IsLookupQuery); }
        }

        /// <summary>
        /// Needs both the permission from ApplicationState and a drill down in the current context.
        /// </summary>
        public bool CanEditDrillDown
        {
            get { return CanAddDrillDown && IsDrillDownLoaded; }
        }

        public bool IsDrillDownLoaded
        {
            get { return CurrentContext != null && CurrentContext.Info != null && CurrentContext.Info.HasDrillDown(); }
        }
        /// <summary>
        /// True only when at least one page of the loaded drill-down project is a Full page.
        /// </summary>
        public bool CanViewMoreDrillDownPages
        {
            get { return CurrentContext != null && IsDrillDownLoaded && CurrentContext.DrillDownProject.Pages.Any(IsFullPage); }
        }

        public RelayCommand EditDrillDownCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // The designer gets the result of Clone, and its edits come back only
                        // through ApplyCallback, which is OnDesktopClientApply.
                        var project = CurrentContext.DrillDownProject.BuildModel().Clone();

                        Page page = null;
                        var pagevm = ActivePane as PageContextItemViewModel;
                        if (pagevm != null)
                        {
                            // Maps the active side pane to the project page at the same position.
                            // Example: the pane's page is at index 1 of DrillDownProject.Pages, so
                            // ActivePageIndex becomes 1. The index is -1 when the active pane is
                            // the lookup pane or the position is out of range.
                            var index = CurrentContext.DrillDownProject.Pages.IndexOf(pagevm.Page);
                            if (index >= 0 && index < project.Pages.Count)
                            {
                                page = project.Pages[index];
                            }
                        }

                        var options = DesktopClientStartOptions.CreateEditDialog();
                        options.ApplyCallback = OnDesktopClientApply;
                        options.Project = project;
                        options.ActivePageIndex = page != null ? project.Pages.IndexOf(page) : -1;
                        Atlas.AtlasAddIn.StartDesktopClient(options);
                    }
                    catch (Exception ex)
                    {
                        Atlas.View.ShowErrorMessage("Failed to show designer", ex);
                    }
                },
                                   () => CanEditDrillDown);
            }
        }

        public RelayCommand ViewMoreDrillDownCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var project = CurrentContext.DrillDownProject.BuildModel().Clone();
                        // Only Full pages stay visible in the view-only client; Side pages are
                        // hidden.
                        foreach (var page in project.Pages)
                        {
                            page.IsVisible = IsFullPage(page);
                        }

                        // Opens on the first Full page. The active side pane's page is used only
                        // when no Full page exists.
                        var visiblePage = project.Pages.FirstOrDefault(IsFullPage);
                        if (visiblePage == null)
                        {
                            var pagevm = ActivePane as PageContextItemViewModel;
                            if (pagevm != null)
                            {
                                var index = CurrentContext.DrillDownProject.Pages.IndexOf(pagevm.Page);
                                if (index >= 0 && index < project.Pages.Count)
                                {
                                    visiblePage = project.Pages[index];
                                }
                            }
                        }

                        // Opens a view-only client with no apply callback, so nothing comes back
                        // into the context.
                        var options = DesktopClientStartOptions.CreateViewOnly();
                        options.Project = project;
                        options.ActivePageIndex = visiblePage != null ? project.Pages.IndexOf(visiblePage) : -1;
                        Atlas.AtlasAddIn.StartDesktopClient(options);
                    }
                    catch (Exception ex)
                    {
                        Atlas.View.ShowErrorMessage("Failed to show designer", ex);
                    }
                },
                                   () => CanViewMoreDrillDownPages);
            }
        }

        public RelayCommand ExportDrillDownCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var project = CurrentContext.Info.GetDrillDown();
                        var file = Atlas.View.ShowSaveDialog("Export drill down presentation", Atlas.IO.GetDialogFilter(typeof (Project)), project.Name);
                        // A null result means the dialog was cancelled, and nothing is written.
                        if (file != null)
                        {
                            // The old file is deleted first because File.OpenWrite does not
                            // truncate an existing file, so a shorter export would leave old bytes
                            // at its end.
                            if (file.Exists)
                            {
                                file.Delete();
                            }
                            // The rendered image is stored as the project's thumbnail before
                            // serialization, so the exported file carries it.
                            var image = Atlas.View.RenderProject(project);
                            project.Thumbnail = image;
                            using (var os = File.OpenWrite(file.FullName))
                                Workspace.SerializePresentation(project, os);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reports through Atlas.ShowErrorMessage, not through Atlas.View as the
                        // other commands do.
                        Atlas.ShowErrorMessage("Unexpected error when exporting drill down", ex);
                    }
                },
                                   () => IsDrillDownLoaded);
            }
        }

        public HelpViewModel Help { get; set; }

        public void ShowPopup(ShowDialogParameter parameter)
        {
            Atlas.View.ShowPopup(parameter);
        }

        /// <summary>
        /// Example: "side:2 full:1" gives sides 2 and pages 1, so three pages are built: "Page 1"
        /// and "Page 2" as Side, then "Page 1" as Full, because numbering restarts for Full pages.
        /// RebuildPanes then makes two panes. A repeated key keeps its last value, text that
        /// matches no pattern is ignored, and "side:0" still counts as having a drill down.
        /// </summary>
        public class Sample
        {
            public ContextPaneViewModel this[string parameter]
            {
                get
                {
                    var matches = Regex.Matches(parameter, @"side\:(?<side>\d+)|full\:(?<full>\d+)|designer\:(?<designer>true|false)|subtitle\:(?<subtitle>true|false)");
                    var sides = 0;
                    var pages = 0;
                    var showSubTitle = true;
                    var hasDrillDown = false;
                    var canAddDrillDown = true;
                    foreach (Match match in matches)
                    {
                        var sideMatch = match.Groups["side"];
                        var fullMatch = match.Groups["full"];
                        var designerMatch = match.Groups["designer"];
                        var subtitleMatch = match.Groups["subtitle"];
                        if (sideMatch.Success)
                        {
                            hasDrillDown = true;
                            sides = int.Parse(sideMatch.Value);
                        }
                        if (fullMatch.Success)
                        {
                            hasDrillDown = true;
                            pages = int.Parse(fullMatch.Value);
                        }
                        if (designerMatch.Success)
                        {
                            canAddDrillDown = bool.Parse(designerMatch.Value);
                        }
                        if (subtitleMatch.Success)
                        {
                            showSubTitle = bool.Parse(subtitleMatch.Value);
                        }
                    }

                    var pgs = new List<Page>();
                    for (var i = 0; i < sides; i++)
                    {
                        pgs.Add(ProjectSelectorViewModel.CreatePage("Page " + (i + 1), PageOrientation.Side));
                    }
                    for (var i = 0; i < pages; i++)
                    {
                        pgs.Add(ProjectSelectorViewModel.CreatePage("Page " + (i + 1), PageOrientation.Full));
                    }

                    // Built with no controller, navigation or callback, so ApplicationState is set
                    // here because the constructor skipped it, and Help stays null.
                    var vm = new ContextPaneViewModel(null, null, null) {Title = "Drill down"};
                    vm.ApplicationState = new ApplicationState {CanAddDrillDown = canAddDrillDown};
                    if (hasDrillDown)
                    {
                        var sampleProject = ProjectSelectorViewModel.CreateProject("Sample DrillDown Project", pgs.ToArray());
                        var query = ClientQuery.CreateReport(ReportType.DataCloud);
                        query.ContextQueries.Add(new Dataview(sampleProject));
                        var ctx = new ContextInfo(query);

                        // The context is fed through Update, and RebuildPanes is called directly
                        // because no Update cycle runs for a sample.
                        vm.CurrentContext.Update(ctx);
                        vm.SubTitle = showSubTitle ? "Drill down for all columns" : "";
                        vm.RebuildPanes();
                    }
                    return vm;
                }
            }
        }
    }
}
