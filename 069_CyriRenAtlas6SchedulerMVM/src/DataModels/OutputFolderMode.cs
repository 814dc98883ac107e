/*
 * Choices for the output folder: the same folder or a custom one.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    public enum OutputFolderMode
    {
        Same,
        Custom
    }
}
