/*
 * States of a batch run. The default value is NotStarted.
 */
namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public enum BatchState
    {
        NotStarted,
        Completed,
        Stopped,
        Running,
    }

}
