/*
 * Builds a home-screen history entry for a job run: it copies the title, duration and last run
 * time from the job and composes a description from the workbook count and the duration. For
 * example, 5 workbooks and an 80-second run give "(5 file(s) - 1 minute)", because the duration is
 * humanized to a single unit.
 */
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;
using Humanizer;
using System;
using System.Globalization;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Home
{
    /// <summary>
    /// Represents a History item of type job. E.g. scheduled jobs, on-demand refreshes.
    /// </summary>
    public sealed class JobHistoryItemViewModel : HistoryItemBaseViewModel
    {
        public JobHistoryItemViewModel(RefreshJobViewModel job, int workbookRefreshCount)
        {
            if (job != null)
            {
                Title = job.Title;
                // A missing duration becomes zero and a missing time becomes DateTime.MinValue, so
                // a job with no LastUpdated still gives a non-null LastUpdated; with a null job
                // both keep their defaults.
                Duration = job.LastRunDuration ?? TimeSpan.Zero;
                LastUpdated = job.LastUpdated ?? DateTime.MinValue;
            }

            this.WorkbookRefreshCount = workbookRefreshCount;

            // Runs after the count is assigned, so the first description already includes it.
            Update();
        }

        public override void Update()
        {
            base.Update();
            Description = string.Format("({0} file(s) - {1})", WorkbookRefreshCount,
                Duration.Humanize(1, CultureInfo.InvariantCulture, maxUnit: Humanizer.Localisation.TimeUnit.Week, minUnit: Humanizer.Localisation.TimeUnit.Millisecond));
        }

        public TimeSpan Duration { get; set; }

        private int _workbookRefreshCount;
        private int WorkbookRefreshCount
        {
            get
            {
                return _workbookRefreshCount;
            }
            set
            {
                Set(() => WorkbookRefreshCount, ref _workbookRefreshCount, value);
            }
        }

        public string Description { get; set; }
    }
}
