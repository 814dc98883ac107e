/*
 * Runs one client query, hands its outcome to an IRunQuery that inserts it, and then saves the
 * query in the document. InternalRun first names the query, resolves its references and refreshes
 * column labels, then branches on the presentation type. Report, pivot, chart and lookup run the
 * union query; cache runs a cache query and records timing and status; formula runs a balance or
 * column formula. Errors from resolution or from a data run reach the insert as a message rather
 * than being thrown, and the base class Run catches anything that is thrown here.
 */
using System;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.Extensions;


namespace CyriRen.Atlas6.Controls.MVM
{
    public class RunQuery : RunQueryBase
    {
        #region Private members

        /// <summary>
        /// Receives every output of InternalRun: report, chart, lookup and formula inserts all go
        /// through it.
        /// </summary>
        readonly IRunQuery _insert;
        #endregion

        #region Constructors

        public RunQuery(IRunQuery insert)
        {
            _insert = insert;
        }
        #endregion
        #region Public Methods
        protected override void InternalRun(IAtlasController atlas, RunQueryParameter parameter)
        {
            bool isRefreshing = parameter.IsRefreshing;
            ClientQuery query = parameter.Query;

            // A refresh keeps its existing name, so uniqueness is enforced only on a first run.
            CheckNameUnique = !isRefreshing;

            if (query.GetPresentationType() == typeof(CachePresentation))
            {
                // Cache queries take a validated cache name, written both into the primary master
                // query's cache attribute and back into the title, and they skip
                // ValidateQueryName.
                string cacheName = CacheOperationsBase.ValidateCacheName(query.ContentControlTitle);
                query.UnionQuery.PrimaryMasterQuery.Attributes[AtlasQueryAttributeName.CacheName] = cacheName;
                query.ContentControlTitle = cacheName;
            }
            else
            {
                ValidateQueryName(atlas, query, isRefreshing);
            }

            // Resolve the reference
            var resolveEngine = atlas.Core.GetReferenceResolver();

            ResolveQueryResult queryResult = resolveEngine.ResolveQuery(query, IsContextualResolve);
            string queryError = string.Empty;
            bool hadMissingReferences = false;

            // Any missing reference records the resolver's error and blocks the data runs below;
            // the insert still happens, with a null result and that message.
            if (queryResult.MissingReferences.Any())
            {
                queryError = queryResult.GetError();
                hadMissingReferences = true;
            }

            UpdateColumnLabels(query, atlas);

            // The data runs and SetEmptyRecordResult work on this clone, while the inserts and the
            // final save use query.
            var clone = ObjectCopier.Clone(query);

            // Run only for presentations that show query data (report, pivot, chart or lookup)
            if (query.GetPresentationType() == typeof(ReportPresentation) ||
                query.GetPresentationType() == typeof(PivotPresentation) ||
                query.GetPresentationType() == typeof(ChartPresentation) ||
                query.GetPresentationType() == typeof(LookupPresentation))
            {
                IQueryResult result = null;

                if (!hadMissingReferences)
                {
                    // When resolution reports no data, every server query of the clone gets a
                    // record limit of zero and the query still runs.
                    if (queryResult.NoData)
                    {
                        SetEmptyRecordResult(clone);
                    }
                    try
                    {
                        result = atlas.RunUnionQuery(clone.UnionQuery);
                    }
                    catch (Exception ex)
                    {
                        // A failing run leaves result null and hands the exception message to the
                        // insert instead of throwing.
                        queryError = ex.Message;
                    }
                }

                if (query.GetPresentationType() == typeof(ReportPresentation) ||
                    query.GetPresentationType() == typeof(PivotPresentation))
                {
                    _insert.InsertReport(query, result, queryError, isRefreshing);
                }
                else if (query.GetPresentationType() == typeof(ChartPresentation))
                {
                    _insert.InsertChart(query, result, queryError, isRefreshing);
                }
                else if (query.GetPresentationType() == typeof(LookupPresentation))
                {
                    // When no lookup column has a return location, the first column returns to the
                    // lookup's own name, so title "Region" gives "=Region"; a lookup with no
                    // columns is left as is.
                    if (query.Lookup.Columns.All(delegate(ReportColumn col) { return string.IsNullOrEmpty(col.LookupReturnLocation); }))
                    {
                        var col = query.Lookup.Columns.FirstOrDefault();
                        if (col != null)
                        {
                            col.LookupReturnLocation = "=" + query.ContentControlTitle;
                        }
                    }

                    _insert.InsertLookup(query, queryError, isRefreshing);
                }
            }
            else if (query.GetPresentationType() == typeof(CachePresentation))
            {
                // Start and end times are taken even when missing references skip the run; Status
                // holds the error text, which is empty on success.
                DateTime start = DateTime.Now;
                if (!hadMissingReferences)
                {
                    try
                    {
                        // Labels are refreshed on the clone as well, right before the cache run.
                        UpdateColumnLabels(clone, atlas);
                        atlas.Client.RunCacheQuery(clone.UnionQuery);
                    }
                    catch (Exception ex)
                    {
                        queryError = ex.Message;
                    }
                }
                DateTime end = DateTime.Now;
                
                query.Cache.StartTime = start;
                query.Cache.EndTime = end;
                query.Cache.Status = queryError;
            }
            else if (query.GetPresentationType() == typeof(FormulaPresentation))
            {
                FormulaStyle style = query.Formula.Style;
                string queryResultValue = string.Empty;
                // Balance formulas run against query and are formatted by the formula style, while
                // column formulas run against clone and return text. Other formula types throw, so
                // the query is not saved and Run reports the exception. Missing references are not
                // checked in this branch, but their error text is still passed to the insert.
                switch (query.Formula.Type)
                {
                    case FormulaType.Balance:
                        double result = atlas.RunBalanceFormula(query);
                        queryResultValue = style.FormatBalance(result);
                        break;
                    case FormulaType.Column:
                        queryResultValue = atlas.RunColumnFormula(clone);
                        break;
                    default:
                        throw new NotSupportedException("Unsupported formula type: " + query.Formula.Type);
                }
                
                _insert.InsertFormula(query, queryResultValue, queryError, isRefreshing);
            }

            // Reached for every presentation type, including types that none of the branches
            // handle.
            atlas.AtlasAddIn.SaveQueryInDocument(query);
        }
        #endregion
    }
}
