/*
 * Forwards BatchRunner's events to a BatchRuntimeViewModel. Each statement event looks up the
 * StatementViewModel that wraps the same Statement object and passes it on. First throws
 * InvalidOperationException when no view model matches, and that exception goes back to the
 * runner's caller.
 */
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class BatchRunnerListener : BatchRunnerListenerBase
    {
        public BatchRunnerListener(BatchRuntimeViewModel runtime)
        {
            Runtime = runtime;
        }

        public BatchRuntimeViewModel Runtime { get; private set; }

        public override void OnReset()
        {
            Runtime.OnReset();
        }

        public override void OnRunBatchSuccess()
        {
            Runtime.OnRunBatchSuccess();
        }

        public override void OnRunBatchError()
        {
            Runtime.OnRunBatchError();
        }

        public override void OnBatchStarting()
        {
            Runtime.OnBatchStarting();
        }

        public override void OnSplitUpload(UploadStatement statement)
        {
            // Called after the split has replaced the statement's children, so BuildSubstatements
            // sees the new child list.
            StatementViewModel vm = Runtime.GetStatements().First(v => v.Statement == statement);
            
            Runtime.BuildSubstatements(vm);
        }

        public override void OnStatementExecuted(Statement statement)
        {
            StatementViewModel vm = Runtime.GetStatements().First(s => s.Statement == statement);

            Runtime.OnStatementExecuted(vm);
        }

        public override void OnStatementExecuting(Statement statement)
        {
            StatementViewModel vm = Runtime.GetStatements().First(s => s.Statement == statement);

            Runtime.OnStatementExecuting(vm);
        }

        public override void OnStatusChanged(Statement statement)
        {
            Runtime.GetStatements().First(st => st.Statement == statement).UpdateStatus();
        }
    }
}
