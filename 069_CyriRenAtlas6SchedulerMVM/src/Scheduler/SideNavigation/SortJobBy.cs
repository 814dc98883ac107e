/*
 * Keys for sorting the job list: title, duration, last update.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.SideNavigation
{
    public enum SortJobBy
    {
        Title,
        Duration,
        LastUpdated
    }
}
