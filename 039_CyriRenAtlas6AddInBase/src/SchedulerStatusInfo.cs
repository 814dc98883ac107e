/*
 * Immutable pair of a scheduler status message and whether the scheduler can be used.
 */
namespace CyriRen.Atlas6.AddIn.Base
{
    public class SchedulerStatusInfo
    {
        public string Message { get; }
        public bool CanUse { get; }

        public SchedulerStatusInfo(string message, bool canUse)
        {
            Message = message;
            CanUse = canUse;
        }
    }
}
