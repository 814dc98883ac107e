/*
 * Callbacks raised while a workbook runs: begin and end of the whole run and of each query,
 * query-level and workbook-level exceptions, cancellation, and status text. Marked with
 * EventListener as a listener interface.
 */
using System;
using CyriRen.Atlas6.Scheduler.MVM.Common;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.Listeners
{
    [EventListener]
    public interface IRunWorkbookListener
    {
        void OnBeginRun(RunWorkbook workbook, RunProfile profile, string originalFileName);
        void OnBeginRunQuery(RunWorkbook workbook, QueryEntry query);
        void OnEndRunQuery(RunWorkbook workbook, QueryEntry query);
        void OnEndRun(RunWorkbook workbook, string outputFileName);
        void OnQueryException(Exception exception);
        void OnWorkbookException(Exception exception);

        void OnWorkbookCancelled();

        void RaiseStatus(string status);
    }
}
