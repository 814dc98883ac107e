/*
 * Callbacks for scheduler-wide events (start, pause, resume, shutdown) and for start-up of the
 * scheduling service, including its failure. It also covers per-job events on RefreshJobViewModel:
 * add, delete, pause, resume, run begin, end and exceptions, updates, status changes, and active
 * job switches.
 */
using System;
using CyriRen.Atlas6.Scheduler.MVM.Common;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Listeners
{
    [EventListener]
    public interface IAtlasSchedulerListener
    {
        void OnStart();
        void OnPause();
        void OnResume();
        void OnShutdown();
        void OnAddJob(RefreshJobViewModel job);
        void OnDeleteJob(RefreshJobViewModel job);
        void OnPauseJob(RefreshJobViewModel job);
        void OnResumeJob(RefreshJobViewModel job);
        void OnJobRunBegin(RefreshJobViewModel job);
        void OnJobRunEnd(RefreshJobViewModel job);
        void OnJobRunException(RefreshJobViewModel job, Exception exception);
        void OnJobUpdated(RefreshJobViewModel job);
        void OnJobStatusUpdated(RefreshJobViewModel job);
        void OnActiveJobChanged(RefreshJobViewModel lastActive, RefreshJobViewModel newActive);


        void OnStartingService();
        void OnServiceStarted();
        void OnStartServiceException(Exception exception);
    }
}
