/*
 * Fans each run callback out to every registered listener, in the order they were added, so one
 * IRunWorkbookListener can stand in for many. With no listeners each call does nothing. Calls are
 * synchronous and unguarded, so an exception from one listener reaches the caller and the
 * remaining listeners do not receive that event.
 */
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.Listeners
{
    public class RunWorkbookListenerManager : IRunWorkbookListener
    {
        /// <summary>
        /// Starts empty, so dispatch works before any listener is added. Duplicates are allowed,
        /// and a listener added twice receives each event twice.
        /// </summary>
        private List<IRunWorkbookListener> Listeners { get; set; } = new List<IRunWorkbookListener>();

        public void OnBeginRun(RunWorkbook workbook, RunProfile profile, string originalFileName)
        {
            foreach (var l in this.Listeners)
            {
                l.OnBeginRun(workbook, profile, originalFileName);
            }
        }

        public void OnBeginRunQuery(RunWorkbook workbook, QueryEntry query)
        {
            foreach (var l in this.Listeners)
            {
                l.OnBeginRunQuery(workbook, query);
            }
        }

        public void OnEndRunQuery(RunWorkbook workbook, QueryEntry query)
        {
            foreach (var l in this.Listeners)
            {
                l.OnEndRunQuery(workbook, query);
            }
        }

        public void OnEndRun(RunWorkbook workbook, string outputFileName)
        {
            foreach (var l in this.Listeners)
            {
                l.OnEndRun(workbook, outputFileName);
            }
        }

        public void AddListener(IRunWorkbookListener listener)
        {
            this.Listeners.Add(listener);
        }

        public void OnQueryException(Exception exception)
        {
            foreach (var l in this.Listeners)
            {
                l.OnQueryException(exception);
            }
        }

        public void OnWorkbookException(Exception exception)
        {
            foreach (var l in this.Listeners)
            {
                l.OnWorkbookException(exception);
            }
        }

        public void OnWorkbookCancelled()
        {
            foreach (var l in this.Listeners)
            {
                l.OnWorkbookCancelled();
            }
        }

        /// <summary>
        /// Status text is forwarded unchanged; what happens to it depends on each listener.
        /// </summary>
        public void RaiseStatus(string status)
        {
            foreach (var l in this.Listeners)
            {
                l.RaiseStatus(status);
            }
        }
    }
}
