/*
 * Saves scheduler settings whenever scheduler or job state changes. Pausing or resuming the
 * scheduler, adding, deleting, pausing, resuming or updating a job, the end of a job run, and
 * shutdown each call the scheduler's SaveSettings. Start, run begin, status updates, errors and
 * service events do not trigger a save.
 */
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Listeners
{
    public class SchedulerStateSaveListener : AtlasSchedulerListenerBase
    {
        private AtlasScheduler Scheduler { get; }

        public SchedulerStateSaveListener(AtlasScheduler scheduler)
        {
            Scheduler = scheduler;
        }

        private void Save()
        {
            Scheduler.SaveSettings();
        }

        public override void OnPause()
        {
            Save();
        }

        public override void OnResume()
        {
            Save();
        }

        public override void OnAddJob(RefreshJobViewModel job)
        {
            Save();
        }

        public override void OnDeleteJob(RefreshJobViewModel job)
        {
            Save();
        }

        public override void OnPauseJob(RefreshJobViewModel job)
        {
            Save();
        }

        public override void OnResumeJob(RefreshJobViewModel job)
        {
            Save();
        }

        /// <summary>
        /// Saving at run end rather than run begin gives one save per completed run.
        /// </summary>
        public override void OnJobRunEnd(RefreshJobViewModel job)
        {
            Save();
        }

        public override void OnJobUpdated(RefreshJobViewModel job)
        {
            Save();
        }

        public override void OnShutdown()
        {
            Save();
        }
    }
}
