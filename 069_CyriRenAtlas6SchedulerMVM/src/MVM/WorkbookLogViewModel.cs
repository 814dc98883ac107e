/*
 * Adapts a WorkbookLog into the display properties of IWorkbookViewModelLog: times, humanized
 * durations, error state and file names. Each property is read live from the log on every access,
 * except Messages, which is copied once at construction. NullWorkbookLogViewModel is a plain
 * settable implementation used when a workbook has no log.
 */
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;
using Humanizer;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM
{
    public class WorkbookLogViewModel : IWorkbookViewModelLog
    {
        public WorkbookLogViewModel(AtlasScheduler scheduler, WorkbookViewModel workbook, WorkbookLog log)
        {
            // The workbook and the log are required; the scheduler may be null, which is what
            // CreateSample passes.
            if (workbook == null)
                throw new NullReferenceException("Workbook cannot be null");
            if (log == null)
                throw new NullReferenceException("Log cannot be null");

            this.Scheduler = scheduler;
            this.Workbook = workbook;
            this.Log = log;

            // The messages are copied once into this object's own list and are not refreshed
            // afterwards.
            var messages = this.Log.GetMessages();
            this.Messages.AddRange(messages);
        }

        private AtlasScheduler Scheduler { get; set; }

        public List<string> Messages { get; } = new List<string>();

        private WorkbookViewModel Workbook { get; set; }
        private WorkbookLog Log { get; set; }


        /// <summary>
        /// Gives relative wording measured against the current local time; for example, an EndTime
        /// two hours back reads "2 hours ago".
        /// </summary>
        public string LastUpdatedText { get { return this.Log.EndTime.Humanize(false, culture: CultureInfo.InvariantCulture); } }
        /// <summary>
        /// Names only the largest unit, going down to milliseconds; for example, 90 seconds reads
        /// "1 minute".
        /// </summary>
        public string DurationText { get { return this.Log.Duration.Humanize(culture: CultureInfo.InvariantCulture, minUnit: Humanizer.Localisation.TimeUnit.Millisecond); } }

        public bool IsError { get { return this.Log.HasError(); } }

        public string OriginalFileTitle { get { return System.IO.Path.GetFileNameWithoutExtension(this.OriginalFileName); } }
        public string OriginalFileName { get { return this.Workbook.OriginalFile; } }

        public string LastOutputFileTitle
        {
            get
            {
                // A blank or whitespace-only output name shows the no-output constant instead of
                // an empty title.
                if (!string.IsNullOrWhiteSpace(this.Log.OutputFileName))
                {
                    return System.IO.Path.GetFileNameWithoutExtension(this.Log.OutputFileName);
                }
                else
                {
                    return Constants.WORKBOOK_LOG_NO_OUTPUT_FILE;
                }
            }
        }
        public string LastOutputFileName { get { return this.Log.OutputFileName; } }

        public DateTime StartTime => this.Log.StartTime;

        public DateTime EndTime => this.Log.EndTime;

        public TimeSpan Duration => this.Log.Duration;

        /// <summary>
        /// Unlike LastOutputFileTitle, this counts a whitespace-only name as present.
        /// </summary>
        public bool HasLastOutputFileName => !string.IsNullOrEmpty(this.LastOutputFileName);

        public static WorkbookLogViewModel CreateSample(int duration, WorkbookViewModel workbook)
        {
            var log = new WorkbookLog("workbook.xlsx");
            log.StartTime = DateTime.Now.Subtract(TimeSpan.FromMinutes(duration));
            log.EndTime = DateTime.Now;

            // No scheduler is passed, and the sample log spans the given number of minutes ending
            // now.
            return new WorkbookLogViewModel(null, workbook, log);
        }
    }

    /// <summary>
    /// Plain settable properties with empty-string defaults; the DateTime and TimeSpan members
    /// start at their zero values, and IsError is false until set.
    /// </summary>
    public class NullWorkbookLogViewModel : IWorkbookViewModelLog
    {
        public DateTime StartTime { get; set; }

        public bool HasLastOutputFileName { get; set; }

        public string LastUpdatedText { get; set; } = string.Empty;
        public string DurationText { get; set; } = string.Empty;

        public bool IsError { get; set; }

        public string LastOutputFileName { get; set; } = string.Empty;
        public string LastOutputFileTitle { get; set; } = string.Empty;

        public string OriginalFileTitle { get; set; } = string.Empty;
        public string OriginalFileName { get; set; } = string.Empty;

        public DateTime EndTime { get; set; }

        public TimeSpan Duration { get; set; }

        public List<string> Messages { get; } = new List<string>();
    }
}
