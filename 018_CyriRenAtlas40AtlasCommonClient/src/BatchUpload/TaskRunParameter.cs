/*
 * Carries the add-in that tasks use while being exported, updated or run. The batch-run subclass
 * also counts completed tasks and forwards each completion to its BatchTask so progress can be
 * reported.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas40.AtlasCommonClient.BatchUpload
{
    public class TaskParameter
    {
        #region Fields

        private IBatchAddIn _addIn;

        #endregion

        #region Properties

        public IBatchAddIn AddIn
        {
            get { return _addIn; }
            set { _addIn = value; }
        }

        #endregion
    }

    public class BatchRunTaskParameter : TaskParameter
    {
        #region Fields

        private readonly List<Task> _completedTasks;
        private readonly BatchTask _batchTask;

        #endregion

        #region Constructors and destructors

        /// <summary>
        /// Returns null for a null batch, because every completion notification is forwarded to it;
        /// the private constructor makes this the only way to build one.
        /// </summary>
        public static BatchRunTaskParameter Create(BatchTask batchTask, IBatchAddIn addin)
        {
            BatchRunTaskParameter found = null;
            if (batchTask != null)
            {
                found = new BatchRunTaskParameter(batchTask) {AddIn = addin};
            }
            return found;
        }

        private BatchRunTaskParameter(BatchTask batchTask)
        {
            _batchTask = batchTask;
            _completedTasks = new List<Task>();
        }

        #endregion Constructors and destructors

        #region Methods
        /// <summary>
        /// Removing before adding keeps each task only once, so finishing the same task twice still
        /// counts 1, and the task moves to the end.
        /// </summary>
        private void AddCompletedTask(Task task)
        {
            if (task != null)
            {
                _completedTasks.Remove(task);
                _completedTasks.Add(task);
            }
        }

        internal void ClearCompletedTasks()
        {
            _completedTasks.Clear();
        }

        /// <summary>
        /// The task is recorded before OnTaskRunCompleted reads NumCompletedTasks, so the reported
        /// count includes it.
        /// </summary>
        internal void NotifyTaskCompleted(Task task)
        {
            AddCompletedTask(task);
            _batchTask.OnTaskRunCompleted(task, this);
        }
        #endregion

        #region Properties

        public int NumCompletedTasks
        {
            get { return _completedTasks.Count; }
        }

        #endregion
    }
}
