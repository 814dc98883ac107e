/*
 * Implements IAtlasSchedulerListener with empty virtual bodies, so a listener overrides only the
 * events it needs and ignores the rest. The events cover the scheduler lifecycle (start, pause,
 * resume, shutdown), per-job add, delete, pause, resume, run begin and end, updates and run
 * errors, changes of the active job, and the stages of starting a service.
 */
using System;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Listeners
{
    /// <summary>
    /// Subclasses in this code are a fan-out manager, a settings saver and a status updater.
    /// </summary>
    public abstract class AtlasSchedulerListenerBase : IAtlasSchedulerListener
    {
        public virtual void OnStart()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnShutdown()
        {
        }

        public virtual void OnAddJob(RefreshJobViewModel job)
        {
        }

        public virtual void OnDeleteJob(RefreshJobViewModel job)
        {
        }

        public virtual void OnPauseJob(RefreshJobViewModel job)
        {
        }

        public virtual void OnResumeJob(RefreshJobViewModel job)
        {
        }

        public virtual void OnJobRunBegin(RefreshJobViewModel job)
        {
        }

        public virtual void OnJobRunEnd(RefreshJobViewModel job)
        {
        }

        public virtual void OnJobUpdated(RefreshJobViewModel job)
        {
        }

        public virtual void OnJobStatusUpdated(RefreshJobViewModel job)
        {
        }

        /// <summary>
        /// Run exceptions come with the failing job, so overrides can report them per job.
        /// </summary>
        public virtual void OnJobRunException(RefreshJobViewModel job, Exception exception)
        {
        }

        public virtual void OnActiveJobChanged(RefreshJobViewModel lastActive, RefreshJobViewModel newActive)
        {
        }

        public virtual void OnStartingService()
        {
        }

        public virtual void OnServiceStarted()
        {
        }

        public virtual void OnStartServiceException(Exception exception)
        {
        }
    }
}
