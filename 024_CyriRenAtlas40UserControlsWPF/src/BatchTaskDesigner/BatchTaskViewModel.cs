/*
 * Wraps a BatchTask as the root node of a task tree. It builds one TaskViewModel child per
 * sub-task through BatchTaskViewModelFactory. Paired public and private Add, Insert and Remove
 * methods keep the Children collection and the BatchTask's sub-task list in step. Task status
 * changes are relayed as a "Status" property notification, and check-box changes are raised
 * through CheckedChanged, to which a supplied selection object is subscribed. Subscriptions made
 * by RegisterModelEvents, for this node and each attached child, stay in place until
 * UnregisterModelEvents is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

namespace BatchTaskDesigner
{
    public class BatchTaskViewModel : TreeViewModelBase, ITaskViewModel, ICheckable,
        IEditable
    {
        private readonly BatchTask _batchTask;
        private readonly IBatchTaskModelSelection _taskSelection;

        private readonly ObservableCollection<TaskViewModel> _children
            = new ObservableCollection<TaskViewModel>();
        private readonly AtlasSavedQuery _savedQuery;

        /// <summary>
        /// Passing a typed null resolves to the (task, selection) constructor, which chains to the
        /// main one with expansion defaulting to true.
        /// </summary>
        public BatchTaskViewModel(BatchTask batchTask) : this(batchTask, (IBatchTaskModelSelection)null) { }    

        public BatchTaskViewModel(BatchTask batchTask, bool defaultExpanded) : this(batchTask, defaultExpanded, (IBatchTaskModelSelection)null) { }      

        public BatchTaskViewModel(BatchTask batchTask, bool defaultIsExpanded,
            IBatchTaskModelSelection taskSelection)
        {
            _batchTask = batchTask;
            _taskSelection = taskSelection;

            _taskSelection = taskSelection;
            RegisterModelEvents();

            // DefaultIsExpanded has to be set before LoadChildren, because every child built there
            // takes this value.
            DefaultIsExpanded = defaultIsExpanded;
            IsExpanded = defaultIsExpanded;
            LoadChildren();
        }

        public BatchTaskViewModel(BatchTask batchTask,
            IBatchTaskModelSelection taskSelection) : this(batchTask, true, taskSelection) { }

        public BatchTask BatchTask
        {
            get { return this._batchTask; }
        }

        /// <summary>
        /// Applies the flag recursively to each child branch; this node's own IsExpanded is not
        /// changed.
        /// </summary>
        public void SetBranchIsExpanded(bool expanded)
        {
            foreach (TaskViewModel task in Children)
            {
                task.SetBranchIsExpanded(expanded);
            }
        }
        
        /// <summary>
        /// Each call adds another subscription, so calling it twice without unregistering makes
        /// StatusChanged and OnSelectionChanged run twice per event.
        /// </summary>
        public void RegisterModelEvents()
        {
            BatchTask.TaskStatus.TaskStatusChanged += StatusChanged;
            
            // Now listen for change of the check boxes
            if(this._taskSelection != null) this.CheckedChanged +=
                   this._taskSelection.OnSelectionChanged;
        }

        public void UnregisterModelEvents()
        {
            this.BatchTask.TaskStatus.TaskStatusChanged -= StatusChanged;

            if(this._taskSelection != null) this.CheckedChanged -=
                   this._taskSelection.OnSelectionChanged;
        }

        private void StatusChanged(object sender, EventArgs e)
        {
            NotifyStatusChanged();
        }

        public void NotifyStatusChanged()
        {
            NotifyPropertyChanged("Status");
        }

        public ObservableCollection<TaskViewModel> Children
        {
            get { return this._children; }
        }

        /// <summary>
        /// Old children are detached through RemoveSubItemModel, which unhooks their events but
        /// leaves BatchTask.SubTasks untouched. Each sub-task is then wrapped again and attached
        /// view-only, so the model's list is not duplicated.
        /// </summary>
        public void LoadChildren()
        {
            // Clear existing items
            while (this.Children.Count > 0)
            {
                this.RemoveSubItemModel(Children[0]);
            }

            foreach (Task subTask in this.BatchTask.SubTasks)
            {
                var subTaskView = BatchTaskViewModelFactory.Create(
                    subTask, DefaultIsExpanded, this._taskSelection);
                this.AddSubItemModel(subTaskView);
            }
            this.ChildrenLoaded = true;
        }

        /// <summary>
        /// Delegates to each child; this level's own Children collection is not rebuilt.
        /// </summary>
        public void RefreshChildren()
        {
            // Perform a refresh on all for child tasks
            foreach (var task in Children)
            {
                task.RefreshChildren();
            }
        }

        protected bool ChildrenLoaded { get; set; }

        /// <summary>
        /// The batch task is always the root, so its level is fixed at 0.
        /// </summary>
        public int GetNodeLevel()
        {
            return 0;
        }

        /// <summary>
        /// Depth-first search: each child is compared with Equals, then its subtree is searched
        /// before moving to the next sibling. The first match is returned, or null if none is
        /// found.
        /// </summary>
        public TaskViewModel FindTask(Task task)
        {
            TaskViewModel result = null;

            foreach (TaskViewModel subTaskView in this.Children)
            {
                if (subTaskView.Task.Equals(task))
                {
                    result = subTaskView;
                    break;
                }

                result = subTaskView.FindTask(task);
                if (result != null) break;
            }
            return result;
        }

        /// <summary>
        /// Updates both the view collection and the BatchTask. The private AddSubItemModel is used
        /// alone when the model already holds the task.
        /// </summary>
        public void AddSubItem(TaskViewModel taskViewModel)
        {
            this.AddSubItemModel(taskViewModel);

            this.BatchTask.AddSubTask(taskViewModel.Task);
        }

        private void AddSubItemModel(TaskViewModel taskViewModel)
        {
            taskViewModel.RegisterModelEvents();
            taskViewModel.Parent = this;

            this.Children.Add(taskViewModel);
        }

        /// <summary>
        /// The same index is used in Children and in the BatchTask's sub-task list, so the two must
        /// stay aligned.
        /// </summary>
        public void InsertSubItem(TaskViewModel taskViewModel, int index)
        {
            InsertSubItemModel(taskViewModel, index);

            this.BatchTask.InsertSubTask(taskViewModel.Task, index);
        }

        private void InsertSubItemModel(TaskViewModel taskViewModel, int index)
        {
            taskViewModel.Parent = this;
            taskViewModel.RegisterModelEvents();

            this.Children.Insert(index, taskViewModel);
        }

        public void RemoveSubItem(TaskViewModel taskViewModel)
        {
            this.RemoveSubItemModel(taskViewModel);

            this.BatchTask.RemoveSubTask(taskViewModel.Task);
        }

        private void RemoveSubItemModel(TaskViewModel taskViewModel)
        {
            taskViewModel.Parent = null;
            taskViewModel.UnregisterModelEvents();

            Children.Remove(taskViewModel);
        }

        public void MoveTaskDown()
        {
        }

        public void MoveTaskUp()
        {
        }

        /// <summary>
        /// Removes the child and reinserts it one place earlier, so a child at index 2 ends at
        /// index 1. Index 0 is left alone. Removing unhooks the child's events and inserting hooks
        /// them again.
        /// </summary>
        public void MoveSubTaskUp(TaskViewModel subTaskView)
        {
            int currentIndex = IndexOf(subTaskView);
            if (currentIndex > 0)
            {
                this.RemoveSubItem(subTaskView);
                this.InsertSubItem(subTaskView, currentIndex - 1);
            }
        }

        /// <summary>
        /// With three children, a child at index 1 passes the check (1 &lt; 2), is removed and
        /// reinserted at index 2, the last position.
        /// </summary>
        public void MoveSubTaskDown(TaskViewModel subTaskView)
        {
            int currentIndex = IndexOf(subTaskView);
            if (currentIndex < Children.Count - 1)
            {
                RemoveSubItem(subTaskView);
                InsertSubItem(subTaskView, currentIndex + 1);
            }
        }

        protected int IndexOf(TaskViewModel taskView)
        {
            return this.Children.IndexOf(taskView);
        }

        public void Indent()
        {
        }

        /// <summary>
        /// Makes the child the last sub-item of its preceding sibling; a first child stays where it
        /// is. This node is expanded in either case.
        /// </summary>
        public void IndentSub(TaskViewModel taskViewModel)
        {
            int currentIndex = Children.IndexOf(taskViewModel);
            if (currentIndex > 0)
            {
                this.RemoveSubItem(taskViewModel);
                Children[currentIndex - 1].AddSubItem(taskViewModel);
            }
            // Also apply expand to the parent
            this.IsExpanded = true;
        }

        public void Unindent()
        {
        }
        
        public void UnindentSub(TaskViewModel subTaskView)
        {
        }

        public string Title
        {
            get { return this._batchTask.Title; }
            set { this._batchTask.Title = value; }
        }

        /// <summary>
        /// Chains through the (task, selection) constructor, so the node starts expanded.
        /// </summary>
        public BatchTaskViewModel(BatchTask task, AtlasSavedQuery savedQuery,
            IBatchTaskModelSelection taskSelection)
            : this(task, taskSelection)
        {
            this._savedQuery = savedQuery;
        }

        public AtlasSavedQuery SavedQuery
        {
            get { return this._savedQuery; }
        }

        /// <summary>
        /// A node counts as saved exactly when it was created with a saved query.
        /// </summary>
        public bool IsSavedOnDisk
        {
            get { return this.SavedQuery != null; }
        }

        #region Inherited from ICheckable
        private bool _isChecked;

        /// <summary>
        /// Setting through the property always notifies when the value changes.
        /// </summary>
        public bool IsChecked
        {
            get { return this._isChecked; }
            set { SetChecked(value, true); }
        }

        /// <summary>
        /// Listeners on CheckedChanged, including any selection object, run before the "IsChecked"
        /// property notification is raised.
        /// </summary>
        public void NotifyCheckedChanged()
        {
            if (CheckedChanged != null)
                CheckedChanged(this, new EventArgs<ICheckable>(this));

            NotifyPropertyChanged("IsChecked");
        }

        public event EventHandler<EventArgs<ICheckable>> CheckedChanged;

        /// <summary>
        /// Nothing happens when the value is unchanged. Passing isNotify as false updates the flag
        /// silently, with no CheckedChanged or property notification.
        /// </summary>
        public void SetChecked(bool isChecked, bool isNotify)
        {
            if (this._isChecked != isChecked)
            {
                this._isChecked = isChecked;
                if (isNotify)
                {
                    NotifyCheckedChanged();
                }
            }
        }
        #endregion

        private bool _isInEditMode;

        /// <summary>
        /// Raises the notification on every set, even when the value is the same.
        /// </summary>
        public bool IsInEditMode
        {
            get { return this._isInEditMode; }
            set
            {
                this._isInEditMode = value;
                NotifyPropertyChanged("IsInEditMode");
            }
        }

        /// <summary>
        /// Builds an expanded root over a new BatchTask with an empty title.
        /// </summary>
        public static BatchTaskViewModel CreateDummy(IBatchTaskModelSelection taskSelection)
        {
            BatchTask task = new BatchTask(string.Empty);
            return new BatchTaskViewModel(task, taskSelection);
        }
    }
}
