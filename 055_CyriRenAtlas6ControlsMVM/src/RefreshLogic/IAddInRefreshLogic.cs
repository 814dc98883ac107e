/*
 * Refresh and run operations for queries, each returning a RunQueryResult: by parameter, all
 * (optionally forced), the current selection, or the queries in a named control. DisableEvents
 * takes an Action delegate.
 */
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using System;

namespace CyriRen.Atlas6.Controls.MVM.RefreshLogic
{
    public interface IAddInRefreshLogic
    {
        RunQueryResult RefreshQueries(RefreshParameter refreshParameter);
        RunQueryResult RefreshAll(bool isForceRefresh);
        RunQueryResult RefreshSelection();
        RunQueryResult RefreshQueriesInControl(string controlName);
        RunQueryResult RunQuery(RunQueryBase runner, RunQueryParameter runParameter);
        void DisableEvents(Action action);
    }
}
