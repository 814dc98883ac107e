using System;

namespace CyriRen.Atlas6.Scheduler.MVM.Common
{
    /// <summary>
    /// Marks an event listener interface.
    /// </summary>
    public class EventListenerAttribute : Attribute
    {

        /// <summary>
        /// Applied to listener interfaces such as IRunWorkbookListener and IAtlasSchedulerListener.
        /// </summary>
        public EventListenerAttribute()
        {
        }
    }
}
