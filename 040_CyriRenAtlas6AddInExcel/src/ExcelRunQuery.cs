using System;
using System.Diagnostics;
using System.Linq;
using AtlasFormulas;
using CyriRen.Atlas6.AddIn.Excel.FormulaRunner;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Extensions;
using Microsoft.Office.Interop.Excel;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM;
using Name = Microsoft.Office.Interop.Excel.Name;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;

namespace CyriRen.Atlas6.AddIn.Excel
{
    /// <summary>
    /// Places query results into the workbook by presentation type: reports and charts, lookups,
    /// caches or single-cell formulas.
    /// </summary>
    public class ExcelRunQuery : RunQueryBase
    {
        private ThisAddIn AddIn { get; set; }
        private Application Application { get; set; }

        public ExcelRunQuery(Application application, ThisAddIn addIn)
        {
            Application = application;
            AddIn = addIn;
        }

        /// <summary>
        /// Sets the query's ContentControlTitle for a fresh run, using the first query at the
        /// current selection as the one being replaced. Refreshes keep the existing name untouched.
        /// </summary>
        private void ValidateQueryName(IAtlasController atlas, RunQueryParameter parameter)
        {
            var isRefreshing = parameter.IsRefreshing;
            var query = parameter.Query;
            var foundQuery = atlas.AtlasAddIn.GetQueriesAtSelection(atlas.Core.GetActiveSelection()).FirstOrDefault();

            // update the query's name property if we are not refreshing an existing query
            if (!isRefreshing)
            {
                string name;
                if (foundQuery == null)
                {
                    // a new query; use the query's name if not empty, otherwise create one
                    name = ValidateUniqueName(atlas, query);
                }
                else
                {
                    var isRenamed = false;
                    var renamedOldQueryName = false;

                    name = query.ContentControlTitle;

                    var foundQueryName = foundQuery.ContentControlTitle;

                    // The found query has no name, so a unique name is generated; if it differs
                    // from the query's own title, references are rewritten below.
                    if (string.IsNullOrEmpty(foundQueryName))
                    {
                        // create a unique name if the found query's name is empty
                        var tempName = name;

                        name = ValidateUniqueName(atlas, query);

                        renamedOldQueryName = !string.Equals(tempName, name);
                    }
                    else if (string.IsNullOrEmpty(name))
                    {
                        // use the found query's name if user did not give a new name
                        name = foundQueryName;
                    }
                    else // both found query and query have a name
                    {
                        // Renaming the found query always renames its control and its references;
                        // the query's own references are rewritten only if the requested name had
                        // to be made unique or had characters replaced.
                        if (!string.Equals(foundQueryName, name)) // both names are different
                        {
                            var tempName = name;

                            isRenamed = true;

                            if (atlas.Core.ContentNameExists(name))
                            {
                                name = ValidateUniqueName(atlas, query);

                                // old query has been renamed
                                renamedOldQueryName = !string.Equals(tempName, name);
                            }
                            else // new query name does not exist
                            {
                                // The name is free but may hold characters not allowed in a name;
                                // e.g. a replaced character makes the name differ, setting
                                // renamedOldQueryName.
                                name = UniqueNameResolver.ReplaceInvalidCharacters(name);

                                // old query has been renamed
                                renamedOldQueryName = !string.Equals(tempName, name);
                            }
                        }
                    }

                    if (isRenamed)
                    {
                        atlas.RenameControl(foundQueryName, name);

                        // Update all references for the query with new name if found query has been renamed.
                        ReferenceOperations.UpdateReferencesInClientQuery(foundQueryName, name,
                            query);
                    }

                    if (renamedOldQueryName)
                    {
                        // update the query name with new name if old query has been renamed
                        QueryHelper.RenameAndUpdateReference(query, name);
                    }
                }

                query.ContentControlTitle = name;
            }
        }

        /// <summary>
        /// Name checking is required only for new placements, since a refresh reuses the existing
        /// name.
        /// </summary>
        protected override void InternalRun(IAtlasController atlas, RunQueryParameter parameter)
        {
            var isRefreshing = parameter.IsRefreshing;
            var query = parameter.Query;

            CheckNameUnique = !isRefreshing;

            if (query.Presentation is ReportPresentationBase ||
                query.Presentation is ChartPresentation)
            {
                InsertReport(atlas, parameter);
            }
            else if (query.Presentation is LookupPresentation)
            {
                InsertLookup(atlas, parameter);
            }
            else if (query.Presentation is CachePresentation)
            {
                var clientQuery = query;
                InsertCache(atlas, clientQuery, isRefreshing);
            }
            else if (query.Presentation is FormulaPresentation)
            {
                ValidateQueryName(atlas, parameter);
                new SingleCellFormulaRunner(new FormulaRunnerHost(AddIn, AddIn.CheckWorkbookPublishedState)).Run(parameter);
            }
            else
            {
                // Any other presentation type throws rather than being silently skipped.
                throw new NotSupportedException("Unsupported presentation type: " + query.GetPresentationType().Name);
            }
        }

        /// <summary>
        /// Labels and name are settled before the selection is read, because the name is used to
        /// find the existing range when refreshing.
        /// </summary>
        private void InsertReport(IAtlasController atlas, RunQueryParameter parameter)
        {
            var query = parameter.Query;
            var isRefreshing = parameter.IsRefreshing;

            UpdateColumnLabels(query, atlas);
            ValidateQueryName(atlas, parameter);

            var selection = ExcelCore.GetSelection(Application);
            if (selection == null)
            {
                throw new NullReferenceException("No cells selected");
            }

            var worksheet = selection.Worksheet;

            // if refreshing, find the query range and activate the worksheet containing the query.
            if (isRefreshing)
            {
                var range = ExcelCore.GetRange(query.ContentControlTitle, Application);
                if (range != null)
                {
                    range.Worksheet.Activate();
                }
            }

            var resolveResult = atlas.Core.GetReferenceResolver().ResolveQuery(query, false);

            var queryError = string.Empty;

            var sqlError = false;

            // Missing references block execution; the report or chart is still inserted with the
            // error text and null data.
            if (resolveResult.MissingReferences.Any())
            {
                queryError = resolveResult.GetError();

                sqlError = true;
            }

            IQueryResult data = null;

            // The query runs on a clone, so SetEmptyRecordResult never alters the query that is
            // saved.
            var resolvedQuery = query.Clone();

            // note: if there are invalid references, we should not execute the query in this case
            if (!sqlError)
            {
                // If the query is resolved but no data, we can generate an empty query with the
                // column labels.
                if (resolveResult.NoData)
                {
                    SetEmptyRecordResult(resolvedQuery);
                }

                // note: validation will be performed in RunQuery so we do not need to do it here
                try
                {
                    data = atlas.RunUnionQuery(resolvedQuery.UnionQuery);
                }
                catch (Exception ex)
                {
                    // Execution errors are passed to the insert as text instead of propagating, so
                    // the document is still updated and saved.
                    queryError = ex.Message;
                }
            }

            if (query.Presentation is ReportPresentationBase)
            {
                AddIn.InsertReport(query, data, queryError, isRefreshing);
            }
            else if (query.GetPresentationType() == typeof(ChartPresentation))
            {
                AddIn.InsertChart(query, data, queryError, isRefreshing);
            }

            // force save at completion in case of errors.
            atlas.AtlasAddIn.SaveQueryInDocument(query);

            // return to original worksheet.
            worksheet.Activate();
        }

        /// <summary>
        /// For a new lookup, picks the smallest workbook-level name covering the selection that is
        /// unused or already a lookup; otherwise a unique name is generated.
        /// </summary>
        private void InsertLookup(IAtlasController atlas, RunQueryParameter parameter)
        {
            var query = parameter.Query;
            var isRefreshing = parameter.IsRefreshing;

            UpdateColumnLabels(query, atlas);

            if (!isRefreshing)
            {
                var workbook = Application.GetActiveWorkbook();
                var selection = Application.GetSelection();

                // Ordered by cell count, so the tightest name around the selection comes first.
                var names = workbook.GetNamesInRange(selection).ToList().Select(NameInfo.Create).Where(info => info != null).OrderBy(info => info.NumCells).ToList();
                var filteredNames =
                    names.Where(
                        info =>
                        {
                            try
                            {
                                var q = atlas.AtlasAddIn.DocumentQueryManager.GetQuery(info.Name);
                                return q == null || q.GetPresentationType() == typeof (LookupPresentation);
                            }
                            catch (Exception)
                            {
                                // A lookup failure counts the name as usable.
                                return true;
                            }
                        }).ToList();
                if (!string.IsNullOrWhiteSpace(query.ContentControlTitle))
                {
                    // A given title that is not among the candidate names is replaced by a unique
                    // name, so the lookup never takes over another query's name.
                    if (!filteredNames.Any(name => name.Name.Equals(query.ContentControlTitle)))
                    {
                        QueryHelper.RenameAndUpdateReference(query, ValidateUniqueName(atlas, query));
                    }
                }
                else
                {
                    NameInfo first = null;
                    if (names.Count > 0)
                    {
                        first = filteredNames.FirstOrDefault();
                    }
                    if (first == null)
                    {
                        QueryHelper.RenameAndUpdateReference(query, ValidateUniqueName(atlas, query));
                    }
                    else
                    {
                        QueryHelper.RenameAndUpdateReference(query, first.Name);
                    }
                }
            }

            // default the lookup return cell to the column containing the lookup name.
            if (query.Lookup.Columns.All(col => string.IsNullOrEmpty(col.LookupReturnLocation)))
            {
                var first = query.Lookup.Columns.FirstOrDefault();

                if (first != null)
                {
                    // e.g. title "Rates" gives the return location "=Rates".
                    first.LookupReturnLocation = "=" + query.ContentControlTitle;
                }
            }

            if (query.GetPresentationType() == typeof (LookupPresentation))
            {
                AddIn.InsertLookup(query, isRefreshing);
            }

            atlas.AtlasAddIn.SaveQueryInDocument(query);
        }

        /// <summary>
        /// Records run start and end times and the error text on the cache so later refresh checks
        /// can use them.
        /// </summary>
        private void InsertCache(IAtlasController atlas, ClientQuery query, bool isRefreshing)
        {
            // convert English column names to valid column names
            if (!query.IsLocalCache())
            {
                RunQueryBase.UpdateColumnLabels(query, atlas);
            }

            var cacheName = CacheOperationsBase.ValidateCacheName(query.ContentControlTitle);

            query.UnionQuery.PrimaryMasterQuery.Attributes[AtlasQueryAttributeName.CacheName] = cacheName;

            CacheOperationsBase.SetCacheName(query, cacheName);

            var workSheet = Application.GetSelection().Worksheet;

            if (isRefreshing)
            {
                var range = ExcelCore.GetRange(query.ContentControlTitle, Application);
                if (range != null)
                {
                    range.Worksheet.Activate();
                }
            }

            var resolveResult = atlas.Core.GetReferenceResolver().ResolveQuery(query, false);

            var queryError = string.Empty;

            // if the query has invalid references, we should not execute the query in this case.
            if (resolveResult.MissingReferences.Any())
            {
                queryError = resolveResult.GetError();
            }

            var queryStartTime = DateTime.Now;

            // queryError is empty unless references are missing, so Any() on its characters tests
            // for a resolve error.
            if (!queryError.Any())
            {
                // note: validation will be performed in RunQuery so we do not need to do it here
                try
                {
                    var resolvedQuery = query.Clone();

                    atlas.RunCache(resolvedQuery);
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Failed to insert cache", ex, EventLogEntryType.Error);
                    var sb = new System.Text.StringBuilder();
                    // Collects each message down the inner-exception chain, capped at 1000 levels.
                    for (var depth = 0; depth < 1000 && ex != null; ex = ex.InnerException, depth++)
                    {
                        sb.AppendLine(ex.Message);
                    }
                    queryError = sb.ToString();
                }
            }
            else
            {
                // local cache could have invalid references such as cache:executionid because no data has been inserted
                // only need to create schema for local table, we will save the local table as cache query contains the reference to
                // the temp table
                try
                {
                    atlas.RunCacheSchemaOnly(query);
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Failed to insert local table cache", ex, EventLogEntryType.Error);
                    var sb = new System.Text.StringBuilder();
                    for (var depth = 0; depth < 1000 && ex != null; ex = ex.InnerException, depth++)
                    {
                        sb.AppendLine(ex.Message);
                    }
                    queryError = sb.ToString();
                }
            }

            // The cache is inserted even after an error, and its status then records the error
            // text.
            AddIn.InsertCache(cacheName, query, isRefreshing);

            var queryEndTime = DateTime.Now;

            // save the cache execution time for refreshing checks
            query.Cache.StartTime = queryStartTime;
            query.Cache.EndTime = queryEndTime;
            query.Cache.Status = queryError;

            // note: force to save Excel document to preserve query data
            atlas.AtlasAddIn.SaveQueryInDocument(query);

            workSheet.Activate();
        }
    }

    /// <summary>
    /// A workbook-level name and the number of cells it covers, used to rank lookup candidates.
    /// </summary>
    internal class NameInfo
    {
        internal string Name { get; set; }
        internal int NumCells { get; set; }

        /// <summary>
        /// Returns null for null input, sheet-local names containing '!', names without a range, or
        /// any COM failure; callers filter these out.
        /// </summary>
        internal static NameInfo Create(Name nameRange)
        {
            NameInfo info = null;

            try
            {
                if (nameRange != null)
                {
                    var name = nameRange.Name;

                    if (!name.Contains("!")) // filter out any true local names which contain a '!'
                    {
                        var range = nameRange.GetNamedRange();
                        if (range != null)
                        {
                            var numCells = range.Cells.Count;

                            info = new NameInfo
                            {
                                Name = name,
                                NumCells = numCells
                            };
                        }
                    }
                }
            }
            catch
            {
                info = null;
            }

            return info;
        }

        public override string ToString()
        {
            return $"{Name} ({NumCells} cells)";
        }
    }
}
