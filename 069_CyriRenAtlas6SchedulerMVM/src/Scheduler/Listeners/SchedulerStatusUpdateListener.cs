/*
 * Keeps the status text of the scheduler, its jobs and their workbooks current. An interval timer
 * from the view service ticks about every 749 ms and rebuilds each job's status line from its run
 * state. Event overrides set per-workbook states, record when each run began and show short-lived
 * messages. Most of those messages stop the timer so a tick cannot overwrite them, and each clears
 * itself after a delay only if nothing replaced it. Ticks do nothing until the scheduler is
 * licensed and service start has either succeeded or failed.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;
using Humanizer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Listeners
{
    public class SchedulerStatusUpdateListener : AtlasSchedulerListenerBase
    {
        /// <summary>
        /// Set by both OnServiceStarted and OnStartServiceException, so ticks resume after either
        /// outcome of service start.
        /// </summary>
        private bool ServiceInitialized;

        public SchedulerStatusUpdateListener(AtlasScheduler scheduler)
        {
            Scheduler = scheduler;
            // The scheduler is checked before the timer is created, because the timer comes from
            // Scheduler.ViewService.
            if (Scheduler == null)
            {
                throw new Exception($"{Constants.APP_TITLE} must be set");
            }

            // The timer starts at once, but OnTimerElapsed returns early until ServiceInitialized
            // is set.
            Timer = ViewService.CreateInterval();

            Timer.Interval = TimeSpan.FromMilliseconds(749);
            Timer.Tick = OnTimerElapsed;
            Timer.Start();
        }

        private AtlasScheduler Scheduler { get; set; }

        private void OnTimerElapsed()
        {
            if (!Scheduler.IsLicensed)
            {
                return;
            }

            if (!ServiceInitialized)
            {
                return;
            }

            // While the scheduler is paused, job lines are blanked and the scheduler text says
            // paused, with a client error suffix when the client service reports an error;
            // workbook statuses are not refreshed.
            if (Scheduler.IsSchedulerPaused)
            {
                string schedulerText = $"{Constants.APP_TITLE} paused";

                if (Scheduler.ClientServiceStatus.Status == ServiceStatus.Error)
                {
                    schedulerText += " : Client error";
                }

                foreach (var job in Scheduler.ScheduledJobs)
                {
                    job.StatusText = string.Empty;
                }

                Scheduler.StatusText = schedulerText;
                return;
            }

            // An unpaused tick clears the scheduler text, so a message from SetSchedulerStatus
            // lasts only while the timer is stopped.
            Scheduler.StatusText = string.Empty;

            foreach (var workbookModel in Scheduler.OnDemandWorkbooks.GetWorkbooks())
            {
                workbookModel.UpdateStatus();
            }

            var jobs = Scheduler.ScheduledJobs.ToArray();
            foreach (var job in jobs)
            {
                if (job.IsJobRunning)
                {
                    // A running job gets new text only after OnJobRunBegin has recorded its start;
                    // until then its previous text stays.
                    if (JobStartTimes.ContainsKey(job))
                    {
                        DateTime startTime = JobStartTimes[job];

                        string elapsedTimeString = (DateTime.Now - startTime).Humanize(culture: CultureInfo.InvariantCulture);

                        if (job.IsCancellingRefresh())
                        {
                            job.StatusText = $"Cancelling... ({elapsedTimeString})";
                            continue;
                        }

                        var inProgressWorkbooks = job.WorkbooksBeingRefreshed ?? new List<WorkbookViewModel>();

                        var workbook = job.RunningWorkbook;

                        // The generic text is replaced by a position when the running workbook is
                        // in the in-progress list, e.g. index 2 of 5 gives 'Refreshing 3 of 5...
                        // (elapsed) '.
                        job.StatusText = $"Refreshing... ({elapsedTimeString})";

                        if (workbook != null)
                        {
                            int indexOf = inProgressWorkbooks.IndexOf(workbook);
                            if (indexOf >= 0)
                            {
                                string nextInLineString = $"{indexOf + 1} of {inProgressWorkbooks.Count}";

                                job.StatusText = $"Refreshing {nextInLineString}... ({elapsedTimeString}) ";
                            }
                        }
                    }
                }
                else if (!job.IsPaused)
                {
                    DateTime? nextRunTime = job.NextRunTime;
                    if (nextRunTime.HasValue)
                    {
                        // With utcDate false, Humanizer treats the time as local and gives
                        // relative text such as 'in 2 hours'.
                        job.StatusText = "Next refresh: " + nextRunTime.Humanize(false, null, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        job.StatusText = string.Empty;
                    }
                }
                else
                {
                    job.StatusText = "Paused";
                }
            }
        }

        private ITimer Timer { get; set; }

        /// <summary>
        /// Keyed by job instance; each run begin overwrites that job's start time.
        /// </summary>
        private readonly Dictionary<RefreshJobViewModel, DateTime> JobStartTimes = new Dictionary<RefreshJobViewModel, DateTime>();

        public override void OnJobRunBegin(RefreshJobViewModel job)
        {
            JobStartTimes[job] = DateTime.Now;

            // Paused workbooks keep their previous status and error flag, and every other workbook
            // is reset to Ready before the run.
            foreach (var workbook in job.Workbooks)
            {
                if (workbook.IsPaused)
                {
                    continue;
                }

                workbook.Status = WorkbookRunningStatus.Ready;
                workbook.IsLastRunError = false;
            }
        }

        public override async void OnJobRunEnd(RefreshJobViewModel job)
        {
            foreach (var workbook in job.Workbooks)
            {
                if (workbook.IsPaused)
                {
                    continue;
                }

                workbook.UpdateStatus();
                workbook.Status = workbook.LastLog.IsError ? WorkbookRunningStatus.Error : WorkbookRunningStatus.Completed;
            }

            // The timer is stopped during the one-second completion message so a tick cannot
            // overwrite it, and it restarts even when no duration is set.
            Timer.Stop();

            if (job.LastRunDuration.HasValue)
            {
                string humanized = job.LastRunDuration.Value.Humanize(culture: CultureInfo.InvariantCulture);
                string status = $"Refresh completed in {humanized}";
                await SetStatus(job, status, 1000).ConfigureAwait(true);
            }

            Timer.Start();
        }

        public override async void OnJobRunException(RefreshJobViewModel job, Exception exception)
        {
            string status = $"Error: {exception.Message}";
            // This handler does not stop the timer, so the next tick can replace the error text
            // before the second has passed.
            await SetStatus(job, status, 1000).ConfigureAwait(true);
        }

        public override async void OnPauseJob(RefreshJobViewModel job)
        {
            Timer.Stop();
            await SetStatus(job, "Paused", 1000).ConfigureAwait(true);
            Timer.Start();
        }

        public override async void OnResumeJob(RefreshJobViewModel job)
        {
            Timer.Stop();

            await SetStatus(job, "Resumed", 1000).ConfigureAwait(true);

            Timer.Start();
        }

        private async Task SetSchedulerStatus(string text, int delay)
        {
            Scheduler.StatusText = text;
            await Task.Delay(delay).ConfigureAwait(true);
            if (Scheduler.StatusText == text)
            {
                Scheduler.StatusText = string.Empty;
            }
        }

        private async Task SetStatus(RefreshJobViewModel job, string text, int delay)
        {
            job.StatusText = text;
            await Task.Delay(delay).ConfigureAwait(true);
            // The text is cleared only if it is still the one set here, so a newer message written
            // during the delay is left in place.
            if (job.StatusText == text)
            {
                job.StatusText = string.Empty;
            }
        }

        public override void OnStartingService()
        {
            // The timer stays stopped for the whole start attempt and restarts only after the
            // success or failure message has timed out.
            Timer.Stop();
            string status = $"Starting {Constants.APP_SERVICE}...";

            Scheduler.StatusText = $"Starting {Constants.APP_SERVICE}...";

            Scheduler.SchedulerServiceStatus.Title = status;
            Scheduler.SchedulerServiceStatus.Status = ServiceStatus.Initializing;
            Scheduler.SchedulerServiceStatus.ErrorMessage = "";
        }

        public override async void OnServiceStarted()
        {
            ServiceInitialized = true;

            string status = $"{Constants.APP_SERVICE} running.";

            Scheduler.SchedulerServiceStatus.Title = status;
            Scheduler.SchedulerServiceStatus.Status = ServiceStatus.Ready;

            // The callback passed with the toast activates the scheduler's window.
            ViewService.ShowToast(status, false, () =>
            {
                Scheduler.ViewService.ActivateWindow();
            });

            await SetSchedulerStatus(status, 3000).ConfigureAwait(true);

            Timer.Start();
        }

        public override async void OnStartServiceException(Exception exception)
        {
            // Failure still marks the service initialized so ticks run; the error is written to
            // the event log, shown as an error toast and kept for three seconds in the scheduler
            // text.
            ServiceInitialized = true;
            string APP_SERVICE = Constants.APP_SERVICE;
            string status = $"Failed to start {APP_SERVICE}: " + exception.Message;
            AtlasEventLog.Write(status, exception, EventLogEntryType.Error);

            Scheduler.SchedulerServiceStatus.Title = $"{APP_SERVICE} not started.";
            Scheduler.SchedulerServiceStatus.Status = ServiceStatus.Error;
            Scheduler.SchedulerServiceStatus.ErrorMessage = exception.Message;

            ViewService.ShowToast(status, true, null);
            await SetSchedulerStatus(status, 3000).ConfigureAwait(true);

            Timer.Start();
        }


        private IViewService ViewService => Scheduler.ViewService;
    }
}
