/*
 * Choices for naming output files: same, timestamped, or custom.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    public enum OutputFileMode
    {
        Same,
        Timestamped,
        Custom
    }
}
