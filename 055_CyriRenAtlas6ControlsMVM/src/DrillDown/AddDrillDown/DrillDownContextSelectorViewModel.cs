/*
 * Lets the user pick which context of the current selection gets a drill down, and which project
 * it opens. LoadSelection wraps the selection's available and used contexts in
 * ContextItemViewModel rows held in AllContext. UpdateCollections splits those rows into
 * UsedContext and AvailableContext according to HasDrillDown. A row's IsSelected setter calls back
 * into OnSelectionChanged so that one row stays selected. NextCommand passes the chosen context to
 * the callback; for formula drill downs it also passes a project name, either reusing a project
 * already in the document or asking for a new one. Removal goes through the row's confirm command,
 * then the callback, then a rebuild of the two lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.DocumentQueryManager;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.Projects;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown
{
    public class DrillDownContextSelectorViewModel : ViewModelBase, IUpdateListener
    {
        private bool _isExistingProjectSelected;
        private bool _isReplaceDrillDownName;
        /// <summary>
        /// Re-entrancy guard. OnSelectionChanged sets IsSelected to true on the new row, and that
        /// setter calls OnSelectionChanged again. The flag makes the nested call return at once.
        /// </summary>
        private bool _isSelecting;
        private string _projectName;
        private ContextItemViewModel _selectedItem;
        public RelayCommand BackCommand { get; set; }

        public RelayCommand NextCommand
        {
            // A new command is built on each read. It is enabled only when a row is selected and,
            // for a formula drill down, the project name is non-empty. For example, a formula
            // drill down with ProjectName "" stays disabled. This also means TryGetValue below
            // never receives a null key.
            get { return new RelayCommand(OnNextCommand, () => SelectedItem != null && (!IsFormulaDrillDown || !string.IsNullOrEmpty(ProjectName))); }
        }

        private void OnNextCommand()
        {
            try
            {
                var context = SelectedItem.Context;
                if (IsFormulaDrillDown)
                {
                    Project existingProject;
                    // TryGetValue leaves existingProject null when no project in the document has
                    // that name, and that case falls through to creating a new project.
                    ProjectsInDocument.TryGetValue(ProjectName, out existingProject);
                    if (existingProject != null)
                    {
                        // The name matches an existing project, but the user chose to replace it,
                        // so a new project is requested under the same name instead of reusing the
                        // old one.
                        if (IsReplaceDrillDownName)
                        {
                            Callback.OnNewDrillDownProject(context.Info, ProjectName);
                        }
                        else
                        {
                            Callback.OnSetDrillDownProject(context.Info, existingProject);
                        }
                    }
                    else
                    {
                        Callback.OnNewDrillDownProject(context.Info, ProjectName);
                    }
                }
                else
                {
                    Callback.OnContextSelected(context.Info);
                }
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Unexpected exception", ex);
            }
        }

        /// <summary>
        /// Called from a row's ConfirmDrillDownCommand. The row's flag is cleared and the lists are
        /// rebuilt only after the callback returns without throwing; the rebuild moves the row from
        /// UsedContext to AvailableContext.
        /// </summary>
        public void OnRemoveDrillDown(ContextItemViewModel item)
        {
            try
            {
                Callback.RemoveDrillDown(item.Context.Info);
                item.HasDrillDown = false;
                UpdateCollections();
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to remove drill down", ex);
            }
        }

        /// <summary>
        /// Keeps a single selection. Trace for row B selected while A was selected: B's setter
        /// calls this method, A.IsSelected is set to false (which does not call back), SelectedItem
        /// becomes B, and setting B.IsSelected to true re-enters here and returns at once because
        /// of the guard.
        /// </summary>
        public void OnSelectionChanged(ContextItemViewModel item)
        {
            if (_isSelecting)
            {
                return;
            }
            _isSelecting = true;
            if (SelectedItem != null)
            {
                SelectedItem.IsSelected = false;
            }
            SelectedItem = item;
            if (SelectedItem != null)
            {
                SelectedItem.IsSelected = true;
            }
            _isSelecting = false;
        }

        /// <summary>
        /// Master list in load order: rows for available contexts first, then rows for used ones.
        /// UpdateCollections rebuilds both visible lists from it.
        /// </summary>
        public readonly List<ContextItemViewModel> AllContext = new List<ContextItemViewModel>();
        private readonly ObservableCollection<ContextItemViewModel> _availableContext = new ObservableCollection<ContextItemViewModel>();
        private readonly ObservableCollection<ContextItemViewModel> _usedContext = new ObservableCollection<ContextItemViewModel>();

        public DrillDownContextSelectorViewModel(IAtlasController atlas, IDrillDownContextSelectorCallback callback, bool isFormulaDrillDown)
        {
            Callback = callback;
            IsFormulaDrillDown = isFormulaDrillDown;
            Atlas = atlas;
            if (IsFormulaDrillDown)
            {
                try
                {
                    // When the query manager is not a formula manager, ProjectsInDocument and
                    // ProjectNamesInDocument stay null.
                    var manager = Atlas.AtlasAddIn.DocumentQueryManager as IFormulaDocumentQueryManager;
                    if (manager != null)
                    {
                        // ToDictionary throws on two projects with the same name; the catch below
                        // wraps that exception.
                        ProjectsInDocument = manager.GetFormulaProjects().ToDictionary(project => project.Name);

                        ProjectNamesInDocument = new ObservableCollection<string>(ProjectsInDocument.Keys);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Unexpected exception while loading existing projects in document", ex);
                }
            }
        }

        /// <summary>
        /// Sets AddDrillDownLabel from the selection. A formula drill down, or a formula
        /// presentation, wins over the other presentation types. When the selection has no query
        /// and no names, the label keeps its previous value.
        /// </summary>
        private void UpdateTitleFromSelection()
        {
            if (Selection != null && Selection.Info != null)
            {
                var isFormula = false;
                if (Selection.Info.HasQuery)
                {
                    var presentation = Selection.Info.Query.Presentation;
                    isFormula = presentation is FormulaPresentation;
                    if (IsFormulaDrillDown || isFormula)
                    {
                        AddDrillDownLabel = "Add drill down to formula";
                    }
                    else if (presentation is ChartPresentation)
                    {
                        AddDrillDownLabel = "Add drill down to chart";
                    }
                    else if (presentation is LookupPresentation)
                    {
                        AddDrillDownLabel = "Add drill down to lookup";
                    }
                    else
                    {
                        AddDrillDownLabel = "Add drill down to report column";
                    }
                }
                else if (Selection.Info.Names.Any())
                {
                    AddDrillDownLabel = "Add drill down to name";
                }
            }
        }

        public bool IsFormulaDrillDown { get; set; }

        private Dictionary<string, Project> ProjectsInDocument { get; set; }

        public ObservableCollection<string> ProjectNamesInDocument { get; set; }

        /// <summary>
        /// Design-time instance built by CreateSample; any failure is rethrown with its full text
        /// as the message.
        /// </summary>
        public static DrillDownContextSelectorViewModel Sample
        {
            get
            {
                try
                {
                    return CreateSample();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        public static DrillDownContextSelectorViewModel SampleFormula
        {
            get
            {
                try
                {
                    var vm = CreateSample();
                    vm.IsFormulaDrillDown = true;
                    return vm;
                }
                catch (Exception ex)
                {
                    throw new Exception("Sample exception: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Builds a sample table report over "CustTrans" with three columns and loads it as the
        /// selection, using a null controller and callback. It then marks the second available row
        /// as having a drill down, so after the regroup both lists show entries. This indexing
        /// requires BuildAvailableContext to yield at least two available contexts.
        /// </summary>
        private static DrillDownContextSelectorViewModel CreateSample()
        {
            var server = new ServerQuery();
            var ds = DataSource.Create(DataSourceType.Table, "CustTrans", "", -1);
            Func<string, string, ReportColumn> makeReportColumnn = (name, label) =>
            {
                var field = FieldOutputField.Create(ds, name, label, "String");
                return ReportColumn.CreateReportColumn(Column.CreateFieldColumn(server, field, 0));
            };
            var query = ClientQuery.CreateReport(ReportType.Table);
            query.ContentControlTitle = "My Report Query";
            query.UnionQuery = new UnionQuery();
            var report = (ReportPresentation)query.Report;
            report.OutputColumns.Add(makeReportColumnn("AccountNum", "Customer"));
            report.OutputColumns.Add(makeReportColumnn("CurrencyCode", "Currency"));
            report.OutputColumns.Add(makeReportColumnn("AmountMST", "Amount"));

            // Not a formula drill down, so the constructor never touches the null controller.
            var vm = new DrillDownContextSelectorViewModel(null, null, false);

            var sel = new SelectionContext(new ContextInfo { Query = query });
            vm.LoadSelection(sel);

            vm.AvailableContext[1].HasDrillDown = true;
            vm.UpdateCollections();
            return vm;
        }

        private IAtlasController Atlas { get; set; }

        public ContextItemViewModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                Set(() => SelectedItem, ref _selectedItem, value);
            }
        }

        private IDrillDownContextSelectorCallback Callback { get; set; }

        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                Set(() => ProjectName, ref _projectName, value);
                // A null name is tested as the empty string. Any edit clears
                // IsReplaceDrillDownName, so the replace choice has to be made again after the
                // name changes. For example, typing the name of a project already in the document
                // sets IsExistingProjectSelected to true and the replace flag to false.
                IsExistingProjectSelected = ProjectNamesInDocument.Contains(value ?? string.Empty);
                IsReplaceDrillDownName = false;
            }
        }

        public bool IsExistingProjectSelected
        {
            get { return _isExistingProjectSelected; }
            set { Set(() => IsExistingProjectSelected, ref _isExistingProjectSelected, value); }
        }

        public string AddDrillDownLabel { get; set; }

        public bool IsReplaceDrillDownName
        {
            get { return _isReplaceDrillDownName; }
            set { Set(() => IsReplaceDrillDownName, ref _isReplaceDrillDownName, value); }
        }

        public void Update()
        {
        }

        private SelectionContext Selection { get; set; }

        /// <summary>
        /// Available contexts become main rows (isMainContext true) and used contexts become
        /// dependent rows. The lazy Select queries run once, inside AddRange. The lists are filled
        /// before the title is set from the selection.
        /// </summary>
        public void LoadSelection(SelectionContext selection)
        {
            Selection = selection;
            List<AddDrillDownContext> available;
            List<AddDrillDownContext> used;

            selection.BuildAvailableContext(out available, out used);

            var mainContext = available.Select(item => ContextItemViewModel.Create(item, this, true));

            var dependentContext = used.Select(item => ContextItemViewModel.Create(item, this, false));

            AllContext.AddRange(mainContext.Concat(dependentContext));
            UpdateCollections();
            UpdateTitleFromSelection();
        }

        /// <summary>
        /// Clears both lists and refills them in AllContext order. If no row has a drill down, the
        /// first available row is selected through its IsSelected setter, which also sets
        /// SelectedItem by way of OnSelectionChanged. For example, three rows with no drill downs
        /// all land in AvailableContext and the first one becomes selected.
        /// </summary>
        public void UpdateCollections()
        {
            UsedContext.Clear();
            AvailableContext.Clear();

            foreach (var context in AllContext)
            {
                if (context.HasDrillDown)
                {
                    UsedContext.Add(context);
                }
                else
                {
                    AvailableContext.Add(context);
                }
            }
            if (UsedContext.Count == 0)
            {
                var first = AvailableContext.FirstOrDefault();
                if (first != null)
                {
                    first.IsSelected = true;
                }
            }
        }

        public ObservableCollection<ContextItemViewModel> AvailableContext
        {
            get { return _availableContext; }
        }

        public ObservableCollection<ContextItemViewModel> UsedContext
        {
            get { return _usedContext; }
        }
    }

    /// <summary>
    /// One row per context. The private constructor means rows are made only through Create, which
    /// ties each row to its parent.
    /// </summary>
    public class ContextItemViewModel : ViewModelBase
    {
        private bool _hasDrillDown;
        private bool _isSelected;
        private string _title;
        private bool _isRemoveConfirmationOpen;
        private ContextItemViewModel(DrillDownContextSelectorViewModel parent)
        {
            Parent = parent;
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                Set(() => IsSelected, ref _isSelected, value);
                // Only a change to true notifies the parent; false is set by the parent itself
                // when it deselects the previous row.
                if (value)
                {
                    Parent.OnSelectionChanged(this);
                }
            }
        }

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        private DrillDownContextSelectorViewModel Parent { get; set; }

        public bool HasDrillDown
        {
            get { return _hasDrillDown; }
            set { Set(() => HasDrillDown, ref _hasDrillDown, value); }
        }

        public RelayCommand CancelRemoveCommand
        {
            get { return new RelayCommand(() => { IsRemoveConfirmationOpen = false; }); }
        }

        /// <summary>
        /// Opens the confirmation and does not remove anything. Removal happens in
        /// ConfirmDrillDownCommand, while CancelRemoveCommand only closes the confirmation. The
        /// command is enabled only while HasDrillDown is true.
        /// </summary>
        public RelayCommand RemoveDrillDownCommand
        {
            get { return new RelayCommand(() =>
            {
                IsRemoveConfirmationOpen = true;
                RaisePropertyChanged(() => HasDrillDown);
            }, () => HasDrillDown);
            }
        }

        public bool IsRemoveConfirmationOpen
        {
            get { return _isRemoveConfirmationOpen; }
            set
            {
                Set(() => IsRemoveConfirmationOpen, ref _isRemoveConfirmationOpen, value);
            }
        }

        public RelayCommand ConfirmDrillDownCommand
        {
            // Asks the parent to remove the drill down; this command does not change
            // IsRemoveConfirmationOpen itself.
            get { return new RelayCommand(() => { Parent.OnRemoveDrillDown(this); }); }
        }

        public AddDrillDownContext Context { get; set; }

        public bool IsMainContext { get; set; }

        /// <summary>
        /// HasDrillDown is true exactly when Info.GetDrillDown returns a drill down. Only those
        /// rows get a thumbnail loader, so DrillDownThumbnail is null for all other rows.
        /// </summary>
        public static ContextItemViewModel Create(AddDrillDownContext item, DrillDownContextSelectorViewModel parent, bool isMainContext)
        {
            var vm = new ContextItemViewModel(parent);
            vm.IsMainContext = isMainContext;
            vm.Context = item;
            vm.Title = item.Info.Title;
            var drillDown = item.Info.GetDrillDown();
            vm.HasDrillDown = drillDown != null;
            if (drillDown != null)
            {
                // The loader runs once, on the first read of DrillDownThumbnail, and Lazy caches
                // its result, including null. Missing or zero-length image data yields null. If
                // loading throws, the drill down's Thumbnail is cleared and null is returned.
                vm.Thumbnail = new Lazy<Thumbnail>(() =>
                {
                    try
                    {
                        if (drillDown.Thumbnail != null && drillDown.Thumbnail.ImageData != null && drillDown.Thumbnail.ImageData.Length != 0) 
                        {
                            return MVM.Projects.Thumbnail.Load(drillDown.Thumbnail);
                        }
                    }
                    catch (Exception) 
                    {
                        // thumbnail not available or invalid; not a big deal
                        drillDown.Thumbnail = null;
                    }
                    return null;
                });
            }
            return vm;
        }

        private Lazy<Thumbnail> Thumbnail { get; set; }

        public Thumbnail DrillDownThumbnail
        {
            get { return Thumbnail != null ? Thumbnail.Value : null; }
        }
    }
}
