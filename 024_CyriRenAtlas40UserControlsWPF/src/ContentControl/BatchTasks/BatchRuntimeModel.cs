/*
 * Drives a single batch run from the UI. BatchTaskUpdated loads a task, builds its tree view model
 * and refreshes the buttons. Reset, Restart, Resume and Skip first change task statuses, and all
 * but Reset then start a run. Before a run starts, the upload tasks' data connection names are
 * checked against the server list, and the user may be asked to map missing ones. The progress and
 * completion callbacks update the percent, expand nodes of failed tasks, refresh the buttons and
 * save the task. ButtonsViewModel must be assigned before any of these calls, because they use it
 * without a null check.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using BatchTaskDesigner;

#endregion

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks
{
    public class BatchRuntimeModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The progress callback may be null because it is checked before use. The completion
        /// callback is called without a check, so callers must supply one.
        /// </summary>
        private readonly EventHandler<EventArgs<BatchTask.BatchProgress>> _onRunProgressCallback;
        private readonly EventHandler<EventArgs<bool>> _onRunCompletedCallback;
        private readonly IBatchAddIn _addin;
        private int _batchRunProgressPercent;
        private bool _isExpandedToggleFlag;

        private ClientServiceResilientProxy Client
        {
            // The proxy is fetched anew on each access, not cached.
            get { return ClientService.Client(true); }
        }
        private  BatchTask _BatchTask;

        public BatchTask BatchTask
        {
            get { return _BatchTask; }
            set { _BatchTask = value; }
        }

        private AtlasUserContentControlBatchRuntime.BatchButtonsViewModel _ButtonsViewModel;

        public AtlasUserContentControlBatchRuntime.BatchButtonsViewModel ButtonsViewModel
        {
            get { return _ButtonsViewModel; }
            set { _ButtonsViewModel = value; }
        }

        public IBatchAddIn Addin
        {
            get { return _addin; }
           
        }

        private BatchTaskViewModel _BatchTaskViewModel;

        public BatchTaskViewModel BatchTaskViewModel
        {
            get { return _BatchTaskViewModel; }
            set { _BatchTaskViewModel = value; }
        }

        /// <summary>
        /// The setter raises PropertyChanged even when the value is unchanged, so bound progress
        /// bars refresh on every write.
        /// </summary>
        public int BatchRunProgressPercent
        {
            get { return _batchRunProgressPercent; }
            set
            {
                _batchRunProgressPercent = value;
                NotifyPropertyChanged("BatchRunProgressPercent");
            }
        }

        public BatchRuntimeModel(IBatchAddIn addIn,  EventHandler<EventArgs<BatchTask.BatchProgress>> onRunProgressCallback, EventHandler<EventArgs<bool>> onRunCompletedCallback)
        {
            _addin = addIn;
            _onRunProgressCallback = onRunProgressCallback;
            _onRunCompletedCallback = onRunCompletedCallback;
        }

        /// <summary>
        /// Called when BatchTask has been updated
        /// </summary>
        /// <param name="task"></param>
        public void BatchTaskUpdated(BatchTask task)
        {
            // The percent is cleared and the tree view model is rebuilt, so no node state from the
            // previous task remains.
            BatchRunProgressPercent = 0;
            BatchTask = task;
            BatchTaskViewModel = new BatchTaskViewModel((task), false);
            ButtonsViewModel.UpdateButtonsState(BatchTask);
        }

        public void Reset()
        {
            // Reset clears statuses and saves at once without running. Restart only saves later,
            // when the run completes.
            if (BatchTask != null)
            {
                BatchTask.ResetAllTaskStatus();
                BatchTaskViewModel.RefreshChildren();
                ButtonsViewModel.UpdateButtonsState(BatchTask);
                Addin.SaveBatchTask(BatchTask);
            }
        }

        public void Restart()
        {
            if (BatchTask != null)
            {
                BatchTask.ResetAllTaskStatus();
                BatchTaskViewModel.RefreshChildren();
                RunBatchTask();
            }
        }

        public void Resume()
        {
            if (BatchTask != null)
            {
                // Resume does not refresh the tree here. Nodes update as progress reports arrive
                // for the tasks that run again.
                BatchTask.UnsetFailedTasks();
                RunBatchTask();
            }
        }

        public void Skip()
        {
            if (BatchTask != null)
            {
                // Failed tasks are marked skipped, and the tree is refreshed before the run so
                // they show as skipped right away.
                BatchTask.SetFailedTaskSkip();
                BatchTaskViewModel.RefreshChildren();
                RunBatchTask();
            }
        }

        public void RunBatchTask()
        {
            // Check before starting the task
            if(BatchTask != null)
            {
                var missingNames = new List<String>();
                // Validation may open modal dialogs and rename connections on the task. The
                // collected names are not used after this call. If any name is still unmapped, the
                // run silently does not start.
                var canStartNewTask = ValidateDataConnections(BatchTask, missingNames);
                if(canStartNewTask)
                {
                    RunBatchTask(BatchTask);
                }
            }
        }

        private bool ValidateDataConnections(BatchTask batchTask,
            List<string> missingNames)
        {
            var availableConnections = Client.DataConnections().ToList();
            var uploadTasks = batchTask.GetUploadTasks();
            // Tasks without a template or connection yield null. Distinct folds them into one
            // null, which is filtered out below.
            var connectionNames =
                uploadTasks.Select(
                    uploadTask =>
                        (uploadTask != null && uploadTask.Template != null && uploadTask.Template.DataConnection != null)
                            ? uploadTask.Template.DataConnection.Name
                            : null).Distinct();

            // Matching here uses AreEqual on each available connection, while the rename below
            // compares names with string Equals.
            missingNames.AddRange(from name in connectionNames
                where
                    name != null &&
                    !availableConnections.Exists(
                        connection => connection.AreEqual(name))
                select name);
            var canStartNewTask = true;

            if (missingNames.Count > 0)
            {
                Action<string, string> renameConnections = (oldName, newName) =>
                {
                    var matched = batchTask.GetUploadTasks().Where(task =>
                        task != null && task.Template != null && task.Template.DataConnection != null &&
                        task.Template.DataConnection.Name != null &&
                        task.Template.DataConnection.Name.Equals(oldName));
                    foreach (var uploadTask in matched)
                    {
                        uploadTask.Template.DataConnection.Name = newName;
                    }
                    
                };

                // With exactly one server connection and one missing name, the mapping is
                // automatic. For example, available {"Prod"} and missing {"Old"} renames every
                // "Old" task to "Prod" with no dialog and returns true.
                if (availableConnections.Count == 1 && missingNames.Count == 1)
                {
                    renameConnections(missingNames.First(), availableConnections.First().ConnectionName);
                }
                else
                {
                    // Each missing name gets its own modal dialog. A name leaves this list only
                    // when the dialog raises its update event, so closing a dialog without
                    // choosing keeps it unmapped. For example, missing {"X","Y"} with only X
                    // mapped returns false, but the renames for X stay on the task.
                    var unmappedConnections = new List<string>(missingNames);
                    foreach (var missingName in missingNames)
                    {
                        var cb = new UserControlsWPF.ContentControl.Form.DataConnectionSelect()
                        {
                            DataConnections = availableConnections,
                            MissingConnectionName = missingName,
                            ReplaceAllEnabled = false
                        };
                        cb.OnDataConnectionSelectUpdate += (newConnectionName) =>
                        {
                            unmappedConnections.Remove(missingName);
                            renameConnections(missingName, newConnectionName);
                        };
                        cb.ShowDialog();
                    }
                    canStartNewTask = unmappedConnections.Count == 0;
                }
            }
            return canStartNewTask;
        }

        /// <summary>
        /// Run the BatchTask
        /// </summary>
        private void RunBatchTask(BatchTask inBatchTask)
        {
            if (inBatchTask != null)
            {
                // IsBusy is set before the async start, and it is cleared in OnBatchRunCompleted
                // only when BatchTask is non-null.
                ButtonsViewModel.IsBusy = true;
                BatchRunProgressPercent = 0;
                var param = BatchRunTaskParameter.Create(inBatchTask, Addin);
                inBatchTask.RunTaskAsync(param,
                    (batchTask, progress) =>
                    {
                        // Internal state (busy flag, buttons, save) is updated before the external
                        // completion callback runs, so the callback sees the saved task.
                        OnBatchRunCompleted();
                        _onRunCompletedCallback(batchTask,progress);
                    },
                    (batchTask, progress) =>
                    {
                        OnBatchRunProgress(progress);
                        if (_onRunProgressCallback != null)
                            _onRunProgressCallback(batchTask, progress);
                    });
            }
        }

        /// <summary>
        /// Called in dispatch thread.
        /// Highlights success and failure of individual tasks.
        /// </summary>
        /// <param name="e"></param>
        public void OnBatchRunProgress(EventArgs<BatchTask.BatchProgress> e)
        {
            // A completed task with no matching node still updates the progress percent below.
            TaskViewModel taskViewModel = BatchTaskViewModel.FindTask(e.Value.CompletedTask);
            if(taskViewModel != null)
            {
                taskViewModel.NotifyStatusChanged();
                taskViewModel.RefreshChildren();
                // Only failed tasks expand their node and refresh the buttons mid-run, so the
                // failure stays visible while the run continues.
                if(taskViewModel.Task.TaskStatus.TaskStatus == TaskStatus.Failure)
                {
                    taskViewModel.IsExpanded = true;
                    ButtonsViewModel.UpdateButtonsState(BatchTask);
                }
            }
            BatchRunProgressPercent = e.Value.Progress;
        }
        
        /// <summary>
        /// The percent goes back to 0 after completion, so a finished run does not leave the bar
        /// full.
        /// </summary>
        public void OnBatchRunCompleted()
        {
            if (BatchTask != null)
            {
                BatchRunProgressPercent = 0;
                ButtonsViewModel.IsBusy = false;
                ButtonsViewModel.UpdateButtonsState(BatchTask);
                Addin.SaveBatchTask(BatchTask);
            }
        }

        public void ToggleExpansion()
        {
            if(BatchTaskViewModel != null)
            {
                // The flag starts false, so the first call expands the whole tree and the next
                // collapses it. It does not track nodes expanded by failures.
                _isExpandedToggleFlag = !_isExpandedToggleFlag;
                BatchTaskViewModel.SetBranchIsExpanded(_isExpandedToggleFlag);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String propertyName)
        {
            // Copying the handler to a local avoids a race if the last subscriber detaches between
            // the null check and the call.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
