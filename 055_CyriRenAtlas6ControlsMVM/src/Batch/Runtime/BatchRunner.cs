/*
 * Runs a batch of statements in order, executing each Active one through the
 * IBatchStatementExecution callback and reporting progress to a listener. Run, Resume and Skip
 * each start with a fresh StackFrame, adjust statement states, then call RunBatch, which walks the
 * top-level statements with RunStatements. RunStatement dispatches by statement type. A split
 * upload first asks the callback to split it into child upload statements, stores each child's
 * data in StackFrame.Values, and then recurses into RunStatements for the children, whose
 * RunUpload reads that data back. Any failure sets StackFrame.IsError, which stops the loop after
 * the current statement and picks the error completion event over the success one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonClient.BatchUpload;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class BatchRunner
    {
        /// <summary>
        /// Does the work for each statement kind: refreshing and setting text on controls, showing
        /// messages, splitting uploads and running uploads.
        /// </summary>
        public IBatchStatementExecution Callback { get; set; }

        private BatchRunnerListenerBase _listener;

        public BatchRunner(BatchTask batchTask, IBatchStatementExecution callback)
        {
            CaughtExceptions = new List<Exception>();

            Callback = callback;
            BatchTask = batchTask;
        }


        private void OnSplitUpload(UploadStatement statement)
        {
            Listener.OnSplitUpload(statement);
        }

        private void OnStatementExecuting(Statement statement)
        {
            Listener.OnStatementExecuting(statement);
        }

        private void OnStatementExecuted(Statement statement)
        {
            // The status-changed event is raised before the executed event, so the listener
            // refreshes the statement's displayed status first.
            Listener.OnStatusChanged(statement);
            Listener.OnStatementExecuted(statement);
        }

        public BatchRunnerListenerBase Listener
        {
            get
            {
                // A NullListener is created on first access when none was set, so the On* helpers
                // can call Listener without a null check.
                return _listener ?? (_listener = new NullListener());
            }
            set
            {
                _listener = value;
            }
        }


        private BatchTask BatchTask { get; set; }

        /// <summary>
        /// Holds the per-run error flag and the data for split-upload children; Run, Resume and
        /// Skip each replace it, so neither carries over from a previous run.
        /// </summary>
        public StackFrame StackFrame { get; set; }

        private async Task RunBatch()
        {
            Listener.OnBatchStarting();

            await RunStatements(BatchTask.Statements);

            // OnBatchCompleted reads StackFrame.IsError to choose between the success and error
            // events.
            OnBatchCompleted();
        }

        private async Task RunStatements(List<Statement> statements)
        {
            foreach (Statement statement in statements)
            {
                OnStatementExecuting(statement);

                await PauseForUI();

                // Executing and executed events are raised for every statement reached, but only
                // Active statements are run; statements in any other state pass through untouched,
                // which is how Resume and Skip avoid repeating finished work.
                if (statement.Status.State == ExecutionState.Active)
                {
                    await RunStatement(statement);
                }

                OnStatementExecuted(statement);

                await PauseForUI();

                // After a failure the loop stops with the failing statement; a nested call for
                // split children stops the same way and leaves the flag set, so the outer loop
                // breaks too.
                if (StackFrame.IsError)
                {
                    break;
                }
            }
        }

        private static Task PauseForUI()
        {
            // Awaiting the short delay hands control back to the caller's context between events
            // before the next step runs.
            return Task.Delay(50);
        }

        private async Task RunStatement(Statement statement)
        {
            // Times the whole statement, including any split children, and the finally block
            // stores the time even when the method returns early or fails.
            Stopwatch stopWatch = Stopwatch.StartNew();

            try
            {
                if (statement is UploadStatement)
                {
                    var uploadStatement = (UploadStatement)statement;

                    if (uploadStatement.IsSplitByColumn)
                    {
                        // Children that already succeeded or were skipped are captured by title
                        // before the split rebuilds the child list; ToDictionary throws on two
                        // children with the same title, and the catch below records that as an
                        // error.
                        Dictionary<string, UploadStatement> successStatements = uploadStatement.Statements.OfType<UploadStatement>().Where(s => s.Status.State == ExecutionState.Successful || s.Status.State == ExecutionState.Skipped).ToDictionary(s => s.Title);
                       
                        // Replaces uploadStatement.Statements with new children and puts their
                        // upload data into StackFrame.Values.
                        RunSplitUpload(uploadStatement);

                        // A failed split leaves no usable children, so none are run.
                        if (uploadStatement.Status.State == ExecutionState.Error)
                        {
                            return;
                        }

                        await PauseForUI();

                        if (successStatements.Any())
                        {
                            // A new child whose title matches an earlier successful or skipped
                            // child takes over that status and is not run again. For example, if
                            // children A and B existed with A Successful, after the re-split the
                            // new A is Successful and only B can run.
                            foreach (var stat in uploadStatement.Statements.OfType<UploadStatement>())
                            {
                                UploadStatement successStat;
                                if (successStatements.TryGetValue(stat.Title, out successStat) && successStat != null)
                                {
                                    stat.Status = successStat.Status;
                                }
                            }
                        }

                        await RunStatements(uploadStatement.Statements);

                        if (StackFrame.IsError)
                        {
                            // A failing child marks the parent Error, so a later Resume re-runs
                            // the whole split, which refills StackFrame.Values for the new
                            // children.
                            SetStatus(uploadStatement, ExecutionState.Error);
                        }
                    }
                    else
                    {
                        RunUpload(uploadStatement);
                    }
                    return;
                }
                
                // Statement types not matched here pass through with no action and an unchanged
                // state.
                if (statement is SetTextStatement)
                {
                    RunSetText((SetTextStatement)statement);
                }
                else if (statement is RefreshStatement)
                {
                    RunRefresh((RefreshStatement)statement);
                }
                else if (statement is ShowMessageStatement)
                {
                    RunShowMessage((ShowMessageStatement)statement);
                }
            }
            catch (Exception e)
            {
                // Exceptions from any branch end here and stop the batch, including those from
                // RunUpload and RunShowMessage, which have no handler of their own; they are not
                // added to CaughtExceptions.
                SetStatus(statement, ExecutionState.Error);
                StackFrame.IsError = true;

                statement.Status.ErrorMessages.Add(e.Message);
            }
            finally
            {
                statement.Status.ElapsedTime = stopWatch.Elapsed;
            }
        }

        private void SetStatus(Statement statement, ExecutionState state)
        {
            statement.Status.State = state;
        }

        private void SkipStatement(Statement statement)
        {
            // Marks the statement and all its descendants Skipped, so RunStatements passes over
            // them.
            SetStatus(statement, ExecutionState.Skipped);

            foreach (var chld in statement.Statements)
            {
                SkipStatement(chld);
            }
        }

        private void OnBatchCompleted()
        {
            if (!StackFrame.IsError)
            {
                Listener.OnRunBatchSuccess();
            }
            else
            {
                Listener.OnRunBatchError();
            }
        }

        /// <summary>
        /// Exceptions caught in RunRefresh, RunSetText and RunSplitUpload are appended here; Run,
        /// Resume and Skip do not clear the list.
        /// </summary>
        public List<Exception> CaughtExceptions { get; set; }
        
        /// <summary>
        /// Returns each top-level statement to its initial status and drops its children, which a
        /// split upload rebuilds when it runs again, then notifies the listener.
        /// </summary>
        public void Reset()
        {
            foreach (var stat in BatchTask.Statements)
            {
                stat.ResetStatus();
                stat.Statements.Clear();
            }

            Listener.OnReset();
        }

        /// <summary>
        /// Retries only the top-level statements in Error: they are made Active and their status is
        /// reset, while Successful ones keep their state and are passed over.
        /// </summary>
        public Task Resume()
        {
            StackFrame = new StackFrame();

            foreach (var vm in BatchTask.Statements)
            {
                if (vm.Status.State == ExecutionState.Error)
                {
                    SetStatus(vm, ExecutionState.Active);
                    vm.ResetStatus();
                }
            }

            Listener.OnBatchStarting();

            return RunBatch();
        }

        /// <summary>
        /// Starts from scratch: Reset clears all statuses and split children before the batch runs.
        /// </summary>
        public Task Run()
        {
            StackFrame = new StackFrame();

            Reset();

            return RunBatch();
        }

        /// <summary>
        /// Marks each top-level statement in Error, with all its children, as Skipped and then
        /// continues the batch past it.
        /// </summary>
        public Task Skip()
        {
            StackFrame = new StackFrame();

            foreach (var vm in BatchTask.Statements)
            {
                if (vm.Status.State == ExecutionState.Error)
                {
                    SkipStatement(vm);
                }
            }

            Listener.OnReset();

            return RunBatch();
        }

        private void RunRefresh(RefreshStatement statement)
        {
            try
            {
                var controlToRefreshName = statement.ControlName;
                Callback.RefreshControl(controlToRefreshName);

                // Success is recorded only after the callback returns without throwing.
                statement.Status.State = ExecutionState.Successful;
            }
            catch (Exception e)
            {
                CaughtExceptions.Add(e);

                statement.Status.ErrorMessages.Add(e.Message);
                statement.Status.State = ExecutionState.Error;
                StackFrame.IsError = true;
            }
        }

        private void RunSetText(SetTextStatement statement)
        {
            try
            {
                var textValue = statement.Text;
                Callback.SetTextContent(statement.ControlName, textValue, false);
                statement.Status.State = ExecutionState.Successful;
            }
            catch (Exception e)
            {
                CaughtExceptions.Add(e);

                statement.Status.ErrorMessages.Add(e.Message);
                statement.Status.State = ExecutionState.Error;
                StackFrame.IsError = true;
            }
        }

        private void RunShowMessage(ShowMessageStatement stat)
        {
            // The state is set to Successful before the message is shown; an exception from
            // ShowMessage is then turned into Error by RunStatement's handler.
            SetStatus(stat, ExecutionState.Successful);
            Callback.ShowMessage("Atlas " + AtlasVersion.Release, stat.Message);
        }

        private void RunSplitUpload(UploadStatement uploadStatement)
        {
            try
            {

                SplitTaskResult result = Callback.SplitUploadStatement(uploadStatement);
                if (result.ResolveResult.HasErrors)
                {
                    // Errors from resolving the upload are combined into one message built from
                    // the resolve logs.
                    uploadStatement.Status.ErrorMessages.Add(TransactionLogHelper.GetErrorMessage(result.ResolveResult.Logs));
                    uploadStatement.Status.State = ExecutionState.Error;
                    StackFrame.IsError = true;
                }
                else
                {
                    // When SplitResult is null, the existing children and the statement's state
                    // are left as they were.
                    if (result.SplitResult != null)
                    {
                        uploadStatement.Statements.Clear();
                        // Maps each new child statement to its template's upload data; the pairs
                        // are copied into StackFrame.Values only after the listener has been told
                        // about the new children.
                        var templates = new Dictionary<object, object>();
                        foreach (SplitTemplate t in result.SplitResult.SplitItems)
                        {
                            var stat = new UploadStatement
                             {
                                 Title = t.Title,
                                 UploadQuery = t.UploadQuery,
                                 SplitByValue = t.SplitByValue
                             };
                            templates[stat] = t.UploadData;
                            
                            uploadStatement.Statements.Add(stat);
                        }
                        // Raised once the child list is complete, so the listener can build views
                        // for the children.
                        OnSplitUpload(uploadStatement);
                        foreach(var s in templates)
                        {
                            StackFrame.Values[s.Key] = s.Value;
                        }
                        if (!StackFrame.IsError)
                            SetStatus(uploadStatement, ExecutionState.Successful);
                        else
                            SetStatus(uploadStatement, ExecutionState.Error);

                    }

                }
            }
            catch (Exception e)
            {
                // Like a resolve error, an exception here sets StackFrame.IsError, so the batch
                // stops after a failed split.
                CaughtExceptions.Add(e);

                uploadStatement.Status.ErrorMessages.Add(e.Message);
                uploadStatement.Status.State = ExecutionState.Error;
                StackFrame.IsError = true;
            }
        }

        private void RunUpload(UploadStatement stat)
        {

            var query = stat.UploadQuery;

            ResolveUploadResult result;

            object queryResult;
            // Children created by a split find their prepared data in StackFrame.Values under
            // their own statement object and pass it to the callback; other uploads let the
            // callback get the data itself.
            if (StackFrame.Values.TryGetValue(stat, out queryResult))
            {
                var qr = (IList<IQueryResult>)queryResult;
 
                result = Callback.RunUpload(query, qr);
            }
            else
            {
                result = Callback.RunUpload(query);
            }

            var log = result;
            // Counts are summed over all logs; for example, two logs with 3 and 2 inserted records
            // give 5.
            int ins = log.Logs.Sum(r => r.InsertedRecords);
            int upd = log.Logs.Sum(r => r.UpdatedRecords);
            int del = log.Logs.Sum(r => r.DeletedRecords);
            // Each entry in a log's ErrorMessages and WarningMessages carries a sequence of
            // messages in Value; all of them are flattened into single lists.
            var errs = log.Logs.SelectMany(item => item.ErrorMessages.SelectMany(rec => rec.Value)).ToList();
            var warns = log.Logs.SelectMany(item => item.WarningMessages.SelectMany(rec => rec.Value)).ToList();

         
            stat.Status.UploadStatus = new UploadExecutionStatus {InsertedRecords = ins, UpdatedRecords = upd, DeletedRecords = del};
            // Old messages are cleared first, so a rerun shows only this run's results.
            stat.Status.ClearMessages();
            stat.Status.ErrorMessages.AddRange(errs);            
            stat.Status.WarningMessages.AddRange(warns);
            stat.Status.SuccessMessage = result.GetReturnFieldValue();
            if (result.HasErrors)
            {
                // An upload with errors sets IsError, which stops the batch after this statement.
                StackFrame.IsError = true;
                SetStatus(stat, ExecutionState.Error);
            }            
            else
            {
                SetStatus(stat, ExecutionState.Successful);
            }
        }
    }
}
