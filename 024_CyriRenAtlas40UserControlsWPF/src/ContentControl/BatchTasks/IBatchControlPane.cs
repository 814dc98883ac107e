using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks
{
    /// <summary>
    /// The task pane that holds the batch panes: moves to its next pane and hands a batch task
    /// to every pane.
    /// </summary>
    public interface IBatchControlPane
    {
        void NextPane();

        void LoadBatchTask(BatchTask task);
    }
}
