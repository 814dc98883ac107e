/*
 * Mirrors workbook run progress from the reporter into the view models of a host. When a run
 * begins or ends, it finds the host's view model whose WorkbookEntry is the same reference as the
 * run's, then updates its status and running flag. Status text raised during a run is copied to
 * the host's inner status text, and query-level, exception and cancellation callbacks do nothing.
 */
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM;
using CyriRen.Atlas6.Scheduler.MVM.Reporter;
using CyriRen.Atlas6.Scheduler.MVM.Reporter.Listeners;
using System;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Listeners
{
    public class RefreshJobRunWorkookListener : IRunWorkbookListener
    {
        public RefreshJobRunWorkookListener(IWorkbookViewModelHost host)
        {
            Host = host;
        }

        public IWorkbookViewModelHost Host { get; set; }

        public void OnBeginRun(RunWorkbook workbook, RunProfile profile, string originalFileName)
        {
            foreach (WorkbookViewModel model in Host.GetWorkbooks())
            {
                // Entries are compared by reference, and the loop stops after the first match.
                if (model.WorkbookEntry == workbook.WorkbookEntry)
                {
                    model.Status = WorkbookRunningStatus.Running;
                    model.IsWorkbookRunning = true;

                    break;
                }
            }
        }

        public void OnBeginRunQuery(RunWorkbook workbook, QueryEntry query)
        {
        }

        public void OnEndRunQuery(RunWorkbook workbook, QueryEntry query)
        {
        }

        public void OnEndRun(RunWorkbook workbook, string outputFileName)
        {
            foreach (WorkbookViewModel model in Host.GetWorkbooks())
            {
                if (model.WorkbookEntry == workbook.WorkbookEntry)
                {
                    // The result comes from the entry's most recent log entry: if it records an
                    // error the workbook ends as Error, otherwise Completed.
                    bool hasError = model.WorkbookEntry.GetLastEntry().HasError();

                    model.Status = hasError ? WorkbookRunningStatus.Error : WorkbookRunningStatus.Completed;
                    model.IsWorkbookRunning = false;
                    model.UpdateStatus();
                    break;
                }
            }
        }

        public void OnQueryException(Exception exception)
        {
        }

        public void OnWorkbookException(Exception exception)
        {
        }

        public void OnWorkbookCancelled()
        {
        }

        public void RaiseStatus(string status)
        {
            Host.InnerStatusText = status;
        }
    }
}
