/*
 * Runs one scheduled workbook from start to finish. It opens a working copy with both an Aspose
 * workbook and a DocumentManager, can rerun the stored queries in dependency order, then refreshes
 * or converts atlas formulas cell by cell. After that it can recalculate, strip atlas content, and
 * finally save to an output path or discard the work. Run drives every step, and Open must run
 * first because it sets Workbook and WorkingFile and syncs the queries. Listeners receive begin
 * and end events, status text and exceptions, and errors during a run are reported to them rather
 * than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CyriRen.Atlas6.Common.Extensions;
using Aspose.Cells;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.Reporter.API;
using CyriRen.Atlas6.Scheduler.MVM.Reporter.Hosts.FormulaRunner;
using CyriRen.Atlas6.Scheduler.MVM.Reporter.Hosts.Reporting;
using CyriRen.Atlas6.Scheduler.MVM.Reporter.Listeners;
using CyriRen.Atlas6.WebExtensions;
using AtlasReporting = CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting.Reporting;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter
{
    public class RunWorkbook : IDisposable
    {
        /// <summary>
        /// Invoked only by RunReportQuery, after references are resolved and before the union query
        /// runs, so a handler can adjust the query that is actually executed.
        /// </summary>
        public Action<ClientQuery> PreprocessQuery { get; set; }

        /// <summary>
        /// Pairs a found cell with the atlas formulas parsed from its formula text;
        /// FindAtlasFormulaCells orders the list with cache formulas first.
        /// </summary>
        private class CellFormulaFindResult
        {
            public CellFormulaFindResult(Cell cell, List<IAtlasFormulaParseResult> formulas)
            {
                Cell = cell;
                Formulas = formulas;
            }

            public Cell Cell { get; set; }
            public List<IAtlasFormulaParseResult> Formulas { get; set; }
        }

        public RunWorkbookListenerManager ListenerManager { get; } = new RunWorkbookListenerManager();

        /// <summary>
        /// Nothing is opened here; the callback is only called later from Open, receiving the
        /// original file name and returning the file that is actually opened and modified.
        /// </summary>
        public RunWorkbook(IAtlasClientService client, WorkbookEntry workbookEntry,
            Func<string, FileInfo> createTempFileCallback)
        {
            Client = client;
            WorkbookEntry = workbookEntry;
            CreateTempFileCallback = createTempFileCallback;
            DocumentManager = new DocumentManager();

            ListenerManager.AddListener(new RunWorkbookListenerHistoryLogger());

            QueryToFormulaBuilder = new QueryToFormulaBuilder();
            FormulaToQueryBuilder = new RunWorkbookFormulaToQueryBuilder(DocumentManager, Client);
        }

        /// <summary>
        /// This one builder, with its entity cache, is shared by calculation, the formula runner
        /// hosts and InsertNativeFormula.
        /// </summary>
        private FormulaToQueryBuilder QueryBuilder => FormulaToQueryBuilder.Builder;
        private RunWorkbookFormulaToQueryBuilder FormulaToQueryBuilder { get; }
        private QueryToFormulaBuilder QueryToFormulaBuilder { get; }

        private IAtlasClientService Client { get; }

        public WorkbookEntry WorkbookEntry { get; }

        public Func<string, FileInfo> CreateTempFileCallback { get; set; }
        private DocumentManager DocumentManager { get; }

        /// <summary>
        /// WorkingFile stays null until Open, and OutputFileName stays null unless saving is
        /// reached, so OnEndRun receives null after a cancelled or failed run.
        /// </summary>
        private FileInfo WorkingFile { get; set; }
        private AsposeWorkbook Workbook { get; set; }
        private string OutputFileName { get; set; }

        private void Open()
        {
            Workbook = new AsposeWorkbook();

            WorkingFile = CreateTempFileCallback(OriginalFileName);
            Workbook.Open(WorkingFile);

            // The Aspose workbook and DocumentManager both open the same working file; Save writes
            // the workbook first and applies DocumentManager changes afterwards.
            DocumentManager.Open(WorkingFile);

            // WorkbookEntry.Queries, which GetSortedXMLQueries reads, reflects the queries stored
            // in the opened document only after this sync.
            WorkbookEntry.SynchronizeQueries(this.DocumentManager.GetQueries());
        }

        private string OriginalFileName => WorkbookEntry.OriginalFile;

        /// <summary>
        /// Supplies the FormulaToQueryBuilder with an entity resolver that caches lookups for the
        /// lifetime of this instance.
        /// </summary>
        private class RunWorkbookFormulaToQueryBuilder
        {
            public RunWorkbookFormulaToQueryBuilder(DocumentManager documentManager, IAtlasClientService client)
            {
                Builder = new FormulaToQueryBuilder(
                    (connection, table) => EntityByName(client, connection, table),
                    documentManager.FindProject);
            }

            public FormulaToQueryBuilder Builder { get; }

            private Dictionary<string, Entity> EntitiesByNameCache { get; } = new Dictionary<string, Entity>(StringComparer.InvariantCultureIgnoreCase);

            private Entity EntityByName(IAtlasClientService client, string connectionName, string tableName)
            {
                // Key joins both names with an underscore, e.g. "Sales" and "Orders" give
                // "Sales_Orders", compared case-insensitively; only non-null results are cached,
                // so a failed lookup is retried on every request.
                var entityByNameCacheKey = string.Format("{0}_{1}", connectionName, tableName);
                if (EntitiesByNameCache.TryGetValue(entityByNameCacheKey, out var resolvedEntity)) return resolvedEntity;

                resolvedEntity = client.EntityByName(connectionName, tableName);
                if (resolvedEntity != null)
                {
                    EntitiesByNameCache[entityByNameCacheKey] = resolvedEntity;
                }

                return resolvedEntity;
            }
        }

        /// <summary>
        /// Lazily yields every cell whose formula text contains searchText (case-insensitive),
        /// sheet by sheet; the caller filters further.
        /// </summary>
        private static IEnumerable<Cell> FindFormulas(Workbook workbook, string searchText)
        {
            var findOptions = new FindOptions();
            var cell = default(Cell);

            foreach (var sheet in workbook.Worksheets)
            {
                var cells = sheet.Cells;

                // Empty sheets are skipped; otherwise the search area spans the used range from
                // the minimum to the maximum row and column.
                if (cells.Count == 0) continue;

                var area = new CellArea();
                area.StartRow = cells.MinRow;
                area.StartColumn = cells.MinColumn;
                area.EndRow = cells.MaxRow;
                area.EndColumn = cells.MaxColumn;

                findOptions.SetRange(area);
                findOptions.CaseSensitive = false;
                findOptions.SearchNext = true;
                findOptions.LookInType = LookInType.Formulas;
                findOptions.LookAtType = LookAtType.Contains;

                // Passing the previously found cell as the start with SearchNext continues the
                // search after it; the loop ends when Find returns null.
                while ((cell = cells.Find(searchText, cell, findOptions)) != null)
                {
                    yield return cell;
                }
            }
        }

        /// <summary>
        /// Order of stages: open, optional manual calculation, optional query rerun, formula
        /// refresh, optional calculation, optional atlas removal, then save or discard.
        /// </summary>
        public void Run(RunProfile profile, CancellationToken cancelToken,
            GetOutputFileNameDelegate getOutputFilenameCallback, Predicate<QueryEntry> filterQuery = null)
        {
            ListenerManager.OnBeginRun(this, profile, OriginalFileName);
            // A null filter lets every query run.
            filterQuery = filterQuery ?? (c => true);

            try
            {
                Open();

                if (profile.IsForceManualCalculation)
                {
                    Workbook.IsManualCalculation = true;
                }

                if (profile.IsRefreshAtlas)
                {
                    // Dependency order means a query runs after any query it references.
                    var queries = GetSortedXMLQueries().ToList();

                    for (var i = 0; i < queries.Count; i++)
                    {
                        var queryEntry = queries[i];

                        // Filtered-out queries are skipped, but i still counts them, so with 10
                        // queries the status may read "Running X (3 of 10)" even if earlier ones
                        // were skipped.
                        if (!filterQuery.Invoke(queryEntry)) continue;

                        ListenerManager.RaiseStatus($"Running {queryEntry.Id} ({i + 1} of {queries.Count})");

                        // Cancellation is checked after the status is raised but before the begin
                        // event, so the query being cancelled gets no begin or end events.
                        if (cancelToken.IsCancellationRequested) break;

                        ListenerManager.OnBeginRunQuery(this, queryEntry);

                        // A failing query is reported to listeners and the loop continues with the
                        // next one.
                        try
                        {
                            RunQuery(queryEntry);
                        }
                        catch (Exception ex)
                        {
                            ListenerManager.OnQueryException(ex);
                        }
                        finally
                        {
                            ListenerManager.OnEndRunQuery(this, queryEntry);
                        }
                    }
                }

                // Called whatever the refresh setting is, because it also performs the UDF/native
                // conversions chosen in the profile.
                RefreshNativeFormulas(profile, cancelToken);

                if (profile.IsCalculateWorkbook)
                {
                    CalculateWorkbook(cancelToken);
                }

                if (profile.IsRemoveAtlas)
                {
                    RemoveAtlas(cancelToken);
                }

                // Cancellation at any earlier stage skips saving: no output file is written and
                // the working file is deleted.
                if (!cancelToken.IsCancellationRequested)
                {
                    OutputFileName = getOutputFilenameCallback(profile, OriginalFileName);
                    Save(profile);

                }
                else
                {
                    ListenerManager.OnWorkbookCancelled();
                  
                    Workbook.Dispose();

                    CleanupWorkingFile();
                   
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

                ListenerManager.OnWorkbookException(ex);

              
            }
            finally
            {
                // Status is cleared and OnEndRun fires on every path, including cancellation and
                // failure.
                ListenerManager.RaiseStatus(string.Empty);
                ListenerManager.OnEndRun(this, OutputFileName);
            }
        }

        /// <summary>
        /// Freezes atlas results: each cell found with an atlas formula gets its current value in
        /// place of its formula. Afterwards, all queries and projects are deleted from the
        /// document.
        /// </summary>
        private void RemoveAtlas(CancellationToken cancelToken)
        {
            foreach (var formulaFindResult in FindAtlasFormulaCells(cancelToken))
            {
                if (cancelToken.IsCancellationRequested) break;

                // Assigning Value to itself overwrites the formula with the last value it
                // produced.
                formulaFindResult.Cell.Value = formulaFindResult.Cell.Value;
            }

            DocumentManager.DeleteAllQueries();
            DocumentManager.DeleteAllProjects();
        }

        /// <summary>
        /// The "atlas6" text search is only a coarse filter; the parser decides which cells really
        /// hold atlas formulas. The sequence is lazy, so each enumeration searches the workbook
        /// again.
        /// </summary>
        private IEnumerable<CellFormulaFindResult> FindAtlasFormulaCells(CancellationToken cancelToken)
        {
            var formulaParser = new ExcelFormulaParser();
            foreach (var cell in FindFormulas(Workbook.Workbook, "atlas6"))
            {
                if (cancelToken.IsCancellationRequested) break;

                if (cell.IsFormula)
                {
                    var cellFormula = cell.Formula;
                    // Sorting on !IsCache puts cache formulas (false) before the others.
                    var atlasFormulas = formulaParser.ParseFormulaInOrder(cellFormula).OrderBy(q => !q.Formula.IsCache)
                        .ToList();
                    if (atlasFormulas.Any())
                    {
                        yield return new CellFormulaFindResult(cell, atlasFormulas);
                    }
                }
            }
        }

        private void CalculateWorkbook(CancellationToken cancelToken)
        {
            // Aspose evaluates the whole workbook and routes atlas functions to Atlas6Functions;
            // IgnoreError keeps a failing formula from aborting the calculation.
            Workbook.Workbook.CalculateFormula(new CalculationOptions
            {
                IgnoreError = true,
                CustomFunction = new Atlas6Functions(Client, QueryBuilder, cancelToken, ListenerManager)
            });
        }

        /// <summary>
        /// For each atlas formula cell, rewrites the atlas calls in the formula text according to
        /// the profile. The cell's formula and value are then written back once.
        /// </summary>
        private void RefreshNativeFormulas(RunProfile profile, CancellationToken cancelToken)
        {
            var isRefresh = profile.IsRefreshAtlas;
            var isConvertToUDFFormula = profile.IsConvertToUDFFormula;
            var isConvertToNativeFormula = profile.IsConvertToNativeFormula;

            var formulaRunner = new SingleCellFormulaRunner(new AsposeFormulaRunnerHost(DocumentManager,
                Client, Workbook, QueryBuilder));

            const int batchProgressMod = 100;
            var batchProgress = 0;
            // Materialised so the total count is known for progress messages.
            var findResult = FindAtlasFormulaCells(cancelToken).ToList();

            foreach (var workbookFormulaCells in findResult.GroupBy(cell => cell.Cell.Worksheet))
            {
                if (cancelToken.IsCancellationRequested) return;

                var worksheet = workbookFormulaCells.Key;
                var worksheetEntry = Workbook.GetWorksheet(worksheet.Name);
                Workbook.SetActiveSheet(worksheetEntry);

                foreach (var cell in workbookFormulaCells)
                {
                    batchProgress++;
                    // With fewer than 100 formulas every cell reports progress; otherwise every
                    // 100th, e.g. 250 formulas report at 100 and 200.
                    if (findResult.Count < batchProgressMod || batchProgress % batchProgressMod == 0)
                    {
                        ListenerManager.RaiseStatus($"Calculating {batchProgress} of {findResult.Count} formula(s)");
                    }

                    // break leaves only the current sheet; the outer check then returns before the
                    // next sheet.
                    if (cancelToken.IsCancellationRequested) break;
                    // The untouched original text is kept for UDF conversion, while cellFormula
                    // accumulates each replacement.
                    var oldCellFormula = cell.Cell.Formula;
                    var cellFormula = oldCellFormula;
                    var atlasFormulas = cell.Formulas;

                    var atlasFormulaFound = false;
                    object cellValue = cell.Cell.Value;
                    if (atlasFormulas.Any())
                    {
                        var formulaRange = AsposeRange.Create(cell.Cell, Workbook.Workbook, Workbook.WorkbookEvents);

                        // Replacing from the rightmost start position keeps earlier positions
                        // valid, e.g. with formulas at positions 1 and 20, rewriting the one at 20
                        // first leaves position 1 unchanged.
                        foreach (var atlasFormula in atlasFormulas.OrderByDescending(item => item.Formula.FormulaRange.Start))
                        {
                            var nativeFormula = atlasFormula as NativeFormulaParseResult;
                            // UDF formulas are changed only when converting to native; otherwise
                            // they are left as they are.
                            if (atlasFormula is UDFFormulaParseResult && isConvertToNativeFormula)
                            {
                                cellFormula = InsertNativeFormula(formulaRange, atlasFormula, formulaRunner, cellFormula,
                                    isRefresh, cellValue, out cellValue);
                                atlasFormulaFound = true;
                            }
                            else if (nativeFormula != null)
                            {
                                atlasFormulaFound = true;
                                // Converting to UDF takes precedence over refresh for native
                                // formulas, and the value falls back to the cell's current value.
                                if (isConvertToUDFFormula)
                                {
                                    var udfFormula = ExcelFormulaParser.ConvertToUDFFormula(atlasFormula, oldCellFormula);
                                    cellFormula = atlasFormula.Formula.FormulaRange.ReplaceText(cellFormula, udfFormula);
                                    cellValue = cell.Cell.Value;
                                }
                                else if (isRefresh)
                                {
                                    cellFormula = InsertNativeFormula(formulaRange, atlasFormula, formulaRunner,
                                        cellFormula,
                                        true, cellValue, out cellValue);
                                }
                            }
                        }

                        // Cells where no formula qualified are not rewritten.
                        if (atlasFormulaFound)
                        {
                            cell.Cell.SetFormula(cellFormula, cellValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the updated formula text and passes the value to store through cellValue. With
        /// refresh it builds a query from the parsed formula: formula presentations run it and
        /// embed the result, while cache presentations use the content control title as the value.
        /// Without refresh it converts using the existing cell value.
        /// </summary>
        private string InsertNativeFormula(IFormulaRange range, IAtlasFormulaParseResult parsedFormula, SingleCellFormulaRunner formulaRunner, string cellFormula, bool isRefresh, object originalCellValue, out object cellValue)
        {
            var formulaRange = parsedFormula.Formula.FormulaRange;
            cellValue = originalCellValue;

            if (isRefresh)
            {
                var query = QueryBuilder.BuildAtlasFormulaQuery(
                        new[] { parsedFormula }, Workbook.EvaluateParameter,
                        DocumentManager.GetQuery)
                    .Select(result => result.Query).FirstOrDefault();
                // When no query is built, or the presentation is neither kind, the formula and
                // value come back unchanged.
                if (query != null)
                {
                    if (query.Presentation is FormulaPresentation)
                    {
                        var result = formulaRunner.RunFormulaQuery(query, range);
                        cellValue = result;
                        var nativeFormula = QueryToFormulaBuilder.BuildAtlasFormulaNative(query, result);
                        cellFormula = formulaRange.ReplaceText(cellFormula, nativeFormula);
                    }
                    else if (query.Presentation is CachePresentation)
                    {
                        var cacheName = query.ContentControlTitle;
                        cellValue = cacheName;
                        var nativeFormula = QueryToFormulaBuilder.BuildAtlasFormulaNative(query, cacheName);
                        cellFormula = formulaRange.ReplaceText(cellFormula, nativeFormula);
                    }

                    return cellFormula;
                }

                return cellFormula;
            }
            else
            {
                var nativeFormula =
                    ExcelFormulaParser.ConvertToNativeFormula(parsedFormula, cellFormula, originalCellValue);
                return formulaRange.ReplaceText(cellFormula, nativeFormula);
            }
        }

        /// <summary>
        /// Refresh updates the cached existence state before checking; nothing happens when Open
        /// never set WorkingFile.
        /// </summary>
        private void CleanupWorkingFile()
        {
            if (WorkingFile != null)
            {
                WorkingFile.Refresh();
                if (WorkingFile.Exists)
                {
                    WorkingFile.Delete();
                }
            }
        }

        private void RunQuery(QueryEntry queryEntry)
        {
            var query = queryEntry.Query.Clone();

            // Presentation types matching none of the cases are ignored, and
            // ReportPresentationBase is tested first.
            switch (query.Presentation)
            {
                case ReportPresentationBase _:
                    RunReportQuery(query);
                    break;
                case CachePresentation _:
                    RunCacheQuery(query);
                    break;
                case FormulaPresentation _:
                    RunFormulaQuery(query);
                    break;
            }
        }

        /// <summary>
        /// A missing named range only skips sheet activation. Local caches are built from workbook
        /// data whatever the resolve result. Remote caches need every reference resolved; otherwise
        /// the exception reaches Run as a query exception.
        /// </summary>
        private void RunCacheQuery(ClientQuery query)
        {
            var cache = Workbook.GetRange(query.ContentControlTitle);

            if(cache != null)
                Workbook.SetActiveSheet(cache.Worksheet);

            var referenceResolver = Workbook.GetReferenceResolver(DocumentManager);
            var resolveResult = referenceResolver.ResolveQuery(query, false);

            if (query.IsLocalCache())
            {
                RunLocalCache(query);
                return;
            }

            var error = string.Empty;

            if (!resolveResult.MissingReferences.Any())
            {
                Client.RunCacheQuery(query.UnionQuery);
                return;
            }

            error = resolveResult.GetError();
            throw new Exception($"Failed to refresh cache: {error}");
        }

        /// <summary>
        /// Builds the cache from the workbook table named by the first data source; the data is
        /// cast to List&lt;object[]&gt; for the client.
        /// </summary>
        private void RunLocalCache(ClientQuery query)
        {
            var ds = query.GetDataSources().First();
            var localTableName = ds.GetLocalTable();
            var schedulerCacheFromListObject = new SchedulerCacheFromListObject(Workbook);
            var localTableEntity = schedulerCacheFromListObject.GetLocalTableEntity(localTableName);
            var entity = localTableEntity.CreateLocalCacheEntity(query);
            var localTableData = schedulerCacheFromListObject.GetLocalTableData(localTableName, entity);
            Client.CreateCache(entity, (List<object[]>)localTableData.Data);
        }

        private void RunFormulaQuery(ClientQuery query)
        {
            var host = new AsposeFormulaRunnerHost(DocumentManager, Client, Workbook, QueryBuilder);
            // The same query serves as both the one to refresh and the previous query.
            var runQueryParameter = new RunQueryParameter(query).SetRefresh().SetPreviousQuery(query);
            var runner = new SingleCellFormulaRunner(host);
            runner.Run(runQueryParameter);
        }

        /// <summary>
        /// A report whose named range is missing is skipped silently.
        /// </summary>
        private void RunReportQuery(ClientQuery query)
        {
            var range = Workbook.GetRange(query.ContentControlTitle);
            if (range == null)
            {
                return;
            }
            Workbook.SetActiveSheet(range.Worksheet);

            var referenceResolver = Workbook.GetReferenceResolver(DocumentManager);

            var resolveResult = referenceResolver.ResolveQuery(query, false);

            PreprocessQuery?.Invoke(query);

            IQueryResult queryResult = null;
            var error = string.Empty;

            // With unresolved references the report is still written, with a null result and the
            // error text, so the sheet shows why it was not refreshed.
            if (!resolveResult.MissingReferences.Any())
            {
                queryResult = Client.RunUnionQuery(query.UnionQuery, true);
            }
            else
            {
                error = resolveResult.GetError();
            }

            var host = new AsposeAtlasReportingHost(Workbook.Workbook, DocumentManager);
            var reporting = new AtlasReporting(host);
            reporting.WriteReport(query, queryResult, true, error);
        }

        /// <summary>
        /// The workbook is saved and disposed before DocumentManager.Apply writes its changes, so
        /// the two never write the file at the same time. Any existing output is replaced and its
        /// directory created if needed. The working file is deleted in finally, and errors
        /// propagate to Run's handler.
        /// </summary>
        private void Save(RunProfile profile)
        {
            try
            {
                Workbook.Save();
                Workbook.Dispose();

                DocumentManager.Apply();

                if (profile.IsConvertQueriesToWebExtensions)
                {
                    Publish.Document(WorkingFile.FullName, DocumentManager.QueryEntries);
                }

                var output = new FileInfo(OutputFileName);

                if (WorkingFile != null)
                {
                    WorkingFile.Refresh();

                    if (WorkingFile.Exists)
                    {
                        output.Refresh();

                        if (output.Exists)
                        {
                            output.Delete();
                        }

                        if (output.Directory != null && !output.Directory.Exists)
                        {
                            output.Directory.Create();
                        }

                        WorkingFile.CopyTo(output.FullName);
                    }
                }
            }
            finally
            {
                CleanupWorkingFile();
            }
        }

        private IEnumerable<QueryEntry> GetSortedXMLQueries()
        {
            var entries = WorkbookEntry.Queries;
            // Keyed by query object; ToDictionary throws if two entries share the same query, and
            // the sorted queries are mapped back to their entries.
            var lookupQueryByEntry = entries.ToDictionary(entry => entry.Query);
            // References between queries are parsed with the Excel reference parser to build the
            // dependency order.
            var graph = new QueryDependencyGraph(AtlasReference.ParseExcel);
            graph.Load(entries.Select(q=>q.Query));
            var sortedQueries = graph.GetSortedQueries();

            return sortedQueries.Select(q => lookupQueryByEntry[q]);
        }

        /// <summary>
        /// Only the workbook is disposed here; the working file is removed by Save or on
        /// cancellation, not by Dispose.
        /// </summary>
        public void Dispose()
        {
            Workbook?.Dispose();
        }
    }
}
