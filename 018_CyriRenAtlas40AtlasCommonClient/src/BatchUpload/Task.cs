/*
 * Models a batch upload as a tree of tasks, each with its own status, permanent subtasks,
 * runtime-added temporary tasks and a back-link to its parent. RunAllTasks runs a task's own work
 * when it is Ready, reports it to the run parameter, then descends first into temporary tasks and
 * then into subtasks, stopping at the first failure. Trees are written and read whole with
 * BinaryFormatter, and UpdateAllTasks is applied before export and after load. The remaining
 * helpers walk the tree to skip, reset, find, clone or restructure tasks, and BatchTaskDetails is
 * a concrete task whose own work always succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasCommonClient.BatchUpload
{
    /// <summary>
    /// Marked serializable so BinaryFormatter can write the whole tree, including parent links,
    /// temporary tasks and statuses.
    /// </summary>
    [Serializable()]
    public abstract class Task
    {
        #region Fields

        private readonly List<Task> _subTasks;
        /// <summary>
        /// Temporary children run before SubTasks and are dropped by ResetStatus; they are not
        /// cloned or visited by UpdateAllTasks, and the getter recreates the list when it is null.
        /// </summary>
        private List<Task> _tempTasks;
        private readonly TaskStatusInfo _taskStatus;
        private string _title;
        /// <summary>
        /// Set by AddSubTask, InsertSubTask and AddTempTask, and cleared on removal;
        /// RemoveFromParent depends on it being accurate.
        /// </summary>
        private Task _parentTask;

        #endregion

        #region Properties

        public List<Task> SubTasks
        {
            get { return _subTasks; }
        }

        public List<Task> TempTasks
        {
            get { return _tempTasks ?? (_tempTasks = new List<Task>()); }
        }

        public TaskStatusInfo TaskStatus
        {
            get { return _taskStatus; }
        }

        public Task ParentTask
        {
            get { return _parentTask; }
            set { _parentTask = value; }
        }

        #endregion

        #region Constructors and Destructors

        protected Task()
            : this(new TaskStatusInfo())
        {
        }

        protected Task(TaskStatusInfo taskStatus)
        {
            _subTasks = new List<Task>();
            _tempTasks = new List<Task>();
            _taskStatus = taskStatus;
        }

        #endregion

        #region Runnning Tasks

        /// <summary>
        /// A task that is not Ready, such as a Skipped one, does not run its own work but is still
        /// reported and still descends into its children. An exception is caught, its message
        /// becomes the status message and the task is marked Failure.
        /// </summary>
        public bool RunAllTasks(BatchRunTaskParameter parameter)
        {
            var success = true;

            if (TaskStatus.TaskStatus == BatchUpload.TaskStatus.Ready)
            {
                TaskStatus.LogTaskStart();
                try
                {
                    success = RunTask(parameter);
                }
                catch (Exception ex)
                {
                    success = false;
                    TaskStatus.StatusMessage = ex.Message;
                }
                TaskStatus.LogTaskEnd();

                if (!success)
                {
                    TaskStatus.TaskStatus = BatchUpload.TaskStatus.Failure;
                }
            }

            // Notification method that Task is completed
            parameter.NotifyTaskCompleted(this);

            // A failing temporary task stops the remaining temporary tasks, marks this task
            // Failure and prevents any subtask from running.
            if (success)
            {
                foreach (var tempTask in TempTasks)
                {
                    success = tempTask.RunAllTasks(parameter);
                    if (!success)
                    {
                        break;
                    }
                }
                if (!success)
                {
                    TaskStatus.TaskStatus = BatchUpload.TaskStatus.Failure;                    
                }
            }
            
            // A failing subtask stops its later siblings but leaves this task's own status
            // unchanged.
            if (success)
            {
                foreach (var subTask in SubTasks)
                {
                    success = subTask.RunAllTasks(parameter);
                    if (!success)
                    {
                        break;
                    }
                }
            }

            return success;
        }

        protected abstract bool RunTask(BatchRunTaskParameter parameter);

        #endregion Runnning Tasks

        /// <summary>
        /// Affects only this task and its temporary tasks; subtasks keep their status.
        /// </summary>
        public void ResetStatus()
        {
            ResetStatus(false);
        }

        #region Modify Task

        public abstract Task Clone();

        public void AddTempTask(Task tempTask)
        {
            TempTasks.Add(tempTask);
            tempTask.ParentTask = this;
        }

        /// <summary>
        /// Each temporary task is detached from this parent before removal; the recursion follows
        /// SubTasks only.
        /// </summary>
        public void ClearTempTasks(bool isRecursive)
        {
            while (TempTasks.Count > 0)
            {
                TempTasks[0].ParentTask = null;
                TempTasks.Remove(TempTasks[0]);
            }
            if (isRecursive)
            {
                foreach (Task subTask in SubTasks)
                {
                    subTask.ClearTempTasks(true);
                }
            }
        }

        public void AddSubTask(Task subTask)
        {
            SubTasks.Add(subTask);
            subTask.ParentTask = this;
        }

        /// <summary>
        /// The index is clamped, so -3 inserts at the front and 10 on a four-item list appends at
        /// position 4.
        /// </summary>
        public void InsertSubTask(Task subTask, int index)
        {
            if (index < 0) index = 0;
            if (index >= SubTasks.Count) index = SubTasks.Count;
            SubTasks.Insert(index, subTask);
            subTask.ParentTask = this;
        }

        public void RemoveSubTask(Task subTask)
        {
            // If subTask is not in the list, the list is unchanged but its parent link is still
            // cleared.
            SubTasks.Remove(subTask);
            subTask.ParentTask = null;
        }

        protected int IndexOf(Task subTask)
        {
            return SubTasks.IndexOf(subTask);
        }

        #endregion

        #region I/O

        /// <summary>
        /// Subclasses are refreshed through UpdateAllTasks before writing; any error is logged and
        /// false is returned.
        /// </summary>
        public bool ExportToStream(Stream stream, TaskParameter taskParameter)
        {
            var success = true;
            try
            {
                UpdateAllTasks(taskParameter);

                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, this);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns null when reading fails or the stream holds something other than a Task;
        /// AtlasTypeBinder takes part in type resolution during deserialization.
        /// </summary>
        public static Task LoadFromStream(Stream stream, TaskParameter taskParameter)
        {
            Task task;

            try
            {
                var formatter = new BinaryFormatter { Binder = new AtlasTypeBinder() };
                task = formatter.Deserialize(stream) as Task;

                if (task != null)
                {
                    task.UpdateAllTasks(taskParameter);
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                task = null;
            }
            return task;
        }
        #endregion

        #region Other Methods

        /// <summary>
        /// Marks this task Skipped and recurses through temporary tasks only, so permanent subtasks
        /// keep their status.
        /// </summary>
        public void Skip()
        {
            TaskStatus.TaskStatus = BatchUpload.TaskStatus.Skipped;
            foreach (Task subTask in TempTasks)
            {
                subTask.Skip();
            }
        }

        /// <summary>
        /// Depth-first search for Failure tasks to skip. With isAffectAll false it stops at the
        /// first one found, and a failed task's own subtasks are then not visited.
        /// </summary>
        public bool SetFailedSkip(bool isAffectAll)
        {
            var found = false;

            if (TaskStatus.TaskStatus == BatchUpload.TaskStatus.Failure)
            {
                Skip();
                found = true;
            }

            if (!found || isAffectAll)
            {
                foreach (var subTask in SubTasks)
                {
                    found = subTask.SetFailedSkip(isAffectAll);
                    if (found && !isAffectAll)
                    {
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Same walk as SetFailedSkip, but a failed task is reset to its initial status, which also
        /// drops its temporary tasks.
        /// </summary>
        public bool UnsetFailed(bool isAffectAll)
        {
            var found = false;

            if (TaskStatus.TaskStatus == BatchUpload.TaskStatus.Failure)
            {
                ResetStatus();
                found = true;
            }

            if (!found || isAffectAll)
            {
                foreach (var subTask in SubTasks)
                {
                    found = subTask.UnsetFailed(isAffectAll);
                    if (found && !isAffectAll)
                    {
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// With isAffectAll true, every task reachable through SubTasks is reset.
        /// </summary>
        public void ResetStatus(bool isAffectAll)
        {
            TaskStatus.Reset();
            ClearTempTasks(false);
            if (isAffectAll)
            {
                foreach (var subTask in SubTasks)
                {
                    subTask.ResetStatus(true);
                }
            }
        }

        /// <summary>
        /// Each subtask's own Clone copies its subtree, and AddSubTask attaches the copy to
        /// parentTask; temporary tasks are not copied.
        /// </summary>
        protected void CloneSubTasks(Task parentTask)
        {
            foreach (var subTask in SubTasks)
            {
                var clone = subTask.Clone();
                parentTask.AddSubTask(clone);
            }
        }

        /// <summary>
        /// Pre-order depth-first search returning the first task whose Title matches; Title must be
        /// non-null on every task visited.
        /// </summary>
        public Task FindTask(string taskTitle)
        {
            Task found = null;
            if (Title.Equals(taskTitle)) found = this;
            else
            {
                foreach (Task subTask in SubTasks)
                {
                    found = subTask.FindTask(taskTitle);
                    if (found != null)
                    {
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Example: the parent holds [A, X, B] and X holds [c1, c2]; index is 1, X is removed
        /// giving [A, B], then c1 is inserted at 1 and c2 at 2, giving [A, c1, c2, B]. The parent
        /// is kept in pt because RemoveSubTask clears ParentTask. Temporary tasks are not moved.
        /// </summary>
        public void RemoveFromParent(bool isPreserveSubtasks)
        {
            if (ParentTask != null)
            {
                var pt = ParentTask;
                var index = ParentTask.IndexOf(this);
                ParentTask.RemoveSubTask(this);
                if (isPreserveSubtasks)
                {
                    var adjust = 0;
                    while (SubTasks.Count > 0)
                    {
                        var subTask = SubTasks[0];
                        RemoveSubTask(subTask);
                        pt.InsertSubTask(subTask, index + adjust);
                        adjust++;
                    }
                }
            }
        }

        /// <summary>
        /// Hook for subclasses to refresh themselves from taskParameter; the base does nothing.
        /// </summary>
        protected virtual void UpdateTask(TaskParameter taskParameter)
        {
        }
        /// <summary>
        /// Visits this task and then each subtask subtree in order, skipping temporary tasks.
        /// </summary>
        public void UpdateAllTasks(TaskParameter taskParameter)
        {
            UpdateTask(taskParameter);
            foreach (var subTask in SubTasks)
            {
                subTask.UpdateAllTasks(taskParameter);
            }
        }
        #endregion

        #region Methods to help with allocating data into the BatchTask

        /// <summary>
        /// Counts this task plus every descendant through both lists, so a lone leaf gives 1 and a
        /// task with two leaf subtasks and one leaf temporary task gives 4.
        /// </summary>
        public int GetTotalTasks()
        {
            var sum = 1;
            foreach (var subTask in SubTasks)
            {
                sum += subTask.GetTotalTasks();
            }

            foreach (var subTask in TempTasks)
            {
                sum += subTask.GetTotalTasks();
            }

            return sum;
        }

        #endregion

        public virtual string Title
        {
            get { return _title; }
            set { _title = value; }
        }
    }

    /// <summary>
    /// Concrete task whose own work always reports success, so it acts mainly as a titled container
    /// for subtasks.
    /// </summary>
    [Serializable]
    public sealed class BatchTaskDetails : Task
    {
        #region Constructors and Destructors

        public BatchTaskDetails(string taskName)
        {
            Title = taskName;
        }

        #endregion

        #region Task Implementation

        protected override bool RunTask(BatchRunTaskParameter parameter)
        {
            return true;
        }

        public override Task Clone()
        {
            // The copy gets a fresh default status, so it starts from the initial state rather
            // than the original's status.
            var copy = new BatchTaskDetails(Title);

            // Clone all the sub tasks!
            CloneSubTasks(copy);

            return copy;
        }

        /// <summary>
        /// Appends clones of the other task's subtasks after any existing ones; current subtasks
        /// are not removed.
        /// </summary>
        public void CopyFrom(BatchTaskDetails batchTask)
        {
            Title = batchTask.Title;
            batchTask.CloneSubTasks(this);
        }

        #endregion
    }

    /// <summary>
    /// Event arguments carrying one typed value.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public T Value { get; set; }

        public EventArgs(T value)
        {
            Value = value;
        }
    }
}
