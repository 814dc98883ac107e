/*
 * Gives every BatchRunner event an empty virtual hook, so a listener overrides only the events it
 * needs and ignores the rest.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public abstract class BatchRunnerListenerBase
    {
        public virtual void OnReset()
        {}

        public virtual void OnSplitUpload(UploadStatement statement)
        {
        }

        public virtual void OnStatementExecuted(Statement statement)
        {}

        /// <summary>
        /// Raised just before OnStatementExecuted for the same statement.
        /// </summary>
        public virtual void OnStatusChanged(Statement statement)
        {}
        public virtual void OnRunBatchSuccess()
        {
        }

        public virtual void OnRunBatchError()
        {
        }

        public virtual void OnStatementExecuting(Statement statement)
        {   }

        public virtual void OnBatchStarting()
        {}
    }
}
