/*
 * Runs a batch task on screen and tracks it as it goes. Each Statement of a BatchTask is wrapped
 * in a tree of StatementViewModel objects, and execution is handed to a BatchRunner built over
 * BatchExecution, with a BatchRunnerListener that is given this instance. The runner's callbacks
 * (reset, starting, statement executing or executed, success, error) update each statement's
 * status, the current state, the saved task and the progress dialog. RunningState is the shared
 * hub: every set rebuilds PaneCommands, and after a reset, success or error it is recomputed from
 * the statuses, the task is saved and TotalRunTime is raised. Run, Resume and Skip all go through
 * RunBatchAction, while the static Sample properties build a filled-in instance with no controller
 * for display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.WPF;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    /// <summary>
    /// Statements stays empty until Update or OnReset runs. Each rebuild replaces every statement
    /// view model, so references held to old items and their UI state, such as IsStatusExpanded,
    /// are lost.
    /// </summary>
    public class BatchRuntimeViewModel : ViewModelBase, IUpdateListener, IHelpSource
    {
        /// <summary>
        /// Backing field for RunningState. Write through the property instead, so that the pane
        /// buttons are rebuilt.
        /// </summary>
        BatchState _runningState;
        StatementViewModel _currentStatement;

        /// <summary>
        /// Construction order matters: MetaData is filled first, then the listener is created, then
        /// the execution logic, then the runner that gets both. Statements are not built here, so
        /// callers must call Update (as CreateSample does) before the tree is shown. A null atlas
        /// is accepted, but anything that later saves or reports errors through Atlas needs it.
        /// </summary>
        public BatchRuntimeViewModel(IAtlasController atlas, BatchTask task, Action<ShowDialogParameter> showPopupCallback)
        {
            Atlas = atlas;
            BatchTask = task;
            this.ShowPopupCallback = showPopupCallback;

            this.MetaData = new MetaDataViewModel();
            // With no stored metadata, only the task's Instructions are copied into a fresh
            // MetaDataViewModel. Otherwise the stored metadata is loaded as a whole.
            if (this.BatchTask.MetaData == null)
                this.MetaData.Instructions = this.BatchTask.Instructions;
            else
                this.MetaData.Load(this.BatchTask.MetaData);

            RunnerListener = new BatchRunnerListener(this);
            RunLogic = new BatchExecution(Atlas);
            BatchRunner = new BatchRunner(BatchTask, RunLogic)
            {
                Listener = RunnerListener
            };

            // Help needs a controller, so with a null atlas, as in the samples, Help stays null.
            if (Atlas != null)
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Batch.Runtime);
        }

        public HelpViewModel Help { get; set; }

        BatchExecution RunLogic { get; set; }

        public MetaDataViewModel MetaData { get; set; }

        public Action<BatchTask> InspectBatchTaskCallback { get; set; }
        /// <summary>
        /// Each read returns a new RelayCommand. Any exception from the inspect callback is shown
        /// through the view instead of propagating.
        /// </summary>
        public RelayCommand InspectCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        this.InspectBatchTaskCallback(this.BatchTask);
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.View.ShowErrorMessage("Failed to inspect batch task", ex);
                    }
                });
            }
        }

        public IAtlasController Atlas { get; private set; }

        public BatchTask BatchTask { get; private set; }

        /// <summary>
        /// Callback for showing any popup from within this view model.
        /// </summary>
        public Action<ShowDialogParameter> ShowPopupCallback { get; set; }

        /// <summary>
        /// The setter always clears PaneCommands and then adds the buttons for the new state.
        /// NotStarted gives Run; Completed gives Reset; Stopped gives Resume, Reset and Skip in
        /// that order. Running, or any other value, leaves the pane empty, so no button can be
        /// clicked mid-run. The list is rebuilt even when Set sees an unchanged value.
        /// </summary>
        public BatchState RunningState
        {
            get { return _runningState; }
            set
            {
                Set(() => RunningState, ref _runningState, value);
                PaneCommands.Clear();
                switch (value)
                {
                    case BatchState.NotStarted:
                        PaneCommands.Add(RunAction);
                        break;
                    case BatchState.Completed:
                        PaneCommands.Add(ResetAction);
                        break;
                    case BatchState.Stopped:
                        PaneCommands.Add(ResumeAction);
                        PaneCommands.Add(ResetAction);
                        PaneCommands.Add(SkipAction);
                        break;
                }
            }
        }
        /// <summary>
        /// This and the next three Action properties wrap the matching RelayCommand property in a
        /// new command view model on every read. Two reads therefore never return the same
        /// instance.
        /// </summary>
        public SkipCommand SkipAction
        {
            get
            {
                return new SkipCommand
                {
                    Command = SkipCommand
                };
            }
        }

        public ResumeCommand ResumeAction
        {
            get
            {
                return new ResumeCommand
                {
                    Command = ResumeCommand
                };
            }
        }

        public ResetCommand ResetAction
        {
            get
            {
                return new ResetCommand
                {
                    Command = ResetCommand
                };
            }
        }

        public RunCommand RunAction
        {
            get
            {
                return new RunCommand
                {
                    Command = RunCommand
                };
            }
        }

        /// <summary>
        /// Determine the stopped state if we were to stop the batch. We don't really know
        /// what caused the batch to stop (e.g. error midway), so we assume we don't know
        /// anything and act accordingly.
        /// </summary>
        BatchState GetStoppedState()
        {
            // Only top-level statements are checked. Statuses None,None give NotStarted;
            // Success,Skipped gives Completed; Success,Failed or Success,None gives Stopped. An
            // empty list passes the first All, so it yields NotStarted.
            if (Statements.All(st => st.Status.State == ExecutionState.None))
                return BatchState.NotStarted;

            if (Statements.All(st => (st.Status.State == ExecutionState.Success) || (st.Status.State == ExecutionState.Skipped)))
                return BatchState.Completed;

            return BatchState.Stopped;
        }

        /// <summary>
        /// Holds only top-level view models. Children live in each item's own Statements, and
        /// GetStatements flattens the whole tree.
        /// </summary>
        public ObservableCollection<StatementViewModel> Statements
        {
            get { return _statements; }
        }
        readonly ObservableCollection<StatementViewModel> _statements = new ObservableCollection<StatementViewModel>();

        BatchRunner BatchRunner { get; set; }

        BatchRunnerListener RunnerListener { get; set; }

        /// <summary>
        /// Rebuilds the tree from the task, then derives the state from the statuses it now holds.
        /// Build must come first, because GetStoppedState reads Statements.
        /// </summary>
        public void Update()
        {
            BuildStatementViewModels();
            RunningState = GetStoppedState();
        }

        void BuildStatementViewModels()
        {
            Statements.Clear();
            Statements.AddRange(BatchTask.Statements.Select(stat => BuildViewModel(stat)));
        }

        /// <summary>
        /// Rebuilds the whole tree from the task, not just the children of the given statement, so
        /// that statement's view model is replaced as well.
        /// </summary>
        public void BuildSubstatements(StatementViewModel statement)
        {
            BuildStatementViewModels();
        }

        /// <summary>
        /// Pre-order flattening: a parent comes before its children. In the sample, Main is
        /// followed by (10) Item, (20) Item and (30) Item, then the next top-level statement.
        /// OnStatementExecuting relies on this order for its progress index.
        /// </summary>
        public IEnumerable<StatementViewModel> GetStatements()
        {
            foreach (StatementViewModel statement in GetStatements(Statements))
                yield return statement;
        }

        #region Callbacks
        /// <summary>
        /// Items are collapsed first, then the tree is rebuilt so fresh view models reflect the
        /// reset statuses. After that, the state is recomputed from them, the task is saved, and
        /// TotalRunTime is raised so bindings refresh.
        /// </summary>
        public void OnReset()
        {
            foreach (var statement in Statements)
                statement.IsStatusExpanded = false;

            BuildStatementViewModels();
            RunningState = GetStoppedState();
            SaveBatch();

            RaisePropertyChanged(() => TotalRunTime);
        }

        /// <summary>
        /// Success takes the same steps as error. The state is derived from the statuses instead of
        /// being forced to Completed, so a run where a statement is still None ends as Stopped.
        /// </summary>
        public void OnRunBatchSuccess()
        {
            RunningState = GetStoppedState();
            SaveBatch();
            RaisePropertyChanged(() => TotalRunTime);
        }

        /// <summary>
        /// Running gives an empty PaneCommands, so no batch button is offered while the runner
        /// works.
        /// </summary>
        public void OnBatchStarting()
        {
            RunningState = BatchState.Running;
        }

        public void OnRunBatchError()
        {
            RunningState = GetStoppedState();
            SaveBatch();
            RaisePropertyChanged(() => TotalRunTime);
        }

        /// <summary>
        /// UpdateStatus runs first so that the Failed check sees the new result. Failed statements
        /// get their details expanded, and the running flag is cleared last.
        /// </summary>
        public void OnStatementExecuted(StatementViewModel statement)
        {
            statement.UpdateStatus();
            if (statement.Status.State == ExecutionState.Failed)
                statement.IsStatusExpanded = true;

            statement.Status.IsRunning = false;
        }
        #endregion

        public StatementViewModel CurrentStatement
        {
            get { return _currentStatement; }
            set { Set(() => CurrentStatement, ref _currentStatement, value); }
        }

        /// <summary>
        /// The dialog is built over the status model of the given statement. ShowPopupCallback must
        /// be set, since it is invoked without a check.
        /// </summary>
        public void ShowMoreStatus(StatementViewModel statement)
        {
            var vm = new BatchStatusDialogViewModel(Atlas, statement.Status.StatusModel);
            var para = ShowDialogParameter.CreateWindow(vm)
                .SetTitle("Batch Details")
                .DockBesidePane(false)
                .SetSize(600, 440);
            ShowPopupCallback(para);
        }

        #region Helpers
        /// <summary>
        /// Map the statement to the appropriate view model.
        /// </summary>
        /// <param name="depth">Indicates how many levels from the root the current statement resides at</param>
        StatementViewModel BuildViewModel(Statement statement, int depth = 0)
        {
            // The view model is chosen by the statement's runtime type. Any other Statement type
            // throws NotSupportedException, which aborts building the whole tree, so each new
            // statement type needs a branch here.
            StatementViewModel viewModel = null;
            if (statement is UploadStatement)
            {
                viewModel = new UploadStatementViewModel((UploadStatement)statement);
            }
            else if (statement is ShowMessageStatement)
            {
                viewModel = new ShowMessageStatementViewModel(statement);
            }
            else if (statement is RefreshStatement)
            {
                viewModel = new RefreshStatementViewModel(statement);
            }
            else if (statement is SetTextStatement)
            {
                viewModel = new SetTextStatementViewModel((SetTextStatement)statement);
            }
            else
                throw new NotSupportedException("Unsupported statement type: " + statement.GetType());

            // Depth starts at 0 for top-level items and grows by one per level. For example, Main
            // is 0 and its (10) Item is 1. Runtime gives each item a back-reference to this view
            // model.
            viewModel.Depth = depth;
            viewModel.Runtime = this;
            foreach (Statement stat in statement.Statements)
            {
                var substatement = BuildViewModel(stat, depth + 1);
                viewModel.Statements.Add(substatement);
            }

            return viewModel;
        }

        /// <summary>
        /// Recurses through each item's children right after yielding the item, which produces the
        /// pre-order sequence.
        /// </summary>
        IEnumerable<StatementViewModel> GetStatements(IEnumerable<StatementViewModel> list, int depth = 0)
        {
            foreach (StatementViewModel statement in list)
            {
                yield return statement;

                foreach (var stat in GetStatements(statement.Statements, depth + 1))
                    yield return stat;
            }
        }
        #endregion

        #region GoBack
        public RelayCommand BackCommand { get; set; }

        /// <summary>
        /// Saving is attempted first. If it fails, the error is shown and navigation still happens.
        /// The command is disabled while BackCommand is unset or cannot execute.
        /// </summary>
        public RelayCommand GoBackCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        SaveBatch();
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.View.ShowErrorMessage("Failed to save batch", ex);
                    }
                    BackCommand.Execute(null);
                },
                () => { return BackCommand != null && BackCommand.CanExecute(null); });
            }
        }
        #endregion

        /// <summary>
        /// Persists through the controller the BatchTask instance that was also handed to
        /// BatchRunner, so this needs a non-null Atlas.
        /// </summary>
        void SaveBatch()
        {
            var task = this.BatchTask;
            this.Atlas.SaveBatchTask(task);
        }

        #region ResetCommand
        /// <summary>
        /// Unlike Run, Resume and Skip, reset is called directly, without RunBatchAction or its
        /// progress dialog.
        /// </summary>
        public RelayCommand ResetCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        BatchRunner.Reset();
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.View.ShowErrorMessage("Unexpected error when resetting the batch", ex);
                    }
                });
            }
        }
        #endregion

        #region ResumeCommand
        public RelayCommand ResumeCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        RunBatchAction(BatchRunner.Resume);
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.View.ShowErrorMessage("Unexpected error when resuming the batch", ex);
                    }
                });
            }
        }
        #endregion

        #region RunCommand
        public RelayCommand RunCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        RunBatchAction(BatchRunner.Run);
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.View.ShowErrorMessage("Unexpected error when running the batch", ex);
                    }
                });
            }
        }

        /// <summary>
        /// The runner call happens inside the work passed to ShowProgressDialog. The continuation
        /// is queued on the controller's UI scheduler, so Close runs on the UI thread. It has no
        /// success-only option and no cancellation token, so the dialog closes whether the task
        /// succeeds, faults or is cancelled. BusyCursor is disposed as soon as batchAction returns
        /// its Task, not when that task finishes.
        /// </summary>
        private void RunBatchAction(Func<System.Threading.Tasks.Task> batchAction)
        {
            Atlas.View.ShowProgressDialog(this.ProgressViewModel, () =>
            {
                using (new BusyCursor())
                {
                    batchAction().ContinueWith(_ =>
                    {
                        this.ProgressViewModel.Close();
                    }, CancellationToken.None, TaskContinuationOptions.AttachedToParent, Atlas.Core.GetUIScheduler());
                }

            });
        }

        /// <summary>
        /// Created on first use and then reused, so that OnStatementExecuting reports into the same
        /// dialog that RunBatchAction shows.
        /// </summary>
        ProgressViewModel ProgressViewModel
        {
            get
            {
                return _progress ?? (_progress = new ProgressViewModel { SetParentWindow = true, Label = "Running batch now. Please wait..." });
            }
        }
        ProgressViewModel _progress;
        #endregion

        #region SkipCommand
        /// <summary>
        /// Goes through RunBatchAction like Run and Resume, so skipping also shows the progress
        /// dialog until the runner's task ends.
        /// </summary>
        public RelayCommand SkipCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        RunBatchAction(BatchRunner.Skip);
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.View.ShowErrorMessage("Unexpected error when skipping the batch", ex);
                    }
                });
            }
        }
        #endregion

        /// <summary>
        /// The bound list of pane buttons. It is cleared and refilled on every RunningState set.
        /// </summary>
        public ObservableCollection<CommandViewModel> PaneCommands
        {
            get { return _paneCommands; }
        }
        readonly ObservableCollection<CommandViewModel> _paneCommands
            = new ObservableCollection<CommandViewModel>();

        #region Samples
        /// <summary>
        /// Each sample builds a fresh instance and then sets RunningState. That changes only the
        /// buttons, not the statement statuses prepared in CreateSample.
        /// </summary>
        public static BatchRuntimeViewModel SampleStopped
        {
            get
            {
                var demo = CreateSample();
                demo.RunningState = BatchState.Stopped;
                return demo;
            }
        }

        public static BatchRuntimeViewModel SampleNotStarted
        {
            get
            {
                var demo = CreateSample();
                demo.RunningState = BatchState.NotStarted;
                return demo;
            }
        }

        public static BatchRuntimeViewModel SampleRunning
        {
            get
            {
                var demo = CreateSample();
                demo.RunningState = BatchState.Running;
                return demo;
            }
        }

        /// <summary>
        /// Replaces the state's buttons with all four, in the order Run, Resume, Skip, Reset.
        /// </summary>
        public static BatchRuntimeViewModel SampleAllButtons
        {
            get
            {
                var demo = CreateSample();
                demo.RunningState = BatchState.NotStarted;
                demo.PaneCommands.Clear();
                demo.PaneCommands.Add(demo.RunAction);
                demo.PaneCommands.Add(demo.ResumeAction);
                demo.PaneCommands.Add(demo.SkipAction);
                demo.PaneCommands.Add(demo.ResetAction);

                return demo;
            }
        }

        public static BatchRuntimeViewModel SampleCompleted
        {
            get
            {
                var demo = CreateSample();
                demo.RunningState = BatchState.Completed;
                return demo;
            }
        }

        /// <summary>
        /// Builds a task whose statuses come from the status factory, each with 1 inserted, 2
        /// updated and 3 deleted records plus three errors and three warnings. It then rewrites the
        /// statuses over the flattened tree.
        /// </summary>
        static BatchRuntimeViewModel CreateSample()
        {
            try
            {
                Func<ExecutionState, ExecutionStatus> status = state => new ExecutionStatus
                {
                    State = state,
                    UploadStatus = new UploadExecutionStatus
                    {
                        InsertedRecords = 1,
                        UpdatedRecords = 2,
                        DeletedRecords = 3
                    },
                    ErrorMessages = { "Error 1", "Error 2", "Error 3" },
                    WarningMessages = { "Warning 1", "Warning 2", "Warning 3" }
                };

                var task = new BatchTask
                {
                    Title = "Batch task title",
                    Instructions = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. " + "Integer eget sapien quis est ornare sagittis. " + "Nullam non convallis nunc, vitae iaculis nisl. " + "Phasellus et pretium massa. " + "Donec mollis nec magna vitae posuere. " + "Sed venenatis lectus in leo commodo ornare. " + "Praesent quis risus a massa eleifend venenatis. "
                };

                task.Statements.Add(new ShowMessageStatement { Message = "Hello, world" });
                task.Statements.Add(new RefreshStatement());
                task.Statements.Add(new SetTextStatement());
                task.Statements.Add(new UploadStatement
                {
                    Title = "Upload",
                    UploadQuery = new UploadQuery { QueryType = QueryType.WaisTextQueries },
                    Status = status(ExecutionState.Success)
                });
                task.Statements.Add(new UploadStatement
                {
                    Title = "Main",
                    Statements =
                    {
                        new UploadStatement
                        {
                            Title = "(10) Item",
                            UploadQuery = new UploadQuery {QueryType = QueryType.WaisTextQueries},
                            Status = status(ExecutionState.Success)
                        },
                        new UploadStatement
                        {
                            Title = "(20) Item",
                            UploadQuery = new UploadQuery {QueryType = QueryType.Notifications},
                            Status = status(ExecutionState.Success)
                        },
                        new UploadStatement
                        {
                            Title = "(30) Item",
                            UploadQuery = new UploadQuery {QueryType = QueryType.Parts},
                            Status = status(ExecutionState.Success)
                        }
                    },
                    UploadQuery = new UploadQuery { QueryType = QueryType.OrFlow },
                    Status = status(ExecutionState.Success)
                });
                task.Statements.Add(new RefreshStatement());
                task.Statements.Add(new RefreshStatement());
                task.Statements.Add(new RefreshStatement());
                task.Statements.Add(new RefreshStatement());
                task.Statements.Add(new UploadStatement { Title = "Executed upload (failed)", UploadQuery = new UploadQuery { QueryType = QueryType.WaisTextQueries }, Status = status(ExecutionState.Failed) });
                task.Statements.Add(new UploadStatement { Title = "Executed upload (Success)", UploadQuery = new UploadQuery { QueryType = QueryType.WaisTextQueries }, Status = status(ExecutionState.Success) });

                // With a null controller and null callback, Help stays null, and saving or showing
                // popups would not work on this instance.
                var demo = new BatchRuntimeViewModel(null, task, null);
                demo.BackCommand = new RelayCommand(() => { });
                // Update must come before GetStatements, because Statements is empty until the
                // tree is built.
                demo.Update();

                // Flattened indices whose status panel is expanded. Index 2 is the SetText
                // statement.
                int[] overidePosition = new[] { 2 };
                var statements = demo.GetStatements().ToList();
                for (int index = 0; index < statements.Count; ++index)
                {
                    bool isRunning = false;
                    var statement = statements[index];
                    if (overidePosition.Contains(index))
                        statement.IsStatusExpanded = true;

                    // There are 14 flattened items, so half is 7. Indices 0 to 6 become Success,
                    // and index 7, (30) Item, becomes Skipped. Index 8, the first Refresh after
                    // Main, keeps its status and is marked running. Index 9 becomes Failed, and
                    // indices 10 to 13 become None.
                    if (index < statements.Count / 2)
                        statement.Statement.Status.State = ExecutionState.Success;
                    else if (index == statements.Count / 2)
                        statement.Statement.Status.State = ExecutionState.Skipped;
                    else if (index == statements.Count / 2 + 1)
                        isRunning = true;
                    else if (index == statements.Count / 2 + 2)
                        statement.Statement.Status.State = ExecutionState.Failed;
                    else
                        statement.Statement.Status.State = ExecutionState.None;

                    // The status view model is refreshed from the model before IsRunning is set,
                    // so the running flag ends up on the refreshed status.
                    statement.UpdateStatus();
                    if (isRunning)
                        statement.Status.IsRunning = true;
                }

                // Reset the second last execution status
                int count = demo.Statements.Count;
                // These index the 11 top-level items, not the flattened list. The last is
                // "Executed upload (Success)" and the second last is "Executed upload (failed)".
                // The loop left both at None, and these lines override them.
                var lastStatement = demo.Statements[count - 1];
                var secondLast = demo.Statements[count - 2];
                lastStatement.Statement.Status.WarningMessages.Clear();
                lastStatement.Statement.Status.ErrorMessages.Clear();
                lastStatement.Statement.Status.State = ExecutionState.Success;
                lastStatement.Statement.Status.SuccessMessage = "JN001";

                secondLast.Statement.Status.State = ExecutionState.Failed;
                // UpdateStatus runs after the model edits, so the view models show them.
                lastStatement.UpdateStatus();
                secondLast.UpdateStatus();
                lastStatement.IsStatusExpanded = true;
                secondLast.IsStatusExpanded = true;

                return demo;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message is the full text of
                // the original, including its stack trace.
                throw new Exception(ex.ToString());
            }
        }
        #endregion

        #region ExternalBrowse
        public RelayCommand BrowseExternalCommand
        {
            get
            {
                // Errors go through Atlas.ShowErrorMessage directly, where the other commands use
                // Atlas.View.
                return new RelayCommand(() =>
                {
                    try
                    {
                        System.Diagnostics.Process.Start(MetaData.ExternalLink);
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.ShowErrorMessage("Failed to browse external link", ex);
                    }
                },
                () =>
                {
                    // Disabled while the link is null or empty.
                    return !string.IsNullOrEmpty(MetaData.ExternalLink);
                });
            }
        }
        #endregion

        #region Progress tracker
        public void OnStatementExecuting(StatementViewModel statement)
        {
            // A null statement still reports progress. IndexOf(null) gives -1, so the report is
            // (-1, count).
            if (statement != null)
            {
                CurrentStatement = statement;
                statement.Status.IsRunning = true;
            }

            // The index is the position in the flattened pre-order list and counts children too.
            // With the sample's 14 items, Main reports (4, 14).
            var statements = GetStatements().ToList();
            var index = statements.IndexOf(statement);
            ProgressViewModel.Report(index, statements.Count);
        }
        #endregion

        #region Statistics

        /// <summary>
        /// Sum the total runtime for all commands executed so far. No estimation will be made
        /// for commands that haven't been executed yet.
        /// </summary>
        public TimeSpan? TotalRunTime
        {
            get
            {
                // Only top-level statements count; those whose status model is missing or None are
                // skipped. Summing stops after the first Failed item, so later results are
                // ignored. For example, Success 2 s, None, Failed 1 s, Success 5 s gives 3 s.
                try
                {
                    var allTimes = new List<double>();
                    foreach (StatementViewModel statement in this.Statements)
                    {
                        var stat = statement.Status?.StatusModel;
                        if (stat != null && stat.State != ExecutionState.None)
                        {
                            allTimes.Add(stat.ElapsedTime.TotalMilliseconds);
                            if (statement.Status.State == ExecutionState.Failed)
                                break;
                        }
                    }

                    // Returns null when nothing has run yet, or when an exception was logged.
                    if (allTimes.Any())
                        return TimeSpan.FromMilliseconds(allTimes.Sum());
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Unexpected error when calculating the batch's total runtime", ex, System.Diagnostics.EventLogEntryType.Error);
                }

                return null;
            }
        }
        #endregion
    }
}
