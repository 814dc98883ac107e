using System;

namespace CyriRen.Atlas6.Scheduler.Common
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Runs the action on the object (callers pass it on with ?. so a null is skipped).
        /// </summary>
        public static void Let<T>(this T value, Action<T> action)
        {
            action(value);
        }
    }
}
