/*
 * Enumerates the status values of a batch task and the actions available after a batch error.
 */
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasCommonClient.BatchUpload
{
    public enum TaskStatus
    {
        Ready,
        Success,
        Failure,
        Skipped
    }

    public enum BatchErrorAction
    {
        Skip, 
        Resume,
        Restart,
        Cancel
    }
}
