/*
 * Refreshes and runs the queries of the add-in's document. The abstract base holds the public
 * entry points, and most of them return an empty RunQueryResult rather than null when nothing ran.
 * RefreshQueries and RefreshAll do nothing while the add-in is in manual refresh mode unless
 * forced, and they run their work inside DisableEvents. RefreshQueriesOnly is the shared loop that
 * orders queries by their dependency graph and runs them until an error appears. AddInRefreshLogic
 * supplies how queries are found, by selection, by control name or from all saved queries, and
 * implements DisableEvents through the core's busy flag.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Controls.MVM.Common;
using System;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.RefreshLogic
{
    public class AddInRefreshLogic : AddInRefreshLogicBase
    {
        public AddInRefreshLogic(IAtlasController atlas) : base(atlas)
        {
        }

        /// <summary>
        /// Refreshes the queries found at the active selection through the controller's
        /// RefreshQueries, using the add-in's master-detail setting.
        /// </summary>
        protected override RunQueryResult RefreshQueriesAtSelection()
        {
            var selection = Core.GetActiveSelection();
            var queries = AtlasAddIn.GetQueriesAtSelection(selection).ToArray();
            return this.Atlas.RefreshQueries(new RefreshParameter(queries, AtlasAddIn.IsMasterDetailRefreshSupported, true));
        }

        /// <summary>
        /// Returns an empty result when no query is registered under the control name.
        /// </summary>
        protected override RunQueryResult RefreshQueriesAtControlName(string controlName)
        {
            RunQueryResult result = new RunQueryResult();
            var query = AtlasAddIn.DocumentQueryManager.GetQuery(controlName);
            if (query != null)
            {
                result = this.Atlas.RefreshQueries(new RefreshParameter(new[] { query }, true, true));
            }
            return result;
        }

        /// <summary>
        /// Holds Core.IsBusy true while the action runs and restores the earlier value even on an
        /// exception, so a nested call does not clear a flag an outer call still needs.
        /// </summary>
        public override void DisableEvents(Action action)
        {
            bool oldIsBusy = Core.IsBusy;
            Core.IsBusy = true;
            try
            {
                action();
            }
            finally
            {
                Core.IsBusy = oldIsBusy;
            }
        }

        /// <summary>
        /// Refreshes all saved queries first and calls RemoveUnusedQueries only after that; an
        /// exception from the refresh skips the removal and is caught by RefreshAll.
        /// </summary>
        protected override RunQueryResult InternalRefreshAllQueries(bool isForceRefresh)
        {
            var queries = AtlasAddIn.DocumentQueryManager.GetSavedQueries();
            var result = this.RefreshQueriesOnly(new RefreshParameter(queries, AtlasAddIn.IsMasterDetailRefreshSupported, isForceRefresh));
            AtlasAddIn.RemoveUnusedQueries();
            return result;
        }
    }

    public abstract class AddInRefreshLogicBase : IAddInRefreshLogic
    {
        protected AddInRefreshLogicBase(IAtlasController atlas)
        {
            Atlas = atlas;
        }
        protected IAtlasController Atlas
        {
            get;
        }
        protected IAddInAtlas AtlasAddIn
        {
            get { return Atlas.AtlasAddIn; }
        }
        protected IAddInCore Core
        {
            get { return Atlas.Core; }
        }

        /// <summary>
        /// Passes the contextual resolve flag to the runner and sorts the queries by the dependency
        /// graph before running them. Queries marked for manual refresh are skipped unless forced.
        /// Each result is merged into the total, and the loop stops at the first merged result that
        /// has errors, so later queries do not run.
        /// </summary>
        protected RunQueryResult RefreshQueriesOnly(RefreshParameter refreshParameter)
        {
            RunQueryResult result = new RunQueryResult();
            var queryRunner = AtlasAddIn.GetQueryRunner();
            queryRunner.IsContextualResolve = refreshParameter.IsContextualResolve;

            refreshParameter.Sort(AtlasAddIn.CreateQueryDependencyGraph());

            foreach (var refreshQuery in refreshParameter.Queries)
            {
                if (refreshParameter.IsForceRefresh || !refreshQuery.IsManualRefresh)
                {
                    var queryResult = queryRunner.Run(Atlas, new RunQueryParameter(refreshQuery).SetPreviousQuery(refreshQuery).SetRefresh());
                    result.Merge(queryResult);
                    if (result.HasErrors)
                    {
                        break;
                    }
                }
            }
            return result;
        }
        
        abstract protected RunQueryResult InternalRefreshAllQueries(bool isForceRefresh);
        abstract protected RunQueryResult RefreshQueriesAtSelection();
        abstract protected RunQueryResult RefreshQueriesAtControlName(string controlName);


        abstract public void DisableEvents(Action action);


        /// <summary>
        /// Does nothing and returns an empty result when there are no queries, or when the add-in
        /// uses manual refresh and the call is not forced.
        /// </summary>
        public RunQueryResult RefreshQueries(RefreshParameter refreshParameter)
        {
            RunQueryResult result = null;
            if (refreshParameter.Queries.Any())
            {
                if (refreshParameter.IsForceRefresh || !AtlasAddIn.IsManualRefresh)
                {
                    DisableEvents(() =>
                        {
                            result = this.RefreshQueriesOnly(refreshParameter);
                        });
                }
            }
            return result ?? new RunQueryResult();
        }

        /// <summary>
        /// An exception from InternalRefreshAllQueries is added as an error to the starting result
        /// instead of escaping.
        /// </summary>
        public RunQueryResult RefreshAll(bool isForceRefresh)
        {
            RunQueryResult result = new RunQueryResult();
            if (isForceRefresh || !AtlasAddIn.IsManualRefresh)
            {
                DisableEvents(() =>
                {
                    try
                    {
                        result = this.InternalRefreshAllQueries(isForceRefresh);
                    }
                    catch (Exception e)
                    {
                        result.AddError(e);
                    }
                });
            }
            return result;
        }

        public RunQueryResult RefreshSelection()
        {
            return RefreshQueriesAtSelection();
        }

        /// <summary>
        /// A null or empty control name returns an empty result without a lookup.
        /// </summary>
        public RunQueryResult RefreshQueriesInControl(string controlName)
        {
            RunQueryResult result = null;
            if (!String.IsNullOrEmpty(controlName))
            {
                result = RefreshQueriesAtControlName(controlName);
            }
            return result ?? new RunQueryResult();
        }

        /// <summary>
        /// Cleans the query before running it in insert mode, both inside DisableEvents.
        /// </summary>
        public RunQueryResult RunQuery(RunQueryBase runner, RunQueryParameter runParameter)
        {
            RunQueryResult result = null;
            DisableEvents(() =>
                {
                    Atlas.CleanQuery(runParameter.Query);
                    result = runner.Run(this.Atlas, runParameter.SetInsert());
                });
            return result ?? new RunQueryResult();
        }
    }
}
