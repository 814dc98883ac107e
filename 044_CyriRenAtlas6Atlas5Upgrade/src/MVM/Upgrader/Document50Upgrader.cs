/*
 * Converts Atlas 5 content in Excel workbooks, Word documents and single-query snippet files into
 * Atlas 6 form, recording every outcome in an UpgradedFileLog. For a workbook, custom XML parts
 * are read first: batch tasks and upload queries are rewritten at once, while client queries are
 * sorted into normal, cache-based and snapshot groups in a shared DocumentContext. Cell formulas
 * are rewritten next, and cache formulas may add defined names along the way. Cache-based queries
 * are then matched to defined names, snapshot queries are upgraded, and every collected upgraded
 * query is written back as a custom XML part. Word documents follow the same order but have no
 * formula step, so their cache-based queries only produce warnings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using CyriRen.Atlas6.Atlas5Upgrade.Atlas5;
using CyriRen.Atlas6.Atlas5Upgrade.Atlas6;
using CyriRen.Atlas6.Atlas5Upgrade.MVM.Structures;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Office;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;
using QueryType = CyriRen.Atlas40.AtlasCommon.QueryType;
using BatchTask = CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.BatchTask;
using DataSource = CyriRen.Atlas6.Common.PCL.Query.DataSource;
using DataSourceType = CyriRen.Atlas6.Common.PCL.DataSourceType;
using Dataview = CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.Dataview;
using AtlasQueryAttributeName = CyriRen.Atlas6.Common.PCL.AtlasQueryAttributeName;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM.Upgrader
{
    /// <summary>
    /// Each instance owns one DocumentContext and one log, and each public upgrade method adds to
    /// them, so results from every step gather in the same place.
    /// </summary>
    public class Document50Upgrader
    {
        /// <summary>
        /// Used when the cache cell has no defined name. For cell B5 this gives "CacheAtB5_Cache".
        /// </summary>
        private const string DefaultCacheNameFormat = "CacheAt{0}_Cache";

        /// <summary>
        /// Used when the default name is already taken. B5 with index 1 gives "CacheAtB51_Cache".
        /// </summary>
        private const string DefaultDuplicateCacheNameFormat = "CacheAt{0}{1}_Cache";

        /// <summary>
        /// Appended to an existing defined name that doesn't already end in "_cache". For example,
        /// "Sales" becomes "Sales_Cache".
        /// </summary>
        private const string DefaultCacheSuffixFormat = "{0}_Cache";

        /// <summary>
        /// Holds the query collections (UpgradedQueries, QueriesBasedOnCache,
        /// QueriesUsingSnapshots, SnapshotQueries). It is also handed to every Query50Upgrader made
        /// by CreateQueryUpgrader, so all steps read and write the same state.
        /// </summary>
        private readonly DocumentContext _documentContext;

        private readonly UpgradedFileLog _upgradedFileLog;

        /// <summary>
        /// The order of steps matters. Custom XML parts must be classified first so that the later
        /// steps have queries to work on. Formulas come before cache resolution because
        /// UpgradeCacheExcelFormula can add defined names that UpgradeQueriesBasedOnCacheWorkbook
        /// then reads. UpgradedQueries is written out last, after both cache and snapshot handling
        /// have had their chance to add to it.
        /// </summary>
        public void UpgradeWorkbook(WorkbookPart workbookPart)
        {
            ExcelDocPart doc = new ExcelDocPart(workbookPart);

            UpgradeCustomXmlParts(doc);
            // Besides rewriting cells, this step adds drill-down project parts and cache query
            // parts to the workbook.
            UpgradeFormulas(workbookPart);

            // Resolved cache queries are moved into UpgradedQueries here, so this step must run
            // before the write loop below.
            UpgradeQueriesBasedOnCacheWorkbook(workbookPart);

            // A fresh upgrader still sees the snapshot queries queued earlier, because it shares
            // DocumentContext.
            CreateQueryUpgrader().UpgradeQueriesUsingSnapshots();

            // Each queued query becomes its own custom XML part, titled with its
            // ContentControlTitle.
            foreach (ClientQuery query in DocumentContext.UpgradedQueries)
            {
                AddQueryToXml(doc, query);
            }
        }

        private UpgradedFileLog UpgradedFileLog
        {
            get { return _upgradedFileLog; }
        }

        private FileInfo SourceFile { get; set; }


        private DocumentContext DocumentContext
        {
            get { return _documentContext; }
        }


        /// <summary>
        /// TargetFile defaults to the source path, since workbooks and Word documents are upgraded
        /// in place. UpgradeSnippet replaces it with its own target.
        /// </summary>
        public Document50Upgrader(FileInfo sourceFile, UpgradedFileLog log)
        {
            _documentContext = new DocumentContext();
            _upgradedFileLog = log;
            SourceFile = sourceFile;
            UpgradedFileLog.TargetFile = SourceFile.FullName;
        }


        /// <summary>
        /// Each call returns a new upgrader with its own CurrentQueryLog and QueryContext, but the
        /// same DocumentContext. The connection-override settings are copied at the time of the
        /// call, so IsOverrideConnection and OverrideConnectionName must be set before any upgrade
        /// method runs.
        /// </summary>
        private Query50Upgrader CreateQueryUpgrader()
        {
            return new Query50Upgrader(UpgradedFileLog, DocumentContext)
            {
                IsOverrideConnection = IsOverrideConnection,
                OverrideConnectionName = OverrideConnectionName
            };
        }

        /// <summary>
        /// Loads the source file as a single Atlas 5 query, upgrades it into an AtlasSnippet and
        /// serializes that to targetFile. If loading returns null, nothing is written or logged. A
        /// query type that matches neither case list leaves the snippet empty, so no file is
        /// created and no log entry is added.
        /// </summary>
        public void UpgradeSnippet(string targetFile)
        {
            QueryImpl query = Atlas5Utility.LoadQuery(SourceFile.FullName);
            UpgradedFileLog.TargetFile = targetFile;

            Query50Upgrader queryUpgrader = CreateQueryUpgrader();


            if (query != null)
            {
                UpgradedQueryLog log = queryUpgrader.CurrentQueryLog;
                log.Type = query.QueryType.ToString();
                // The log name prefers Report and falls back to ContentControlTitle when Report is
                // null or empty.
                log.Name = string.IsNullOrEmpty(query.Report) ? query.ContentControlTitle : query.Report;

                AtlasSnippet snippet = new AtlasSnippet();
                try
                {
                    // Read and display query types go through UpgradeClientQuery. Import and
                    // upload types go through UpgradeUploadQuery.
                    switch (query.QueryType)
                    {
                        case QueryType.Array:
                        case QueryType.Attribute:
                        case QueryType.Balance:
                        case QueryType.Formula:
                        case QueryType.Inspector:
                        case QueryType.Lookup:
                        case QueryType.Multi:
                        case QueryType.Table:
                        case QueryType.Superlative:
                            ClientQuery query6 = queryUpgrader.UpgradeClientQuery(query);
                            snippet.Queries.Add(query6);
                            break;
                        case QueryType.BatchPlus:
                        case QueryType.BatchPlus2:
                        case QueryType.ImportBalance:
                        case QueryType.ImportJournals:
                        case QueryType.ImportTrialBalance:
                        case QueryType.UploadSpreadsheet:
                        case QueryType.UploadSpreadsheetPlus:
                            UploadQuery uploadQuery = queryUpgrader.UpgradeUploadQuery(query);
                            snippet.Queries.Add(uploadQuery);
                            break;
                    }

                    if (snippet.Queries.Any())
                    {
                        // Create truncates an existing target file, so no old trailing bytes
                        // remain after the new content.
                        using (var targetStream = File.Create(targetFile))
                        {
                            CommonClient.AtlasIO.Serialize(snippet, targetStream);
                            // This runs only after Serialize has returned. If serialization fails,
                            // control goes to the catch below, and the query is logged as ignored
                            // instead of upgraded.
                            UpgradedFileLog.UpgradedItems.Add(queryUpgrader.CurrentQueryLog);
                        }
                    }
                }
                catch (Exception e)
                {
                    queryUpgrader.CurrentQueryLog.Error = e.Message;
                    UpgradedFileLog.IgnoredItems.Add(queryUpgrader.CurrentQueryLog);
                }
            }
        }

        #region Custom XML Parts

        /// <summary>
        /// Walks every custom XML part in the document. Parts that aren't valid XML are left
        /// untouched and not logged. Atlas 6 snippet parts are removed without conversion. Every
        /// other part is deserialized as Atlas 5 content and either written back in its new form or
        /// queued in DocumentContext. A part is deleted after its loop pass only when it was a
        /// snippet or was marked upgraded.
        /// </summary>
        private void UpgradeCustomXmlParts(DocPartBase docPart )
        {
            foreach (var customXmlPart in docPart.GetCustomXmlParts())
            {
                if (Helper.IsValidXml(customXmlPart.GetStream()))
                {
                    // isUpgraded decides, at the end of the pass, whether the original part is
                    // deleted.
                    bool isUpgraded = false;
                    bool isSnippet = false;

                    string type;

                    using (var sr = new StreamReader(customXmlPart.GetStream()))
                    {
                        // The absolute path matches only a root Atlas element with a Report child,
                        // which is how an existing Atlas 6 snippet is recognized.
                        XElement element = XDocument.Load(sr).XPathSelectElement("/Atlas/Report");
                        if (element != null) //Atlas 6 Server Snippet
                        {
                            isSnippet = true;
                        }
                    }

                    if (!isSnippet)
                    {
                        StreamReader reader = new StreamReader(customXmlPart.GetStream());
                        try
                        {
                            // type receives a type string from the part. It is checked later to
                            // tell snapshot definitions apart from ordinary queries.
                            object customXml = Atlas5Utility.DeserializeCustomXmlPart(reader, out type);

                            // Each part gets a fresh upgrader, so CurrentQueryLog describes only
                            // this part.
                            Query50Upgrader queryUpgrader = CreateQueryUpgrader();

                            if (customXml is BatchTaskDetails)
                            {
                                BatchTaskDetails batchTask50 = (BatchTaskDetails) customXml;

                                BatchTask batchTask = queryUpgrader.UpgradeBatchTask(batchTask50);
                                // When UpgradeBatchTask returns null, the part is skipped: it is
                                // not logged and not deleted. The finally block still disposes the
                                // reader.
                                if (batchTask == null) continue;

                                queryUpgrader.CurrentQueryLog.Type = "Batch";
                                queryUpgrader.CurrentQueryLog.Name = batchTask50.Title;

                                // The batch task is written as a new part right away rather than
                                // queued in DocumentContext.
                                string xml = QuerySerializer.SaveBatchTask(batchTask);
                                docPart.AddCustomXmlPart(xml);
                                UpgradedFileLog.UpgradedItems.Add(queryUpgrader.CurrentQueryLog);
                                isUpgraded = true;
                            }
                            else if (customXml is QueryImpl)
                            {
                                QueryImpl query = (QueryImpl) customXml;

                                try
                                {
                                    switch (query.QueryType)
                                    {
                                        case QueryType.Array:
                                        case QueryType.Attribute:
                                        case QueryType.Balance:
                                        case QueryType.Formula:
                                        case QueryType.Inspector:
                                        case QueryType.Lookup:
                                        case QueryType.Multi:
                                        case QueryType.Table:
                                        case QueryType.Superlative:
                                            ClientQuery query6 = queryUpgrader.UpgradeClientQuery(query);
                                            if (query6 != null)
                                            {
                                                // A part whose type string marks a snapshot is
                                                // stored as a snapshot definition under its title,
                                                // for the later snapshot upgrade. It is not logged
                                                // here.
                                                SnapShotFormulaMatch title = Atlas5Utility.IsSnapshotTitle(type);
                                                if (title != null)
                                                {
                                                    // Storing through the indexer means a later part
                                                    // with the same title replaces an earlier one.
                                                    DocumentContext.SnapshotQueries[title.Title] = query6;
                                                }
                                                else
                                                {
                                                    // A null Report becomes an empty title rather than
                                                    // failing.
                                                    string titleString = query.Report ?? string.Empty;
                                                    query6.ContentControlTitle = titleString;

                                                    // Titles containing a space or "!", such as "My
                                                    // Query" or "Sheet1!A1", are logged as ignored.
                                                    // isUpgraded is still set below, so the original
                                                    // part is deleted anyway.
                                                    if (titleString.Contains(" ") || titleString.Contains("!"))
                                                    {
                                                        queryUpgrader.CurrentQueryLog.Error = string.Format("Invalid title: '{0}'", titleString);
                                                        UpgradedFileLog.IgnoredItems.Add(queryUpgrader.CurrentQueryLog);
                                                    }
                                                    else
                                                    {
                                                        // For Attribute queries, the title is read before it
                                                        // is overwritten. GetPivotObjectName maps it to a
                                                        // host object name, and UnhidePivotObjectPage makes
                                                        // that object's page visible.
                                                        if (query.QueryType == QueryType.Attribute)
                                                        {
                                                            string title6 = query6.ContentControlTitle;
                                                            string hostTitle = docPart.GetPivotObjectName(title6);
                                                            docPart.UnhidePivotObjectPage(title6);
                                                            query6.ContentControlTitle = hostTitle;
                                                        }

                                                        // Cache queries wait until defined names are known,
                                                        // and snapshot queries wait for
                                                        // UpgradeQueriesUsingSnapshots. Only normal queries
                                                        // are queued for writing and added to UpgradedItems
                                                        // in this step.
                                                        if (Atlas6Utility.IsQueryUsingCache(query6))
                                                        {
                                                            DocumentContext.QueriesBasedOnCache.Add(query6);
                                                        }
                                                        else if (queryUpgrader.QueryContext.IsUsingSnapshot)
                                                        {
                                                            DocumentContext.QueriesUsingSnapshots.Add(new SnapshotQuery(query, query6));
                                                        }
                                                        else //Normal Queries
                                                        {
                                                            DocumentContext.UpgradedQueries.Add(query6);
                                                            UpgradedFileLog.UpgradedItems.Add(queryUpgrader.CurrentQueryLog);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A null result is logged as ignored. The Error text
                                                // is whatever the upgrader put on CurrentQueryLog.
                                                UpgradedFileLog.IgnoredItems.Add(queryUpgrader.CurrentQueryLog);
                                            }
                                            break;
                                        case QueryType.BatchPlus:
                                        case QueryType.BatchPlus2:
                                        case QueryType.ImportBalance:
                                        case QueryType.ImportJournals:
                                        case QueryType.ImportTrialBalance:
                                        case QueryType.UploadSpreadsheet:
                                        case QueryType.UploadSpreadsheetPlus:
                                            // Upload queries are written as new parts right away,
                                            // titled with uploadQuery.Title, instead of being
                                            // queued.
                                            UploadQuery uploadQuery = queryUpgrader.UpgradeUploadQuery(query);
                                            if (uploadQuery != null)
                                            {
                                                string uploadQueryXml = QuerySerializer.SaveUploadQuery(uploadQuery.Title, uploadQuery);
                                                docPart.AddCustomXmlPart(uploadQueryXml);
                                                UpgradedFileLog.UpgradedItems.Add(queryUpgrader.CurrentQueryLog);
                                            }
                                            else
                                            {
                                                UpgradedFileLog.IgnoredItems.Add(queryUpgrader.CurrentQueryLog);
                                            }
                                            break;
                                    }

                                    // This is reached for any QueryType, including ones that match
                                    // no case, so all such parts are marked upgraded and deleted
                                    // below.
                                    queryUpgrader.CurrentQueryLog.Type = query.QueryType.ToString();
                                    queryUpgrader.CurrentQueryLog.Name = query.Report;
                                    isUpgraded = true;
                                }
                                catch (Exception ex)
                                {
                                    queryUpgrader.CurrentQueryLog.Error = ex.Message;
                                    UpgradedFileLog.IgnoredItems.Add(queryUpgrader.CurrentQueryLog);

                                }
                            }
                        }
                        finally
                        {
                            // The reader is disposed on every path out of the try, including the
                            // continue and any propagating exception.
                            if (reader != null)
                                reader.Dispose();
                        }
                    }

                    // A part whose deserialized object is neither BatchTaskDetails nor QueryImpl
                    // is never marked, so it stays in the document.
                    if (isUpgraded || isSnippet)
                    {
                        docPart.DeleteCustomXmlPart(customXmlPart);
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the query under its ContentControlTitle and adds the result as a new custom
        /// XML part. Callers must have set the final title before calling.
        /// </summary>
        private static void AddQueryToXml(DocPartBase doc, ClientQuery query6)
        {
            string xml = QuerySerializer.SaveQuery(query6.ContentControlTitle, query6);
            doc.AddCustomXmlPart(xml);
        }

        #endregion

        /// <summary>
        /// Read only in CreateQueryUpgrader and passed on to each Query50Upgrader.
        /// </summary>
        public bool IsOverrideConnection { get; set; }

        public string OverrideConnectionName { get; set; }
        
        /// <summary>
        /// Follows the same order as UpgradeWorkbook, minus the formula step. Cache queries can't
        /// be matched to defined names in Word, so UpgradeQueriesBasedOnCacheWord only warns about
        /// them.
        /// </summary>
        public void UpgradeWord(MainDocumentPart documentPart)
        {
            WordDocPart doc = new WordDocPart(documentPart);
            UpgradeCustomXmlParts(doc);

            UpgradeQueriesBasedOnCacheWord();

            CreateQueryUpgrader().UpgradeQueriesUsingSnapshots();

            foreach (ClientQuery query in DocumentContext.UpgradedQueries)
            {
                AddQueryToXml(doc, query);
            }
        }

        /// <summary>
        /// Each query still in QueriesBasedOnCache gets one warning naming its first Cache data
        /// source's RefersTo. These queries are not moved to UpgradedQueries, so they are never
        /// written back.
        /// </summary>
        private void UpgradeQueriesBasedOnCacheWord()
        {
            /* These queries have missing Cache */
            if (DocumentContext.QueriesBasedOnCache.Any())
            {
                foreach (ClientQuery query in DocumentContext.QueriesBasedOnCache)
                {
                    DataSource ds = query.EnumerateDataSources().First(m => m.DataSourceType == DataSourceType.Cache);
                    UpgradedFileLog.AddWarning(string.Format("Query '{0}' ({1}) based on missing cache '{2}'", query.ContentControlTitle, query.GetPresentationType().Name, ds.RefersTo));
                }
            }
        }

        #region Excel - Formula Upgrade

        /// <summary>
        /// Visits every formula cell in every worksheet. A formula containing Atlas 5 markers is
        /// split by Atlas5FormulaParser into one or more matches. Each match is turned into an
        /// Atlas 6 query and then back into formula text, and the replacements are spliced into the
        /// original formula. Drill-down dataviews are gathered across all sheets and written once
        /// per Id at the end.
        /// </summary>
        private void UpgradeFormulas(WorkbookPart workbookPart)
        {
            Workbook workbook = workbookPart.Workbook;
            ExcelDocPart doc = new ExcelDocPart(workbookPart);
            Atlas5FormulaParser formulaParser = new Atlas5FormulaParser();
            QueryToFormulaBuilder formulaBuilder = new QueryToFormulaBuilder();

            var sheets = workbook.Descendants<Sheet>().ToList();

            List<Dataview> formulaDrillDownProjects = new List<Dataview>();
            for (int sheetIndex = 0; sheetIndex < sheets.Count; sheetIndex++)
            {
                Sheet sheet = sheets[sheetIndex];

                // Relationships that aren't a WorksheetPart, such as chart sheets, are skipped.
                WorksheetPart worksheetPart = workbookPart.GetPartById(sheet.Id) as WorksheetPart;
                if (worksheetPart == null) continue;

                Worksheet worksheet = worksheetPart.Worksheet;
                string sheetName = sheet.Name;
                SheetData sheetData = worksheet.GetFirstChild<SheetData>();


                // Records an ignored formula with an empty Formula6, so the log shows the original
                // formula with no replacement.
                Action<string, string, string, string> logIgnore =
                    (address, type, error, oldFormula) =>
                    {
                        UpgradedFileLog.IgnoredFormulas.Add(new UpgradedFormulaLog
                        {
                            Cell = address,
                            Type = type,
                            Error = error,
                            Formula5 = oldFormula,
                            Formula6 = ""
                        });
                    };

                // Shorthand for logIgnore with the type fixed to "Formula".
                Action<string, string, string> logIgnoreAction =
                    (address, error, oldFormula) =>
                    {
                        logIgnore(address, "Formula", error, oldFormula);
                    };

                foreach (Cell cell in sheetData.Descendants<Cell>())
                {
                    if (cell.CellFormula != null)
                    {
                        string address = cell.CellReference;
                        var formula5 = cell.CellFormula.Text;

                        // These entries are lowercase and compared against formula5.ToLower(). A
                        // cell is processed when any of them, or either _xll prefix, appears
                        // anywhere in the formula text, e.g. "=AtlasBalance(...)".
                        string[] excludedFormulas = new[] {"atlasbalance", "atlastable", "atlaslookup", "atlascache", "atlastopn"};

                        if (formula5.ToLower().Contains("_xll.atlasformulas.") ||
                            formula5.ToLower().Contains("_xll.atlasbalanceim") ||
                            excludedFormulas.Any(item => formula5.ToLower().Contains(item)))
                        {
                            // One upgrader per cell keeps the snapshot context and the query log
                            // separate for each cell.
                            Query50Upgrader queryUpgrader = CreateQueryUpgrader();

                            List<Note> conversionNotes = new List<Note>();

                            // Maps a match index to its new text. An index with no entry leaves
                            // that part of the formula unchanged.
                            Dictionary<int, string> replacementFormulas = new Dictionary<int, string>();

                            // A null result or an empty match list goes to the else branch, which
                            // turns the cell into a value holding the original formula text.
                            FormulaMatch matchedFormulas = formulaParser.MatchFormulas(formula5);
                            if (matchedFormulas != null && matchedFormulas.Formulas.Count > 0)
                            {
                                /* agrregate 6.x Formulas together after parsing */

                                bool hasLookupFormula = false;
                                // These describe the cell for the upgrade log. If a formula holds
                                // several cache matches, the last one processed sets cacheName.
                                string cacheName = string.Empty;
                                string cacheType = "Formula";

                                for (var index = 0; index < matchedFormulas.Formulas.Count; index++)
                                {
                                    AtlasFormulaMatch match = matchedFormulas.Formulas[index];

                                    // A parse result that isn't a QueryImpl is skipped silently,
                                    // and that match keeps its original text.
                                    QueryImpl atlasFormula = formulaParser.Parse(match) as QueryImpl;
                                    if (atlasFormula != null)
                                    {
                                        /* Convert to 6.x Formulas using Query50Upgrader */
                                        ClientQuery query = queryUpgrader.UpgradeClientQuery(atlasFormula);
                                        if (query != null)
                                        {
                                            /* Snapshot Upgrade - Need to add query to the AtlasDrillDownProject */
                                            if (queryUpgrader.QueryContext.IsUsingSnapshot)
                                            {
                                                queryUpgrader.UpgradeSnapshots(atlasFormula, query);
                                            }

                                            // Only the first context query is used. Its Id is the
                                            // page titles joined with "-", so pages "Q1" and "Q2"
                                            // give "Q1-Q2". Formulas whose pages have the same
                                            // titles therefore end up sharing one project.
                                            if (query.ContextQueries.Any())
                                            {
                                                var dataview = query.ContextQueries[0];
                                                string id = string.Join("-", dataview.Project.Pages.Select(p => p.Title));
                                                dataview.Id = id;
                                                dataview.Project.Name = id;
                                                formulaDrillDownProjects.Add(dataview);
                                                conversionNotes.Add(Note.Info(string.Format("Added snapshot '{0}' to formula '{1}'", id, address)));
                                            }

                                            // A lookup stops the loop, and the cell is turned into
                                            // a plain value below instead of being rewritten.
                                            if (query.Presentation is LookupPresentation)
                                            {
                                                hasLookupFormula = true;
                                                UpgradedFileLog.AddWarning(string.Format("{0} : Unable to upgrade lookup formula", address));
                                                logIgnore(address, "Lookup Formula", "Unable to upgrade lookup formula", matchedFormulas.Text);
                                                break;
                                            }

                                            bool formulaUpgraded = false;
                                            string formulaUpgradeName = string.Empty;

                                            if (query.Presentation is FormulaPresentation)
                                            {
                                                formulaUpgraded = true;
                                                formulaUpgradeName = formulaBuilder.BuildAtlasFormulaUDF(query);
                                            }
                                            else if (query.Presentation is CachePresentation)
                                            {
                                                formulaUpgraded = true;
                                                // Picks or creates a defined name for this cell and
                                                // writes the cache query part right away. The
                                                // returned name is kept for the log.
                                                cacheName =
                                                    UpgradeCacheExcelFormula(workbookPart, cell, workbook, sheetName, query, formula5);
                                                formulaUpgradeName = formulaBuilder.BuildAtlasCacheFormula(query);
                                                cacheType = "Cache";
                                            }

                                            if (formulaUpgraded)
                                            {
                                                // Every replacement gets the same Atlas 6 function
                                                // prefix, followed by whatever the builder returned.
                                                replacementFormulas[index] = "_xll.Atlas6.Formulas.Atlas6Functions." +
                                                                             formulaUpgradeName;
                                            }
                                            else
                                            {
                                                // Breaking here stops later matches, but
                                                // replacements already stored for earlier matches
                                                // are still spliced in below.
                                                logIgnoreAction(address,
                                                    string.Format("Unsupported presentation type: {0}", query.GetPresentationType()?.Name),
                                                    matchedFormulas.Text);
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            logIgnoreAction(address, "Failed to build query from formula", matchedFormulas.Text);
                                            break;
                                        }
                                    }
                                }

                                // The formula element is removed, and the original Atlas 5 formula
                                // text is stored as the cell's value.
                                if (hasLookupFormula)
                                {
                                    cell.CellFormula.Remove();
                                    cell.CellValue = new CellValue(formula5);
                                }
                                else
                                {
                                    string upgradedFormula = formula5;

                                    // Replacing from the last match backwards keeps the offsets of
                                    // earlier matches valid. For "=A(1)+B(2)" with matches [1,5)
                                    // and [6,10), index 1 is replaced first, so index 0's offsets
                                    // 1 and 5 still point at "A(1)".
                                    for (int index = matchedFormulas.Formulas.Count - 1; index >= 0; index--)
                                    {
                                        AtlasFormulaMatch match = matchedFormulas.Formulas[index];
                                        if (replacementFormulas.ContainsKey(index))
                                        {
                                            string replacementFormula = replacementFormulas[index];
                                            upgradedFormula = upgradedFormula.Substring(0, match.StartIndex) + replacementFormula + upgradedFormula.Substring(match.EndIndex);
                                        }
                                    }

                                    // The new CellFormula replaces the old one. The cell's cached
                                    // CellValue is not touched here.
                                    cell.CellFormula = new CellFormula(upgradedFormula);
                                    UpgradedFormulaLog log = new UpgradedFormulaLog()
                                    {
                                        Cell = address,
                                        Type = cacheType,
                                        Name = cacheName,
                                        Formula5 = formula5,
                                        Formula6 = upgradedFormula
                                    };

                                    log.Notes.AddRange(conversionNotes);

                                    UpgradedFileLog.UpgradedFormulas.Add(log);
                                }
                            }
                            else
                            {
                                cell.CellFormula.Remove();
                                cell.CellValue = new CellValue(formula5);
                                UpgradedFileLog.IgnoredFormulas.Add(new UpgradedFormulaLog()
                                {
                                    Cell = address,
                                    Type = "Formula",
                                    Error = "Formula contains Atlas formulas, but failed to parse",
                                    Formula5 = formula5,
                                    Formula6 = ""
                                });
                            }
                        }
                    }
                }
            }

            // Only the first dataview for each Id is kept, so each shared project is written once.
            var sheetDataviews = formulaDrillDownProjects
                .GroupBy(item => item.Id)
                .Select(group => group.First());

            foreach (Dataview dataview in sheetDataviews)
            {
                string xml = QuerySerializer.SaveProject(dataview.Id, dataview.Project, true);
                // The Id is also the custom XML part's title.
                UpgradedFileLog.FormulaDrillDownProjectTitles.Add(dataview.Id);
                doc.AddCustomXmlPart(xml);
            }

            /* Removing to avoid any Recalc issues.  This file is not required, and will be recalculated automatically */
            /* This avoids the need to drag down formulas across entier cells of sheet */
            if (workbookPart.CalculationChainPart != null)
            {
                // Removing the calculation chain makes Excel rebuild it, so it doesn't point at
                // formulas that have changed.
                workbookPart.DeletePart(workbookPart.CalculationChainPart);
            }
        }

        /// <summary>
        /// Chooses a defined name for the cache cell, sets it as both the query title and its
        /// CacheName attribute, and writes the query as a custom XML part right away. If the cell
        /// already has a defined name, that name is reused, with "_Cache" added when missing.
        /// Otherwise a new name is generated and added as a named range. The name is returned for
        /// the formula log.
        /// </summary>
        private string UpgradeCacheExcelFormula(WorkbookPart workbookPart, Cell cell, Workbook workbook, string sheetName,
            ClientQuery query6, string formula5)
        {
            ExcelDocPart doc = new ExcelDocPart(workbookPart);

            string cellAddress = cell.CellReference.Value;
            string fullAddress = ExcelUtility.ExcelFullAddress(sheetName, cellAddress);

            string name;

            DefinedNames definedNames = workbook.DefinedNames;

            Dictionary<string, string> nameAddressMap = new Dictionary<string, string>();
            List<string> allNames = new List<string>();

            // nameAddressMap is keyed by each defined name's reference text. A later name with the
            // same text replaces an earlier one, and lookups are exact string matches against
            // fullAddress.
            if (definedNames != null)
            {
                foreach (DefinedName definedName in definedNames)
                {
                    var excelName = definedName.Name;
                    var excelAddress = definedName.Text;
                    nameAddressMap[excelAddress] = excelName;
                    allNames.Add(excelName);
                }
            }
            else
            {
                // A new DefinedNames element goes before calcPr, or before the extension list when
                // there is no calcPr. This keeps the element order the spreadsheet schema expects
                // for the workbook.
                definedNames = new DefinedNames();
                var calculationProperties =
                    workbook.Elements<CalculationProperties>().FirstOrDefault();
                var workbookExtensionList =
                    workbook.Elements<WorkbookExtensionList>().FirstOrDefault();
                workbook.InsertBefore(definedNames, calculationProperties ?? (OpenXmlElement)workbookExtensionList);
            }

            if (nameAddressMap.ContainsKey(fullAddress))
            {
                var extractedName = nameAddressMap[fullAddress];

                // The suffix check ignores case, so "Sales_cache" is kept as it is, while "Sales"
                // becomes "Sales_Cache".
                if (extractedName.ToLower().EndsWith("_cache"))
                {
                    name = extractedName;
                }
                else
                {
                    name = string.Format(DefaultCacheSuffixFormat, extractedName);
                }
            }
            else
            {
                // The first free name is used. For B5 the sequence is "CacheAtB5_Cache", then
                // "CacheAtB51_Cache", then "CacheAtB52_Cache", and so on.
                name = string.Format(DefaultCacheNameFormat, cellAddress);

                int dupIndex = 1;
                while (allNames.Contains(name))
                {
                    name = string.Format(DefaultDuplicateCacheNameFormat, cellAddress, dupIndex++);
                }

                ExcelUtility.AddNamedRange(definedNames, name, sheetName, cellAddress);
            }

            /* default caches need to be Upgraded */
            query6.ContentControlTitle = name;
            // The cache is named in the master query's attributes as well as the title, so both
            // refer to the same defined name.
            query6.UnionQuery.PrimaryMasterQuery.Attributes[AtlasQueryAttributeName.CacheName] = name;

            // The cache query is written here rather than queued, so it doesn't rely on the
            // QueriesBasedOnCache handling later.
            AddQueryToXml(doc, query6);

            return name;
        }

        #endregion


        #region Helper Classes

        /// <summary>
        /// For each queued cache query, every Cache data source is renamed to the defined name
        /// matching its RefersTo. A query whose sources all resolve moves to UpgradedQueries. A
        /// query with an unresolved source is dropped with a warning. Defined names added by
        /// UpgradeCacheExcelFormula are already present when this runs.
        /// </summary>
        private void UpgradeQueriesBasedOnCacheWorkbook(WorkbookPart workbookPart)
        {
            DefinedNames definedNames = workbookPart.Workbook.DefinedNames;

            // Builds an empty, typed list of the anonymous address-name pair, so pairs can be
            // added inside the loop.
            var savedNames = new[] {new {Address = "", Name = ""}}.Skip(1).ToList();
            var definedNameAddresses = new List<string>();

            if (definedNames != null)
            {
                foreach (DefinedName item in definedNames.ChildElements.OfType<DefinedName>())
                {
                    // The address is reformatted the same way as RefersTo below, so the two can be
                    // compared directly.
                    var pair = new {Address = ExcelUtility.ReformatCellAddress(item.Text), Name = item.Name.Value};
                    savedNames.Add(pair);
                    // Despite its name, this list holds defined names, so the second branch below
                    // matches a RefersTo that is itself a name.
                    definedNameAddresses.Add(item.Name.Value);
                }
            }

            // The loop iterates a copy because it removes queries from QueriesBasedOnCache as it
            // goes.
            foreach (var query in DocumentContext.QueriesBasedOnCache.ToList())
            {
                // Queries failing this check stay in QueriesBasedOnCache and are neither written
                // nor warned about.
                if (Atlas6Utility.IsQueryUsingCache(query))
                {
                    List<DataSource> sources = query.EnumerateDataSources().Where(ds => ds.DataSourceType == DataSourceType.Cache).ToList();

                    bool isSuccess = true;
                    string message = "";

                    foreach (var source in sources)
                    {
                        try
                        {
                            string refersTo = ExcelUtility.ReformatCellAddress(source.RefersTo);
                            string name;

                            // The first defined name whose reformatted address equals refersTo
                            // wins. The comparison is ordinal and case-sensitive.
                            var saved = savedNames.FirstOrDefault(n => n.Address.Equals(refersTo));
                            if (saved != null)
                            {
                                name = saved.Name;
                                source.Rename(source.Name, name);
                            }
                            else if (definedNameAddresses.Contains(refersTo))
                            {
                                name = refersTo;
                                source.Rename(source.Name, name);
                            }
                            else
                            {
                                StringBuilder description = new StringBuilder();
                                description.AppendFormat("Query '{0}'({1}) uses cache at '{2}'", query.ContentControlTitle, query.Presentation.GetType().Name, refersTo);
                                isSuccess = false;
                                message = description.ToString();
                                // The first unresolved source stops the loop. Renames already made
                                // on earlier sources stay in place.
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            UpgradedFileLog.AddException(e);
                        }
                    }

                    if (isSuccess)
                    {
                        // Upgraded cache queries are written by the final loop in UpgradeWorkbook.
                        // They are not added to UpgradedItems here.
                        DocumentContext.QueriesBasedOnCache.Remove(query);
                        // Add to upgraded Queries
                        DocumentContext.UpgradedQueries.Add(query);
                    }
                    else
                    {
                        // Failed queries are removed too, so they are not written back. The
                        // warning is the only record of them.
                        DocumentContext.QueriesBasedOnCache.Remove(query);
                        // Add to ignored
                        UpgradedFileLog.AddWarning(message);
                    }
                }
            }
        }

        #endregion
    }
}
