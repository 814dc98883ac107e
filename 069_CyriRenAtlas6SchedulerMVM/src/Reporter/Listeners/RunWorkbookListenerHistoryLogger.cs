/*
 * Records refresh history. A WorkbookLog is attached to the workbook's entry when a run begins,
 * and each query gets a QueryLog that is added to it when the query ends. Both logs are held
 * between calls, so events must arrive in order: OnBeginRun first, query exceptions only between a
 * query's begin and end, and nothing after OnEndRun clears the workbook log.
 */
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using System;
using System.IO;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.Listeners
{
    public class RunWorkbookListenerHistoryLogger : IRunWorkbookListener
    {
        private WorkbookLog WorkbookRefreshLog { get; set; }
        private QueryLog QueryHistory { get; set; }

        public void OnBeginRun(RunWorkbook workbook, RunProfile profile, string originalFileName)
        {
            this.WorkbookRefreshLog = new WorkbookLog(originalFileName);
            workbook.WorkbookEntry.Logs.Add(this.WorkbookRefreshLog);
            this.WorkbookRefreshLog.Start();
            RunProfile profileCopy = profile.Copy();
            this.WorkbookRefreshLog.Profile = profileCopy;
        }

        public void OnBeginRunQuery(RunWorkbook workbook, QueryEntry query)
        {
            this.QueryHistory = new QueryLog(query.Id);
            this.QueryHistory.Start();
        }

        public void OnEndRunQuery(RunWorkbook workbook, QueryEntry query)
        {
            this.QueryHistory.Stop();
            this.WorkbookRefreshLog.Queries.Add(this.QueryHistory);
            this.QueryHistory = null;
        }

        public void OnEndRun(RunWorkbook workbook, string outputFileName)
        {
            this.WorkbookRefreshLog.Stop();
            // The output name is logged only when that file exists on disk at the end of the run.
            if (File.Exists(outputFileName))
            {
                this.WorkbookRefreshLog.OutputFileName = outputFileName;
            }
            this.WorkbookRefreshLog = null;
        }

        public void OnQueryException(Exception exception)
        {
            this.QueryHistory.AddException(exception);
        }

        public void OnWorkbookException(Exception exception)
        {
            this.WorkbookRefreshLog.AddException(exception);
        }

        public void OnWorkbookCancelled()
        {
            this.WorkbookRefreshLog.Messages.Add("Refresh cancelled");
        }

        public void RaiseStatus(string status)
        {

        }
    }
}
