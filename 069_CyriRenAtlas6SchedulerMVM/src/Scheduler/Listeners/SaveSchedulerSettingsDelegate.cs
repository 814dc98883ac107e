/*
 * Callback that receives scheduler settings to be saved.
 */
using CyriRen.Atlas6.Scheduler.MVM.DataModels;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Listeners
{
    public delegate void SaveSchedulerSettingsDelegate(SchedulerSettings settings);
}
