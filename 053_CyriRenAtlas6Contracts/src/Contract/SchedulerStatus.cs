/*
 * Enumerates states a scheduler reports through GetStatus and GetStatusAsync.
 */
namespace CyriRen.Atlas6.Contracts.Contract
{
    public enum SchedulerStatus
    {
        Initializing,
        ClientError,
        Unlicensed,
        Licensed,
    }
}
