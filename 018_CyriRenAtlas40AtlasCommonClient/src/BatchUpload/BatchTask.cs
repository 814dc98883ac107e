/*
 * Wraps a serializable batch definition (BatchTaskDetails), runs it, saves it into a document
 * through an IBatchAddIn, and exports or loads it from a stream. RunTaskAsync starts a
 * BackgroundWorker that executes RunBatchTask. As each task finishes, BatchRunTaskParameter calls
 * OnTaskRunCompleted, which appends to the batch status and reports a percentage through that same
 * worker. Most other members forward to the wrapped details, and the tree walkers flatten its
 * sub-tasks depth first. Only the details are serialized, so the worker and saved query are null
 * after loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasCommonClient.BatchUpload
{
    [Serializable()]
    public class BatchTask
    {
        #region Fields

        /// <summary>
        /// The only serialized state; every property reads or changes it, and the Task property
        /// hands out this same object rather than a copy.
        /// </summary>
        private readonly BatchTaskDetails _batchTaskDetails;
        /// <summary>
        /// Set by RunTaskAsync and read by OnTaskRunCompleted; it stays null if the batch is only
        /// run through RunBatchTask directly, and then no progress is reported.
        /// </summary>
        [NonSerialized]
        private BackgroundWorker _taskRunner;
        [NonSerialized]
        private AtlasSavedQuery _savedInfo;

        #endregion

        #region Constructors and Destructors

        public BatchTask(BatchTaskDetails batchTaskDetails)
        {
            _batchTaskDetails = batchTaskDetails;
        }

        public BatchTask(string batchName)
        {
            _batchTaskDetails = new BatchTaskDetails(batchName);
        }


        /// <summary>
        /// Payload for the progress callback: the task that just finished and the batch percentage
        /// computed in ReportProgress.
        /// </summary>
        public class BatchProgress : EventArgs
        {
            public Task CompletedTask { get; set; }
            public int Progress { get; set; }

            public BatchProgress(Task completedTask, int progress)
            {
                CompletedTask = completedTask;
                Progress = progress;
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Templates are saved before the batch itself, so an exception from an unrecognised
        /// duplicate resolution stops the import before the batch is stored.
        /// </summary>
        public void ImportIntoDocument(IBatchAddIn addIn, ResolveDuplicateTemplateDelegate resolveDuplicateMethod)
        {
            SaveTemplatesIntoDocument(addIn, resolveDuplicateMethod);
            SaveBatchTaskIntoDocument(addIn);
        }

        public void SaveBatchTaskIntoDocument(IBatchAddIn addIn)
        {
            addIn.SaveBatchTask(this);
        }

        public void SaveTemplatesIntoDocument(IBatchAddIn addIn,
                                              ResolveDuplicateTemplateDelegate resolveDuplicateMethod)
        {
            // Find all the upload tasks
            var uploadTasks = GetUploadTasks();

            // Upload tasks come from the whole sub-task tree in depth-first order, and each is
            // matched to a document template by its title.
            foreach (var uploadTask in uploadTasks)
            {
                // Check whether the template with the same name already exists in the document
                var templateTitle = uploadTask.Title;
                var templateInDocument = addIn.GetTemplateInDocument(templateTitle);
                var exists = templateInDocument != null;

                // Action depends on user choice
                if (exists)
                {
                    // Ask user what to do
                    ResolveDuplicateTemplateMethod resolveMethod;
                    // Without a resolver, an existing template is treated as DoNotCopy and left
                    // unchanged.
                    if (resolveDuplicateMethod != null)
                    {
                        resolveMethod = resolveDuplicateMethod.Invoke(uploadTask, templateInDocument, addIn);
                    }
                    else
                    {
                        resolveMethod = ResolveDuplicateTemplateMethod.DoNotCopy;
                    }
                    switch (resolveMethod)
                    {
                        case ResolveDuplicateTemplateMethod.DoNotCopy:
                            break; // Nothing to do - effectively this does not download to the spreadsheet!
                        // Neither case alters the title here; both pass uploadTask.Template
                        // straight to the add-in.
                        case ResolveDuplicateTemplateMethod.Replace:
                        case ResolveDuplicateTemplateMethod.Rename: // Should rename before it gets here!
                            addIn.SaveTemplateInDocument(uploadTask.Template);
                            break;
                        default:
                            // Any other value aborts the loop, but templates already saved for
                            // earlier tasks stay in the document.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    // Does not exist, just copy across
                    addIn.SaveTemplateInDocument(uploadTask.Template);
                }
            }
        }

        public void RunTaskAsync(BatchRunTaskParameter parameter,
                                 EventHandler<EventArgs<bool>> callBackComplete,
                                 EventHandler<EventArgs<BatchProgress>> callBackProgress)
        {
            // Raised before the worker starts and cleared only in RunWorkerCompleted, after the
            // completion callback has run.
            parameter.AddIn.IsRunningBatch = true;
            // A new worker replaces the stored one on each call. WorkerReportsProgress must be
            // true, or BackgroundWorker.ReportProgress throws.
            _taskRunner = new BackgroundWorker {WorkerReportsProgress = true};
            _taskRunner.DoWork += (sender, item) => item.Result = RunBatchTask(parameter);
            // sender and item are automatically passed as function arguments. 
            // RunBatchTask gets run in a background thread. 
            // item.Result is set equal to true/false value that RunBatchTask returns!
            _taskRunner.RunWorkerCompleted += (sender, item) =>
                {
                    // RunBatchTask catches exceptions from the run and returns false, so a failed
                    // batch normally arrives here as false rather than as item.Error.
                    callBackComplete(this, new EventArgs<bool>((bool) item.Result));
                    //item.Result  contains the value returned by RunBatchTask
                    parameter.AddIn.IsRunningBatch = false;
                };
            // UserState is the Task passed to ReportProgress; BackgroundWorker raises this on the
            // starting thread's synchronization context when there is one.
            _taskRunner.ProgressChanged += (sender, item) =>
                {
                    var task = (Task) item.UserState;
                    var progress = item.ProgressPercentage;
                    callBackProgress(this, new EventArgs<BatchProgress>(new BatchProgress(task, progress)));
                };
            _taskRunner.RunWorkerAsync();
        }

        public bool RunBatchTask(BatchRunTaskParameter parameter)
        {
            // Cleared first so that messages and failure state from a previous run do not carry
            // over.
            TaskStatus.Reset();
            bool success;

            try
            {
                success = _batchTaskDetails.RunAllTasks(parameter);
            }
            catch (Exception ex)
            {
                // An exception ends the whole run. The status message is replaced by the exception
                // text, which drops the per-task lines already appended.
                AtlasEventLog.Write(ex);
                success = false;
                TaskStatus.TaskStatus = BatchUpload.TaskStatus.Failure;
                TaskStatus.StatusMessage = ex.Message;
            }

            return success;
        }

        /// <summary>
        /// NotifyTaskCompleted records the task before calling here, so NumCompletedTasks already
        /// includes it; for example, 3 of 4 tasks done gives 75.
        /// </summary>
        internal void OnTaskRunCompleted(Task task, BatchRunTaskParameter taskParameter)
        {
            Debug.Assert(task != null);
            UpdateStatusMessage(task);
            ReportProgress(task, taskParameter.NumCompletedTasks, TotalNumTasks, _taskRunner);
        }

        private static void ReportProgress(Task task, int taskIndex, int numTasks, BackgroundWorker worker)
        {
            if (worker != null)
            {
                // Integer division truncates, so 1 of 3 gives 33; with no counted tasks it reports
                // 100 instead of dividing by zero.
                int progress = numTasks > 0 ? taskIndex*100/numTasks : 100;
                worker.ReportProgress(progress, task);
            }
        }

        private void UpdateStatusMessage(Task task)
        {
            if (task != null)
            {
                // A null message becomes empty, and at most 20 characters are kept: a 50-character
                // message contributes 20, a 5-character one all 5.
                var statusMessage = task.TaskStatus.StatusMessage ?? string.Empty;
                var messageStart = statusMessage.Substring(0, Math.Min(20, statusMessage.Length));

                TaskStatus.StatusMessage += String.Format("{0} {1} - ({2}){3}",
                                                          messageStart,
                                                          task.Title,
                                                          task.TaskStatus.TaskStatus,
                                                          Environment.NewLine);
                // This only ever sets Failure and never clears it, so one failed task marks the
                // batch failed until the next Reset.
                if (task.TaskStatus.TaskStatus == BatchUpload.TaskStatus.Failure)
                {
                    TaskStatus.TaskStatus = BatchUpload.TaskStatus.Failure;
                }
            }
        }

        #endregion

        #region Properties

        public int TotalNumTasks
        {
            // For example, GetTotalTasks returning 5 gives 4; ReportProgress divides by this
            // value.
            get { return _batchTaskDetails.GetTotalTasks()-1; } // taking one out since this doesn't count for anything
        }

        public AtlasSavedQuery SavedInfo
        {
            get { return _savedInfo; }
            set { _savedInfo = value; }
        }

        public List<Task> SubTasks
        {
            get { return _batchTaskDetails.SubTasks; }
        }

        public TaskStatusInfo TaskStatus
        {
            get { return _batchTaskDetails.TaskStatus; }
        }

        public string Title
        {
            get { return _batchTaskDetails.Title; }
            set { _batchTaskDetails.Title = value; }
        }

        public BatchTaskDetails Task
        {
            get { return _batchTaskDetails; }
        }

        #endregion

        #region Task

        public void AddSubTask(Task subTask)
        {
            _batchTaskDetails.AddSubTask(subTask);
        }

        public void InsertSubTask(Task subTask, int index)
        {
            _batchTaskDetails.InsertSubTask(subTask, index);
        }

        public void RemoveSubTask(Task subTask)
        {
            _batchTaskDetails.RemoveSubTask(subTask);
        }

        #endregion

        #region I/O

        public bool ExportToStream(Stream stream, TaskParameter taskParameter)
        {
            return _batchTaskDetails.ExportToStream(stream, taskParameter);
        }

        public Task FindTask(string taskTitle)
        {
            return _batchTaskDetails.FindTask(taskTitle);
        }

        public void UpdateAllTasks(TaskParameter taskParameter)
        {
            _batchTaskDetails.UpdateAllTasks(taskParameter);
        }

        #endregion

        public void CopyFrom(BatchTask batchTask)
        {
            _batchTaskDetails.CopyFrom(batchTask._batchTaskDetails);
        }

        public void ResetAllTaskStatus()
        {
            _batchTaskDetails.ResetStatus(true);
        }

        public void SetFailedTaskSkip()
        {
            //All Tasks waiting for runn
            _batchTaskDetails.ResetStatus();
            _batchTaskDetails.SetFailedSkip(false);
        }

        public void UnsetFailedTasks()
        {
            //All Tasks waiting for runn
            _batchTaskDetails.ResetStatus();
            _batchTaskDetails.UnsetFailed(false);
        }

        /// <summary>
        /// Starts from the root's direct sub-tasks, so the root details object itself is never
        /// visited.
        /// </summary>
        public List<UploadTask> GetUploadTasks()
        {
            var uploadTasks = new List<UploadTask>();
            foreach (var subTask in _batchTaskDetails.SubTasks)
            {
                GetUploadTasks(uploadTasks, subTask);
            }

            return uploadTasks;
        }

        /// <summary>
        /// Pre-order: a parent upload task is listed before any upload tasks nested under it, and
        /// non-upload tasks are still descended into.
        /// </summary>
        private static void GetUploadTasks(List<UploadTask> tasks, Task task)
        {
            if (task is UploadTask)
            {
                tasks.Add(task as UploadTask);
            }

            foreach (var subTask in task.SubTasks)
            {
                GetUploadTasks(tasks, subTask);
            }
        }

        /// <summary>
        /// Uses the same traversal as GetUploadTasks but keeps every task; because the root is
        /// excluded, ContainsTask never matches the batch's own title.
        /// </summary>
        public List<Task> GetAllTasks()
        {
            var allTasks = new List<Task>();
            foreach (var subTask in _batchTaskDetails.SubTasks)
            {
                GetAllTasks(allTasks, subTask);
            }

            return allTasks;
        }

        private static void GetAllTasks(List<Task> tasks, Task task)
        {
            tasks.Add(task);

            foreach (var subTask in task.SubTasks)
            {
                GetAllTasks(tasks, subTask);
            }
        }

        public bool ContainsTask(string taskName)
        {
            var found = false;
            // Null or empty names return false without walking the tree. Matching is ordinal and
            // case-sensitive, and stops at the first hit.
            if (!string.IsNullOrEmpty(taskName))
            {
                foreach (var subTask in GetAllTasks())
                {
                    if (taskName.Equals(subTask.Title))
                    {
                        found = true;
                        break;
                    }
                }
            }

            return found;
        }

        public void ClearTempTasks()
        {
            _batchTaskDetails.ClearTempTasks(true);
        }

        /// <summary>
        /// Returns null when the loaded task is missing or is not a BatchTaskDetails, so callers
        /// must check the result.
        /// </summary>
        public static BatchTask LoadFromStream(Stream stream, TaskParameter taskParameter)
        {
            var task = BatchUpload.Task.LoadFromStream(stream, taskParameter) as BatchTaskDetails;

            BatchTask found = null;
            if (task != null)
            {
                found = new BatchTask(task);
            }

            return found;
        }
    }
}
