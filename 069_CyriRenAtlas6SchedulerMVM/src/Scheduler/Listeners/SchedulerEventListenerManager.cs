/*
 * Fans scheduler events out to registered listeners. The manager is itself a listener, and each
 * override forwards the call with the same arguments to every registered listener, in the order
 * they were added. Listeners can be added and removed while the scheduler runs.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Listeners
{
    public class SchedulerEventListenerManager : AtlasSchedulerListenerBase
    {
        private AtlasScheduler AtlasScheduler { get; }

        /// <summary>
        /// Registration order is call order, and a listener added twice receives each event twice.
        /// </summary>
        private List<IAtlasSchedulerListener> Listeners { get; set; } = new List<IAtlasSchedulerListener>();

        public SchedulerEventListenerManager(AtlasScheduler scheduler)
        {
            AtlasScheduler = scheduler;
        }

        public void AddListener(IAtlasSchedulerListener listener)
        {
            // A listener that adds or removes listeners from inside a callback changes this list
            // during a foreach, which makes the List enumerator throw.
            Listeners.Add(listener);
        }

        public void RemoveListener(IAtlasSchedulerListener listener)
        {
            // Remove drops only the first occurrence of a listener registered more than once;
            // removing one that is not present does nothing.
            Listeners.Remove(listener);
        }

        public override void OnStart()
        {
            // A listener that throws ends the loop, so later listeners miss the event and the
            // exception reaches the caller.
            foreach (var listener in Listeners)
            {
                listener.OnStart();
            }
        }

        public override void OnPause()
        {
            foreach (var listener in Listeners)
            {
                listener.OnPause();
            }
        }

        public override void OnResume()
        {
            foreach (var listener in Listeners)
            {
                listener.OnResume();
            }
        }

        public override void OnShutdown()
        {
            foreach (var listener in Listeners)
            {
                listener.OnShutdown();
            }
        }

        /// <summary>
        /// Every listener gets the same job instance, so a change one listener makes to the job is
        /// visible to the listeners after it.
        /// </summary>
        public override void OnAddJob(RefreshJobViewModel job)
        {
            foreach (var listener in Listeners)
            {
                listener.OnAddJob(job);
            }
        }

        public override void OnDeleteJob(RefreshJobViewModel job)
        {
            foreach (var listener in Listeners)
            {
                listener.OnDeleteJob(job);
            }
        }

        public override void OnPauseJob(RefreshJobViewModel job)
        {
            foreach (var listener in Listeners)
            {
                listener.OnPauseJob(job);
            }
        }

        public override void OnResumeJob(RefreshJobViewModel job)
        {
            foreach (var listener in Listeners)
            {
                listener.OnResumeJob(job);
            }
        }

        /// <summary>
        /// Run begin and run end are separate calls, and nothing here pairs them or tracks which
        /// jobs are running.
        /// </summary>
        public override void OnJobRunBegin(RefreshJobViewModel job)
        {
            foreach (var listener in Listeners)
            {
                listener.OnJobRunBegin(job);
            }
        }

        public override void OnJobRunEnd(RefreshJobViewModel job)
        {
            foreach (var listener in Listeners)
            {
                listener.OnJobRunEnd(job);
            }
        }

        public override void OnJobUpdated(RefreshJobViewModel job)
        {
            foreach (var listener in Listeners)
            {
                listener.OnJobUpdated(job);
            }
        }

        public override void OnJobStatusUpdated(RefreshJobViewModel job)
        {
            foreach (var listener in Listeners)
            {
                listener.OnJobStatusUpdated(job);
            }
        }

        /// <summary>
        /// Nothing is caught here; the exception object is passed to each listener unchanged.
        /// </summary>
        public override void OnJobRunException(RefreshJobViewModel job, Exception exception)
        {
            foreach (var listener in Listeners)
            {
                listener.OnJobRunException(job, exception);
            }
        }

        public override void OnActiveJobChanged(RefreshJobViewModel lastActive, RefreshJobViewModel newActive)
        {
            foreach (var listener in Listeners)
            {
                listener.OnActiveJobChanged(lastActive, newActive);
            }
        }

        /// <summary>
        /// Service start stages are forwarded in whatever order the caller raises them, and the
        /// manager keeps no record of which stage was reached.
        /// </summary>
        public override void OnStartingService()
        {
            foreach (var listener in Listeners)
            {
                listener.OnStartingService();
            }
        }

        public override void OnServiceStarted()
        {
            foreach (var listener in Listeners)
            {
                listener.OnServiceStarted();
            }
        }

        public override void OnStartServiceException(Exception exception)
        {
            foreach (var listener in Listeners)
            {
                listener.OnStartServiceException(exception);
            }
        }
    }
}
