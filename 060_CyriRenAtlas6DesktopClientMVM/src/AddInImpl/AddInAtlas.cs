/*
 * Connects the host's add-in contract to the desktop client's MainViewModel, which is resolved
 * from the IoC container each time it is used. Query results arrive through the IRunQuery
 * callbacks and become table, pivot, chart or text content. That content goes either into the
 * selected container or a newly created one (insert), or into the container found by the query's
 * title (refresh). Queries are looked up and saved through DocumentQueryManager, keyed by
 * ContentControlTitle; every writer sets the content Id to that same title so later lookups by
 * content Id succeed. The class also resolves queries, drill-down context and dependent queries
 * from a selection, lists available caches, and writes table edits (column moves, group changes,
 * format changes) back into the saved report definition.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;

using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.Report.Presentation;
using CyriRen.Atlas6.CommonClient.AddIn;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.DocumentQueryManager;
using CyriRen.Atlas6.Controls.MVM.Projects;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using CyriRen.Atlas6.Controls.MVM.RefreshLogic;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel;
using CommonServiceLocator;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace CyriRen.Atlas6.DesktopClient.MVM.AddInImpl
{
    /// <summary>
    /// Main addin interface
    /// </summary>
    public class AddInAtlas : IAddInAtlas, IRunQuery
    {
        /// <summary>
        /// Only stores the container. Main and the dialog service are resolved from it later, so
        /// the container must be able to supply MainViewModel before any other member runs.
        /// </summary>
        public AddInAtlas(ISimpleIoc ioc)
        {
            Ioc = ioc;
        }

        public ISimpleIoc Ioc { get; set; }

        #region IAddIn Members

        public void OnAtlasEnabled()
        {
            // Enabling and disabling are forwarded to the main view model; the initialized and
            // shutdown hooks do nothing in this host.
            Main.OnAtlasEnabled();
        }

        public void OnAtlasInitialized()
        {
        }

        public void OnAtlasDisabled()
        {
            Main.OnAtlasDisabled();
        }

        public void OnAtlasShutdown()
        {
        }

        public HostAppType HostApplicationType
        {
            get
            {
                // Constant value, independent of any loaded project or state.
                return HostAppType.FifthClient;
            }
        }

        public void SaveQueryInDocument(ClientQuery query)
        {
            // The title is the key under which GetQuery later finds the query from a content Id,
            // because the writers below set content Id to the same title.
            DocumentQueryManager.SaveQuery(query.ContentControlTitle, query);
        }

        public void OnDeleteControl(string controlName)
        {
        }

        public List<ClientQuery> GetQueriesAtSelection(object selection)
        {
            var queries = new List<ClientQuery>();

            // A container selection is resolved through the Id of its displayed content, and a
            // string selection is treated as a query name. Either branch adds at most one query,
            // so the list holds zero or one entries.
            var container = selection as IContentContainer;
            if (container != null)
                queries = GetQueriesInContainer(container);
            else if (selection is string)
            {
                var name = (string)selection;

                //strip off the equals sign at the beginning and end of the find parameter name.
                name = name.Replace("=", "");
                // Replace removes every '=' in the string, not only the ends. For example
                // "=Sales=" becomes "Sales", and "a=b" would become "ab".
                var query = DocumentQueryManager.GetQuery(name);

                if (query != null)
                {
                    queries.Add(query);
                }
            }

            // Queries are ordered lookups first, then formulas, then reports. A query matches an
            // entry only when GetPresentationType returns exactly that Type, because the
            // comparison uses == on Type objects.
            Type[] orderedQueryTypes =
            {
                 typeof(LookupPresentation),
                 typeof(FormulaPresentation),
                 typeof(ReportPresentationBase)
            };

            var ordered = orderedQueryTypes
                .SelectMany(type => queries.Where(q => q.GetPresentationType() == type))
                .ToList();

            // Queries that matched none of the ordered types are appended after the matched ones,
            // in their original order, so no query is dropped.
            return ordered.Concat(queries.Where(q => !ordered.Contains(q))).ToList();
        }

        public List<ClientQuery> GetQueriesInContainer(IContentContainer container)
        {
            var queries = new List<ClientQuery>();
            // Returns an empty list for a null container or one with nothing displayed. Lookup is
            // by the content Id, so at most one query comes back.
            if (container != null && container.DisplayedContent != null)
            {
                var id = container.DisplayedContent.Id;
                var query = DocumentQueryManager.GetQuery(id);
                if (query != null)
                    queries.Add(query);
            }

            return queries;
        }

        public List<CacheDefinition> GetAvailableCaches()
        {
            // Caches supplied through the startup options come from an optional delegate. A null
            // StartupOptions, a null delegate or a null return all yield an empty list.
            var memCache = Main.StartupOptions?.GetCacheDefinitions?.Invoke() ?? new List<CacheDefinition>();

            // Each saved query with a CachePresentation becomes a Cache data source whose name and
            // caption are both the query title. ToArray materialises the filtered queries before
            // the data sources are created.
            var caches = DocumentQueryManager.GetSavedQueries()
                .Where(q => q.Presentation is CachePresentation)
                .ToArray()
                .Select(c => new
                    {
                        Query = c,
                        Ds = DataSource.Create(DataSourceType.Cache, c.ContentControlTitle, c.ContentControlTitle),
                    })
                .ToDictionary(c => c.Ds, c => c.Query)
                .Select(pair => new { Cache = pair.Key, CacheQuery = pair.Value })
                .Select(i => new CacheDefinition(i.CacheQuery, i.Cache.Name, i.Cache, null))
                .ToList();

            // Merge rule: an in-memory cache is added only if no cache already in the list has its
            // name, so document caches win on a clash. Names already seen from memCache also block
            // later duplicates. For example, document caches {A} and memory caches {A, B, B} give
            // A (from the document) and one B.
            if (memCache.Any())
            {
                var cacheNameList = caches.Select(item => item.CacheName).ToList();

                foreach (var item in memCache)
                {
                    if (!cacheNameList.Contains(item.CacheName))
                    {
                        // The flag is set on the definition object returned by the delegate
                        // itself, marking caches that do not come from this document as read-only.
                        item.IsReadOnly = true;
                        cacheNameList.Add(item.CacheName);
                        caches.Add(item);
                    }
                }
            }

            return caches;
        }

        public IDocumentQueryManager DocumentQueryManager
        {
            get
            {
                // With no project loaded, every access constructs a separate manager instance, so
                // consecutive calls through this property do not share one object.
                if (Main.LoadedProject == null)
                    return new CyriRen.Atlas6.Controls.MVM.Projects.DocumentQueryManager();

                return Main.LoadedProject.DocumentQueryManager;
            }
        }

        /// <summary>
        /// Returns a context for the saved query behind the selected container, including the
        /// selected table column or chart series when present. Without a query, it builds a name
        /// context from a content Id. Returns null when there is neither a query nor a content Id.
        /// </summary>
        public DrillDownContext GetDrillDownContext(object selection)
        {
            var container = selection as IContentContainer;
            var query = GetQueriesInContainer(container).FirstOrDefault();
            var content = container?.DisplayedContent;
            var table = content as TableContentViewModel;
            var chart = content as ChartContentViewModel;

            ReportColumn column = null;
            Series series = null;

            if (table != null &&
                query != null)
            {
                var selectedColumn = table.SelectedColumn;
                if (selectedColumn != null)
                {
                    // Maps the UI column to the report column by exact, case-sensitive name. If no
                    // report column has that name, column stays null and the context carries only
                    // the query.
                    column = query.Report.GetAllColumns().FirstOrDefault(col => col.Name.Equals(selectedColumn.Name));
                }
            }

            if (chart != null &&
                query != null &&
                chart.Selection != null)
            {
                series = chart.Selection.Series;
            }

            DrillDownContext result = null;
            if (query != null)
            {
                result = new DrillDownContext
                {
                    Query = query,
                    Column = column,
                    Series = series
                };

            }
            else if (content != null && !string.IsNullOrEmpty(content.Id))
            {
                // Fallback for content that has an Id but no saved query. When the Id also names a
                // project known to the manager, that project is attached as a Dataview context
                // query.
                var name = new NameContext(content.Id);
                var loadedProject = DocumentQueryManager.GetProject(name.Name);
                if (loadedProject != null)
                {
                    name.ContextQueries.Add(new Dataview(loadedProject));
                }
                result = new DrillDownContext();
                result.Names.Add(name);
            }

            return result;
        }

        /// <summary>
        /// Builds a fresh table view model from the ReportWriter output, either the data layout or
        /// the error layout. The explicit cast of query.Report to ReportPresentation throws
        /// InvalidCastException if the report is a different non-null type; WriteReport calls this
        /// only for ReportPresentation queries.
        /// </summary>
        private TableContentViewModel GenerateReportViewModel(ClientQuery query, IQueryResult result, bool isError)
        {
            var reportWriter = new ReportWriter();
            if (!isError)
                reportWriter.Write(query, result);
            else
                reportWriter.WriteError(query);

            var reportTable = reportWriter.DataTable;
            var columns = reportWriter.ReportColumns;
            var groups = reportWriter.Groups;


            // The Id is set to the query title so that GetQueriesInContainer and
            // UpdateQueryFromContent can find the query again from this content.
            var viewModel = new TableContentViewModel(reportTable, columns, groups)
            {
                Id = query.ContentControlTitle,
                ReportBinding = (ReportPresentation)query.Report,
                TableStyle = {
                    IsInteractive = query.Report.Style.IsInteractive
                }
            };

            return viewModel;
        }

        public void SelectContentNode(IContentContainer node)
        {
            // Requires a loaded project, because LoadedProject is dereferenced without a check.
            // Selection is skipped when no page is active.
            var activePage = Main.LoadedProject.ActivePage;
            if (activePage != null)
                activePage.ActiveLayout.SelectedItem = node;
        }

        public IList<ClientQuery> GetQueriesAffectedByValueChange(object selection)
        {
            return GetDependentQueries(selection);
        }

        /// <summary>
        /// The name comes from a parameter's Name, a text content's Id, or a container's displayed
        /// content Id; any other selection yields an empty list. A new dependency graph is built
        /// over all saved queries on every call, and the query named by the selection is removed
        /// from its own dependents.
        /// </summary>
        public List<ClientQuery> GetDependentQueries(object selection)
        {
            string name = string.Empty;
            if (selection is DocumentParameter)
                name = (selection as DocumentParameter).Name;
            else if (selection is TextContentViewModel)
                name = (selection as TextContentViewModel).Id;
            else if (selection is IContentContainer)
            {
                var displayedContent = (selection as IContentContainer).DisplayedContent;
                if (displayedContent != null)
                    name = displayedContent.Id;
            }

            if (!string.IsNullOrEmpty(name))
            {
                var queries = DocumentQueryManager.GetSavedQueries();
                var graph = CreateQueryDependencyGraph();
                graph.Load(queries);

                var dependents = graph.FindDependents(new[] {name});
                var self = graph.GetQueryByName(name);
                if (self != null)
                    dependents.Remove(self);

                return dependents;
            }

            return new List<ClientQuery>();
        }

        private void InsertRefreshReport(ClientQuery query, IQueryResult result, string error, bool isRefresh)
        {
            IContentContainer container;

            // Any non-empty error text switches the writers to their error layout. The error
            // string is assigned to the container afterwards, so a successful run replaces an
            // earlier error with the value passed here.
            var isError = !string.IsNullOrEmpty(error);
            if (isRefresh)
                container = RefreshReportResult(query, result, isError);
            else
                container = InsertReportResult(query, result, isError);
    
            // Refresh returns null when no container has the query's title; in that case nothing
            // is written and the error is dropped.
            if (container != null)
                container.Error = error;
        }

        private IContentContainer InsertReportResult(ClientQuery query, IQueryResult result, bool isError)
        {
            // Insert targets the selected content if there is one, otherwise a newly created
            // container.
            var container = Main.AddInCore.GetSelectedContent() ?? Main.AddInCore.CreateContentContainer();
            // When the target container shows no saved query (a new container, or content without
            // a query), the report's stored style is switched to non-interactive before writing.
            // This changes the query object itself, not only the view.
            if (!GetQueriesInContainer(container).Any() && query.Presentation is ReportPresentationBase)
            {
                query.Report.Style.IsInteractive = false;
            }
            WriteReport(query, result, container, isError);
            SelectContentNode(container);

            return container;
        }

        private IContentContainer RefreshReportResult(ClientQuery query, IQueryResult result, bool isError)
        {
            // Refresh looks up the container by query title in the loaded project and never
            // creates one.
            var container = Main.AddInCore.GetContentContainer(query.ContentControlTitle, Main.LoadedProject);
            if (container != null)
            {
                WriteReport(query, result, container, isError);
            }

            return container;
        }

        public void WriteReport(ClientQuery query, IQueryResult result, IContentContainer container, bool isError)
        {

            // Only ReportPresentationBase presentations get past this check. The final else below
            // also throws for any such presentation that is neither a ReportPresentation nor a
            // PivotPresentation.
            if (!(query.Presentation is ReportPresentationBase))
                throw new NotSupportedException("Unsupported report type: " + query.GetPresentationType());

            ContentViewModelBase content;

            if (query.Presentation is ReportPresentation)
            {
                var table = container.DisplayedContent as TableContentViewModel;
                var viewModel = GenerateReportViewModel(query, result, isError);
                // If the container already shows a table without sparklines, its ApplyStyle is
                // called with the new view model before the new one replaces it. Tables with
                // sparklines skip this step.
                if (table != null && !table.HasSparklines)
                    table.ApplyStyle(viewModel);
                content = viewModel;
            }
            else if (query.Presentation is PivotPresentation)
            {
                var presentation = (PivotPresentation)query.Presentation;

                // A tabular pivot is rendered as a flat table by SparkPivotWriter; every other
                // layout goes through GeneratePivotViewModel as a PivotViewModel.
                if (presentation.Style.Layout == ReportLayout.Tabular)
                {
                    var table = container.DisplayedContent as TableContentViewModel;

                    TableContentViewModel viewModel;
                    var writer = new SparkPivotWriter();
                    if (isError)
                        viewModel = writer.WriteError(query);
                    else
                    {
                        viewModel = writer.Write(result, query);
                        // ReportBinding is set only on the success path. The Id below is set in
                        // both cases so the query stays findable after an error.
                        viewModel.ReportBinding = presentation;
                    }

                    if (table != null)
                        table.ApplyStyle(viewModel);

                    content = viewModel;
                    content.Id = query.ContentControlTitle;
                }
                else
                {
                    content = GeneratePivotViewModel(query, result, isError);
                }
            }
            else
            {
                throw new NotSupportedException("Unsupported presentation type: " + query.GetPresentationType());
            }

            // The new content replaces whatever the container showed; the old view model is only
            // consulted for ApplyStyle above.
            container.DisplayedContent = content;

            if (container is DiagramNodeViewModel)
            {
                var node = (DiagramNodeViewModel)container;
                // Sizes of zero or less fall back to 320 by 240, and positive sizes are kept. For
                // example, width 0 and height 500 give 320 by 500.
                node.Width = node.Width <= 0 ? 320 : node.Width;
                node.Height = node.Height <= 0 ? 240 : node.Height;
            }
        }

        private static ContentViewModelBase GeneratePivotViewModel(ClientQuery query, IQueryResult result, bool isError)
        {
            // The cast assumes the caller has already established that the presentation is a
            // PivotPresentation, as WriteReport does.
            var presentation = (PivotPresentation)query.Presentation;

            var writer = new PivotWriter();
            if (!isError)
            {
                writer.Write(query, result);
            }
            else
            {
                writer.WriteError(query);
            }

            // One value column asking for a matrix total is enough to show that grand total for
            // the whole pivot.
            var showGrandTotalColumns = presentation.ValueColumns.Any(column => column.ShowMatrixTotalColumn);
            var showGrandTotalRows = presentation.ValueColumns.Any(column => column.ShowMatrixTotalRow);

            // Side, top and value columns are copied into new lists from the writer. The field
            // list is shown only for interactive styles.
            var viewModel = new PivotViewModel(writer.DataTable, writer.SideColumns.ToList(), writer.TopColumns.ToList(),
                writer.ValueColumns.ToList())
            {
                Id = query.ContentControlTitle,
                IsFieldListVisible = presentation.Style.IsInteractive,
                ReportLayout = presentation.Style.Layout,
                ShowGrandTotalColumns = showGrandTotalColumns,
                ShowGrandTotalRows = showGrandTotalRows,
            };


            return viewModel;
        }

        private void InsertRefreshChart(ClientQuery query, IQueryResult result, string error, bool isRefresh)
        {
            // Unlike reports, the error does not change how the chart is built; the result is
            // passed to the chart writer either way and the error is only stored on the container.
            IContentContainer container;
            if (isRefresh)
                container = RefreshChartResult(query, result);
            else
                container = InsertChartResult(query, result);
            if (container != null)
                container.Error = error;
        }

        private IContentContainer InsertChartResult(ClientQuery query, IQueryResult result)
        {
            // Same target rule as reports: the selected content if any, otherwise a new container.
            var container = Main.AddInCore.GetSelectedContent() ?? Main.AddInCore.CreateContentContainer();

            WriteChart(query, result, container);
            SelectContentNode(container);

            return container;
        }

        public void WriteChart(ClientQuery query, IQueryResult result, IContentContainer container)
        {
            // Default sizing happens here before the content is set, whereas WriteReport sizes the
            // node after setting it.
            if (container is DiagramNodeViewModel)
            {
                var node = (DiagramNodeViewModel)container;
                node.Width = node.Width <= 0 ? 320 : node.Width;
                node.Height = node.Height <= 0 ? 240 : node.Height;
            }
            // A new chart view model is created on every write, replacing any previous content,
            // and it is titled with the query title.
            var content = ChartContentViewModel.Create(query, result)
                .SetTitle(query.ContentControlTitle);
            container.DisplayedContent = content;
          
        }

        private IContentContainer RefreshChartResult(ClientQuery query, IQueryResult result)
        {
            // Returns null when no container carries the query title, in which case nothing is
            // written.
            var container = Main.AddInCore.GetContentContainer(query.ContentControlTitle, Main.LoadedProject);
            if (container != null)
            {
                WriteChart(query, result, container);
            }

            return container;
        }

        private void InsertRefreshFormula(ClientQuery query, string result, string error, bool isRefresh)
        {
            IContentContainer container;
            if (isRefresh)
                container = RefreshFormulaResult(query, result);
            else
                container = InsertFormulaResult(query, result);
            if (container != null)
                container.Error = error;
        
            // On insert the node is selected once more after its error has been assigned.
            if (!isRefresh)
                SelectContentNode(container);
        }

        private void InsertRefreshLookup(ClientQuery query, string error, bool isRefresh)
        {
            IContentContainer container;
            // Insert uses the selected content or a new container; refresh only looks the existing
            // container up by title.
            if (!isRefresh)
                container = Main.AddInCore.GetSelectedContent() ?? Main.AddInCore.CreateContentContainer();
            else
                container = Main.AddInCore.GetContentContainer(query.ContentControlTitle, Main.LoadedProject);

            if (container != null)
            {
                // The lookup's values are not written here. The container only gets a text content
                // with Id set to the query title, and "*" appears as its text on first insert.
                WriteLookup(query, "*", container, isRefresh);
                container.Error = error;
            }
            
            if (!isRefresh)
                SelectContentNode(container);
        }

        /// <summary>
        /// Resolved from the container on every access rather than cached, so it always reflects
        /// the container's current registration.
        /// </summary>
        public MainViewModel Main => Ioc.GetInstance<MainViewModel>();

        /// <summary>
        /// Inserts the formula result content for a given formula query.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="result"></param>
        private IContentContainer InsertFormulaResult(ClientQuery query, string result)
        {
            var container = Main.AddInCore.GetSelectedContent() ?? Main.AddInCore.CreateContentContainer();
            WriteFormula(query, result, container);
            SelectContentNode(container);
            return container;
        }

        public void WriteFormula(ClientQuery query, string result, IContentContainer container)
        {
            // Existing text content in the container is reused so its view model survives;
            // otherwise a new one comes from AddInCore.
            var value = container.DisplayedContent as TextContentViewModel ?? CreateTextContent();

            // The Id ties the text back to the formula query through GetQuery(content.Id).
            value.Id = query.ContentControlTitle;
            value.Text = result;

            container.DisplayedContent = value;
        }

        /// <summary>
        /// Inserts the lookup formula result content for a given formula query.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="defaultValue"></param>
        /// <param name="container"></param>
        /// <param name="isRefresh"></param>
        public void WriteLookup(ClientQuery query, string defaultValue, IContentContainer container, bool isRefresh)
        {
            var lookupText = container.DisplayedContent as TextContentViewModel ?? CreateTextContent();

            lookupText.Id = query.ContentControlTitle;
            // The default is written only on insert and only into empty text, so a refresh keeps a
            // value already chosen through InsertLookupValue.
            if (!isRefresh && string.IsNullOrEmpty(lookupText.Text))
            {
                lookupText.Text = defaultValue;
            }

            container.DisplayedContent = lookupText;
        }

        private TextContentViewModel CreateTextContent()
        {
            return Main.AddInCore.CreateTextContent();
        }

        private IContentContainer RefreshFormulaResult(ClientQuery query, string result)
        {
            var container = Main.AddInCore.GetContentContainer(query.ContentControlTitle, Main.LoadedProject);
            if (container != null)
            {
                WriteFormula(query, result, container);
            }

            return container;
        }

        public void InsertLookupValue(ClientQuery query, object control, string value)
        {
            // Acts only on a container that shows text content; anything else is ignored. A null
            // value becomes an empty string.
            var container = control as IContentContainer;
            if (container != null)
            {
                var textContent = container.DisplayedContent as TextContentViewModel;
                if (textContent != null)
                {
                    textContent.Text = value ?? "";
                }
            }
        }

        /// <summary>
        /// Returns the query runner
        /// </summary>
        /// <returns></returns>
        public RunQueryBase GetQueryRunner() => new RunQuery(this);

        /// <summary>
        /// Start desktop client from windows
        /// </summary>
        /// <param name="options">Start up parameters</param>
        public void StartDesktopClient(DesktopClientStartOptions options)
        {
            // The dialog service is resolved from the container at call time and receives the
            // options unchanged.
            Ioc.GetInstance<IDialogService>().StartDesktopClient(options);
        }

        void IRunQuery.InsertReport(ClientQuery query, IQueryResult result, string error, bool isRefreshing)
        {
            // The explicit IRunQuery implementations route the runner's callbacks to the
            // insert/refresh helpers and are reachable only through the interface.
            InsertRefreshReport(query, result, error, isRefreshing);
        }

        void IRunQuery.InsertChart(ClientQuery query, IQueryResult result, string error, bool isRefreshing)
        {
            InsertRefreshChart(query, result, error, isRefreshing);
        }

        void IRunQuery.InsertFormula(ClientQuery query, string formula, string error, bool isRefreshing)
        {
            InsertRefreshFormula(query, formula, error, isRefreshing);
        }

        void IRunQuery.InsertLookup(ClientQuery query, string error, bool isRefreshing)
        {
            InsertRefreshLookup(query, error, isRefreshing);
        }


        /// <summary>
        /// Always true for this host.
        /// </summary>
        public bool IsMasterDetailRefreshSupported => true;

        /// <summary>
        /// Returns the query runner for DragAndDrop
        /// <param name="dropInfo">DropInfo passed at the moment of dropping for the runner</param>
        /// </summary>
        /// <returns></returns>
        public RunQueryBase GetDropRunner(IDropInfo dropInfo) => new RunQuery(new DropRunQuery(this, dropInfo));


        public void OnRenameControl(string oldName, string newName)
        {
        }

        /// <summary>
        /// Returns the style inspectors available based on current selection
        /// </summary>
        /// <returns></returns>
        public List<IStyleInspector> GetStyleInspectors()
        {
            // The active project inspector comes first when present, then at most one inspector
            // for each of the image, PDF and RTF content types shown in the selected container.
            List<IStyleInspector> inspectors = new List<IStyleInspector>();

            if (Main.ActiveProjectInspector != null)
                inspectors.Add(Main.ActiveProjectInspector);

            IContentContainer contentContainer = Main.AddInCore.GetSelectedContent();
            if (contentContainer != null && contentContainer.DisplayedContent != null)
            {
                if (contentContainer.DisplayedContent is ImageContentViewModel)
                    inspectors.Add(new ImageStyleInspectorViewModel(contentContainer.DisplayedContent as ImageContentViewModel, Main.Controller));

                if (contentContainer.DisplayedContent is PdfContentViewModel)
                    inspectors.Add(new PdfContentStyleInspectorViewModel(contentContainer.DisplayedContent as PdfContentViewModel, Main.Controller));

                if (contentContainer.DisplayedContent is RtfContentViewModel)
                    inspectors.Add(new RtfContentStyleInspectorViewModel(contentContainer.DisplayedContent as RtfContentViewModel, Main.Controller));
            }
            return inspectors;
        }

        public void RemoveUnusedQueries()
        {
            // Collects the Ids of all controls that display content. The predicate passed on is
            // true exactly for query names still shown by some control.
            var names = Main.AddInCore.GetControls().Where(c => c.DisplayedContent != null).Select(c => c.DisplayedContent.Id).ToList();
            DocumentQueryManager.RemoveUnusedQueries(id => names.Contains(id));
        }

        /// <summary>
        /// This host supplies no local-table cache behaviour.
        /// </summary>
        public ICacheFromLocalTable LocalTableCacheBehaviour => null;


        public bool IsManualRefresh => false;
        public IAddInRefreshLogic GetRefreshLogic()
        {
            // A new refresh logic object bound to the current controller is created on each call.
            return new AddInRefreshLogic(Main.Controller);
        }

        public QueryDependencyGraph CreateQueryDependencyGraph()
        {
            // The graph uses AddInCore.ParseReference to read the references between queries.
            return new QueryDependencyGraph(Main.AddInCore.ParseReference);
        }

        public IEnumerable<IReplaceQueryConnections> GetReplaceConnectionQueries()
        {
            // Saved queries, upload queries and batch tasks are combined, nulls are dropped and
            // each item is wrapped. The Select is deferred, so the manager's lists are read only
            // when the caller enumerates. An empty array is returned when no project or manager
            // exists.
            if (Main.LoadedProject != null)
            {
                var doc = Main.LoadedProject.DocumentQueryManager;
                if (doc != null)
                {
                    return doc.GetSavedQueries().OfType<IQuery>()
                        .Concat(doc.GetUploadQueries())
                        .Concat(doc.GetBatchTasks())
                        .Where(q => q != null)
                        .Select(query => new ReplaceQueryConnections(query, doc));
                }
                return new ReplaceQueryConnections[0];
            }

            return new ReplaceQueryConnections[0];
        }

        public UploadTaskSplitter CreateUploadSplitter()
        {
            // Both constructor arguments are passed as null.
            return new UploadTaskSplitter(null, null);
        }

        public CacheOperationsBase CreateCacheOperations(IAtlasController atlas)
        {
            // Returns a new CacheOperations for the given controller on every call.
            return new CacheOperations(atlas);
        }

        public void UpdateQueryFromContent(ContainerContentChanged message)
        {
            // Null messages, containers or changes are ignored without error.
            if (message == null)
                return;

            var container = message.Container;
            if (container == null)
                return;

            var change = message.Change;
            if (change == null)
                return;

            // Each branch below edits the saved query's ReportPresentation to match the table
            // change, saves it under its title, and raises selection-changed for the container.
            // Out-of-range indexes or mismatched bindings end the method without saving.
            if (change is TableColumnMoved)
            {
                var columnMoved = (TableColumnMoved)change;

                var table = container.DisplayedContent as TableContentViewModel;
                if (table != null)
                {
                    var query = DocumentQueryManager.GetQuery(table.Id);
                    if (query != null)
                    {
                        var storedReport = table.ReportBinding as ReportPresentation;
                        if (storedReport != null && query.Presentation is ReportPresentation)
                        {
                            // Two reports take part: storedReport is the copy bound to the table,
                            // and report is the saved query's definition. A position found in the
                            // first is applied to the second, so both must keep the same column
                            // order.
                            var report = (ReportPresentation)query.Report;

                            // Table indexes are first checked against the table's output columns,
                            // then mapped to report columns through ColumnBinding. For example, if
                            // table columns 0 and 2 are bound to stored columns 1 and 3, report
                            // column 1 is moved to index 3.
                            if (columnMoved.FromIndex >= 0 && columnMoved.FromIndex < table.OutputColumns.Count &&
                                columnMoved.ToIndex >= 0 && columnMoved.ToIndex < table.OutputColumns.Count)
                            {
                                var movedReportColumn = table.OutputColumns[columnMoved.FromIndex].ColumnBinding;
                                var replacedReportColumn = table.OutputColumns[columnMoved.ToIndex].ColumnBinding;

                                var indexMoved = storedReport.OutputColumns.IndexOf(movedReportColumn);
                                var indexReplaced = storedReport.OutputColumns.IndexOf(replacedReportColumn);

                                // The stored positions are checked again against the saved
                                // report's column count before moving, since the two reports can
                                // differ in length.
                                if (indexMoved >= 0 && indexMoved < report.OutputColumns.Count && indexReplaced >= 0 && indexReplaced < report.OutputColumns.Count)
                                {
                                    report.OutputColumns.Move(indexMoved, indexReplaced);

                                    DocumentQueryManager.SaveQuery(query.ContentControlTitle, query);
                                    Main.AddInCore.OnSelectionChanged(container);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            else if (change is TableGroupAdded)
            {
                var groupAdded = (TableGroupAdded)change;

                var table = container.DisplayedContent as TableContentViewModel;
                if (table != null)
                {
                    var query = DocumentQueryManager.GetQuery(table.Id);
                    if (query != null)
                    {
                        var storedReport = table.ReportBinding as ReportPresentation;
                        if (storedReport != null && query.Presentation is ReportPresentation)
                        {
                            var report = (ReportPresentation)query.Report;
                            var column = groupAdded.Column;
                            if (column != null && column.ColumnBinding != null)
                            {
                                var columnToGroup = column.ColumnBinding;

                                var index = storedReport.OutputColumns.IndexOf(columnToGroup);
                                // The grouped column is taken out of the output columns and
                                // becomes the only header column of a new group. That group is
                                // inserted at the index the table reported.
                                if (index >= 0 && index < report.OutputColumns.Count)
                                {
                                    var storedReportColumn = report.OutputColumns[index];
                                    report.OutputColumns.Remove(storedReportColumn);

                                    var reportGroup = new ReportGroup();
                                    reportGroup.HeaderColumns.Add(storedReportColumn);

                                    report.Groups.Insert(groupAdded.InsertIndex, reportGroup);

                                    DocumentQueryManager.SaveQuery(query.ContentControlTitle, query);
                                    Main.AddInCore.OnSelectionChanged(container);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            else if (change is TableGroupRemoved)
            {
                var groupRemoved = (TableGroupRemoved)change;

                var table = container.DisplayedContent as TableContentViewModel;
                if (table != null)
                {
                    var query = DocumentQueryManager.GetQuery(table.Id);
                    if (query != null && table.ReportBinding != null && query.Presentation is ReportPresentation)
                    {
                        // Removing a group returns its header columns to the end of the output
                        // columns, not to their earlier positions. For example, output [A, B] with
                        // group header [Region] becomes [A, B, Region].
                        var report = (ReportPresentation)query.Report;
                        var index = groupRemoved.GroupIndex;
                        if (index >= 0 && index < report.Groups.Count)
                        {
                            var reportGroup = report.Groups[index];
                            report.OutputColumns.AddRange(reportGroup.HeaderColumns);
                            report.Groups.Remove(reportGroup);

                            DocumentQueryManager.SaveQuery(query.ContentControlTitle, query);
                            Main.AddInCore.OnSelectionChanged(container);
                            return;
                        }
                    }
                }
            }
            else if (change is TableGroupMoved)
            {
                var groupMoved = (TableGroupMoved)change;

                var table = container.DisplayedContent as TableContentViewModel;
                if (table != null && table.ReportBinding != null)
                {
                    var query = DocumentQueryManager.GetQuery(table.Id);
                    if (query != null && query.Presentation is ReportPresentation)
                    {
                        var report = (ReportPresentation)query.Report;

                        // Both group positions are checked against the saved report's group count
                        // before the move.
                        if (groupMoved.MoveFrom >= 0 && groupMoved.MoveFrom < report.Groups.Count &&
                            groupMoved.MoveTo >= 0 && groupMoved.MoveTo < report.Groups.Count)
                        {
                            report.Groups.Move(groupMoved.MoveFrom, groupMoved.MoveTo);

                            DocumentQueryManager.SaveQuery(query.ContentControlTitle, query);
                            Main.AddInCore.OnSelectionChanged(container);
                            return;
                        }
                    }
                }
            }
            else if (change is TableColumnFormatChanged)
            {
                var columnFormatChanged = (TableColumnFormatChanged)change;
 
                var table = container.DisplayedContent as TableContentViewModel;
                if (table != null)
                {
                    var storedReport = table.ReportBinding as ReportPresentation;
                    if (storedReport != null)
                    {
                        var query = DocumentQueryManager.GetQuery(table.Id);
                        if (query != null && query.Presentation is ReportPresentation)
                        {
                            var report = (ReportPresentation) query.Report;
                            var column = columnFormatChanged.Column;
                            var columnToFormat = column.ColumnBinding;

                            if (columnToFormat != null)
                            {
                                // The column's position is found in the table-bound report and
                                // applied to the saved report, the same mapping used for column
                                // moves.
                                var index = storedReport.OutputColumns.IndexOf(columnToFormat);
                                if (index >= 0 && index < report.OutputColumns.Count)
                                {
                                    // Only the format string is copied to the saved column; its
                                    // other properties stay as they were.
                                    report.OutputColumns[index].FormatString = column.FormatString;

                                    DocumentQueryManager.SaveQuery(query.ContentControlTitle, query);
                                    Main.AddInCore.OnSelectionChanged(container);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    #endregion
}
