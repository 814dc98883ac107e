/*
 * A timer with a Tick action, an Interval, and Start and Stop; obtained from
 * IViewService.CreateInterval.
 */
using System;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
    public interface ITimer
    {
        void Start();
        void Stop();

        Action Tick { get; set; }
        TimeSpan Interval { get; set; }

    }
}
