/*
 * Builds and edits a tree of task view models that follows a batch task's tree of tasks. The
 * public add, insert and remove methods change both the Children collection and the wrapped task's
 * sub-tasks, so the two keep the same order. Building a node subscribes it to its task's status
 * events and, when a selection object is given, sends its CheckedChanged event to that selection.
 * It then builds child nodes through BatchTaskViewModelFactory from the task's SubTasks. Up, down,
 * indent and unindent are asked of a node but carried out by its Parent, which removes the child
 * and inserts it again. TaskItemCheckSelection records which nodes were ticked away from a
 * starting state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

namespace BatchTaskDesigner
{
    /// <summary>
    /// Keeps track of the checked node of a batch task tree.
    /// </summary>
    public interface IBatchTaskModelSelection
    {
        /// <summary>
        /// In TaskItemCheckSelection, this is the node whose check state changed last.
        /// </summary>
        ICheckable Selection { get; }

        /// <summary>
        /// RegisterModelEvents hooks this to each node's CheckedChanged, so it runs after the
        /// node's IsChecked has already changed.
        /// </summary>
        void OnSelectionChanged(object sender, EventArgs<ICheckable> e);
    }

    /// <summary>
    /// A node of the batch task tree that holds sub-tasks: the batch task itself or one of its tasks.
    /// </summary>
    public interface ITaskViewModel
    {
        ObservableCollection<TaskViewModel> Children { get; }

        TaskViewModel FindTask(Task task);

        void AddSubItem(TaskViewModel taskViewModel);

        /// <summary>
        /// The zero-based index is applied both to Children and to the task's sub-tasks, so the two
        /// lists must already match.
        /// </summary>
        void InsertSubItem(TaskViewModel taskViewModel, int index);

        void RemoveSubItem(TaskViewModel taskViewModel);

        void MoveSubTaskUp(TaskViewModel subTaskView);

        void MoveSubTaskDown(TaskViewModel subTaskView);

        void IndentSub(TaskViewModel taskViewModel);

        void UnindentSub(TaskViewModel subTaskView);

        void SetBranchIsExpanded(bool expanded);

        void RefreshChildren();
    }

    /// <summary>
    /// A task of a batch task tree (an upload or an action task) and its sub-tasks, which mirror
    /// the task's SubTasks in the same order.
    /// </summary>
    public class TaskViewModel : TreeViewModelBase, ITaskViewModel, ICheckable
    {
        private readonly Task _task;
        /// <summary>
        /// May be null; then check changes are reported to no selection.
        /// </summary>
        private readonly IBatchTaskModelSelection _taskSelection;
        /// <summary>
        /// Only the methods below change this collection, which keeps it in step with the task's
        /// SubTasks.
        /// </summary>
        private readonly ObservableCollection<TaskViewModel> _children = new ObservableCollection<TaskViewModel>();
        private bool _isChecked;

        protected TaskViewModel(Task task)
            : this(task, true, null)
        {
        }

        protected TaskViewModel(Task task, IBatchTaskModelSelection taskSelection)
            : this(task, true, taskSelection)
        {
        }

        /// <summary>
        /// DefaultIsExpanded is passed on to every child that LoadChildren builds, so one flag sets
        /// the expansion of the whole subtree.
        /// </summary>
        protected TaskViewModel(Task task, bool defaultIsExpanded, IBatchTaskModelSelection taskSelection)
        {
            _task = task;
            _taskSelection = taskSelection;
            // Subscribes to the task's status and, when a selection is given, forwards check-box
            // changes to it, as BatchTaskViewModel does.
            RegisterModelEvents();
            // LoadChildren reads DefaultIsExpanded, so it must be set before the children are
            // built.
            DefaultIsExpanded = defaultIsExpanded;
            IsExpanded = defaultIsExpanded;
            LoadChildren();
        }

        public Task Task
        {
            get { return _task; }
        }

        /// <summary>
        /// The parent's add, insert and remove methods set this. It is null for a node outside a
        /// tree, and then MoveTaskUp, MoveTaskDown, Indent and Unindent do nothing.
        /// </summary>
        public ITaskViewModel Parent { get; set; }

        public ObservableCollection<TaskViewModel> Children
        {
            get { return _children; }
        }

        public string Title
        {
            get { return _task.Title; }
            set { _task.Title = value; }
        }

        /// <summary>
        /// A task added for one run only (one of its parent's temporary tasks).
        /// </summary>
        public bool IsTempTask
        {
            // A root task with no ParentTask is never temporary.
            get { return _task.ParentTask != null && _task.ParentTask.TempTasks.Contains(_task); }
        }

        /// <summary>
        /// Calling this twice without UnregisterModelEvents subscribes the handlers twice, so each
        /// notification is then raised twice.
        /// </summary>
        public void RegisterModelEvents()
        {
            _task.TaskStatus.TaskStatusChanged += StatusChanged;
            if (_taskSelection != null) CheckedChanged += _taskSelection.OnSelectionChanged;
        }

        /// <summary>
        /// Detaches this node only; child nodes keep their own subscriptions.
        /// </summary>
        public void UnregisterModelEvents()
        {
            _task.TaskStatus.TaskStatusChanged -= StatusChanged;
            if (_taskSelection != null) CheckedChanged -= _taskSelection.OnSelectionChanged;
        }

        /// <summary>
        /// Turns the task's status event into a "Status" property change so that bound views read
        /// it again.
        /// </summary>
        private void StatusChanged(object sender, EventArgs e)
        {
            NotifyStatusChanged();
        }

        public void NotifyStatusChanged()
        {
            NotifyPropertyChanged("Status");
        }

        /// <summary>
        /// Uses the model-only helpers, so the task's SubTasks, which are the source being read,
        /// are left untouched.
        /// </summary>
        public void LoadChildren()
        {
            // Index 0 is removed until the collection is empty, because each removal shifts the
            // remaining items down.
            while (Children.Count > 0)
            {
                RemoveSubItemModel(Children[0]);
            }
            foreach (Task subTask in _task.SubTasks)
            {
                // Building a child runs that child's own LoadChildren, so the whole subtree is
                // rebuilt recursively.
                AddSubItemModel(BatchTaskViewModelFactory.Create(subTask, DefaultIsExpanded, _taskSelection));
            }
        }

        /// <summary>
        /// Rebuilds this node's children, then asks each new child to rebuild its own.
        /// </summary>
        public void RefreshChildren()
        {
            LoadChildren();
            foreach (TaskViewModel task in Children)
            {
                task.RefreshChildren();
            }
        }

        /// <summary>
        /// Gives this node and every descendant the same IsExpanded value, depth first.
        /// </summary>
        public void SetBranchIsExpanded(bool expanded)
        {
            IsExpanded = expanded;
            foreach (TaskViewModel task in Children)
            {
                task.SetBranchIsExpanded(expanded);
            }
        }

        /// <summary>
        /// Depth-first search; null when no node at any depth holds the task.
        /// </summary>
        public TaskViewModel FindTask(Task task)
        {
            // Only descendants are searched; this node's own task is never compared. Each child is
            // checked with Equals before the search goes inside it, so when a task is held twice
            // the first one met in pre-order is returned.
            TaskViewModel result = null;
            foreach (TaskViewModel subTaskView in Children)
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
        /// Compare AddSubItemModel, which changes only the view-model side.
        /// </summary>
        public void AddSubItem(TaskViewModel taskViewModel)
        {
            AddSubItemModel(taskViewModel);
            _task.AddSubTask(taskViewModel.Task);
        }

        private void AddSubItemModel(TaskViewModel taskViewModel)
        {
            taskViewModel.Parent = this;
            Children.Add(taskViewModel);
        }

        /// <summary>
        /// Index 0 puts the node first, and an index equal to Children.Count appends it.
        /// </summary>
        public void InsertSubItem(TaskViewModel taskViewModel, int index)
        {
            taskViewModel.Parent = this;
            Children.Insert(index, taskViewModel);
            _task.InsertSubTask(taskViewModel.Task, index);
        }

        /// <summary>
        /// Parent is cleared before the node is removed from Children and from the task's
        /// sub-tasks.
        /// </summary>
        public void RemoveSubItem(TaskViewModel taskViewModel)
        {
            RemoveSubItemModel(taskViewModel);
            _task.RemoveSubTask(taskViewModel.Task);
        }

        private void RemoveSubItemModel(TaskViewModel taskViewModel)
        {
            taskViewModel.Parent = null;
            Children.Remove(taskViewModel);
        }

        /// <summary>
        /// Example: with children A, B, C, moving C finds index 2, removes C and inserts it at 1,
        /// which gives A, C, B. The first child (index 0) and a node that is not found (-1) stay
        /// where they are.
        /// </summary>
        public void MoveSubTaskUp(TaskViewModel subTaskView)
        {
            int currentIndex = Children.IndexOf(subTaskView);
            if (currentIndex > 0)
            {
                RemoveSubItem(subTaskView);
                InsertSubItem(subTaskView, currentIndex - 1);
            }
        }

        /// <summary>
        /// Removing the node first shrinks the list, so inserting at currentIndex + 1 lands one
        /// place lower. Example: moving A in A, B, C gives B, A, C. The last child does not move.
        /// </summary>
        public void MoveSubTaskDown(TaskViewModel subTaskView)
        {
            int currentIndex = Children.IndexOf(subTaskView);
            if (currentIndex < Children.Count - 1)
            {
                RemoveSubItem(subTaskView);
                InsertSubItem(subTaskView, currentIndex + 1);
            }
        }

        /// <summary>
        /// Makes the task the last child of its preceding sibling.
        /// </summary>
        public void IndentSub(TaskViewModel taskViewModel)
        {
            // Example: indenting B in A, B, C leaves A (now holding B as its last child) and C.
            // The first child has no preceding sibling and stays where it is.
            int currentIndex = Children.IndexOf(taskViewModel);
            if (currentIndex > 0)
            {
                RemoveSubItem(taskViewModel);
                Children[currentIndex - 1].AddSubItem(taskViewModel);
            }
            // This runs even when nothing moved. The sibling that received the task keeps its own
            // expansion state.
            IsExpanded = true;
        }

        /// <summary>
        /// Makes the sub-task the sibling that follows this task in this task's parent.
        /// </summary>
        public void UnindentSub(TaskViewModel subTaskView)
        {
            // The index is read in the parent, and removing the sub-task from this node does not
            // shift it. Example: if this node is at index 2, the sub-task goes to index 3. A node
            // whose Parent is null keeps its sub-task.
            if (Parent != null)
            {
                int index = Parent.Children.IndexOf(this);
                RemoveSubItem(subTaskView);
                Parent.InsertSubItem(subTaskView, index + 1);
            }
        }

        public void MoveTaskUp()
        {
            if (Parent != null) Parent.MoveSubTaskUp(this);
        }

        public void MoveTaskDown()
        {
            if (Parent != null) Parent.MoveSubTaskDown(this);
        }

        public void Indent()
        {
            if (Parent != null) Parent.IndentSub(this);
        }

        public void Unindent()
        {
            if (Parent != null) Parent.UnindentSub(this);
        }

        /// <summary>
        /// Setting the value notifies listeners, but only when the value actually changes.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetChecked(value, true); }
        }

        /// <summary>
        /// Raised with this node as its value, before the PropertyChanged event for IsChecked.
        /// </summary>
        public event EventHandler<EventArgs<ICheckable>> CheckedChanged;

        public void NotifyCheckedChanged()
        {
            if (CheckedChanged != null)
                CheckedChanged(this, new EventArgs<ICheckable>(this));
            NotifyPropertyChanged("IsChecked");
        }

        /// <summary>
        /// With isNotify false the state changes silently: neither CheckedChanged nor
        /// PropertyChanged is raised, so no selection is told.
        /// </summary>
        public void SetChecked(bool isChecked, bool isNotify)
        {
            if (_isChecked != isChecked)
            {
                _isChecked = isChecked;
                if (isNotify)
                {
                    NotifyCheckedChanged();
                }
            }
        }
    }

    /// <summary>
    /// A tree node whose title the user can edit in place.
    /// </summary>
    public interface IEditable
    {
        bool IsInEditMode { get; set; }
    }

    /// <summary>
    /// Collects the tasks the user ticked (isInitialStateChecked true) or unticked (false) in a
    /// list of tasks; ticking back undoes the change.
    /// </summary>
    public class TaskItemCheckSelection : IBatchTaskModelSelection
    {
        /// <summary>
        /// The state that counts as a change: true collects newly ticked nodes, false newly
        /// unticked ones.
        /// </summary>
        private readonly bool _changedState;
        private readonly List<ICheckable> _changed = new List<ICheckable>();

        public TaskItemCheckSelection(bool isInitialStateChecked)
        {
            _changedState = isInitialStateChecked;
        }

        public List<ICheckable> Changed
        {
            get { return _changed; }
        }

        public ICheckable Selection { get; private set; }

        /// <summary>
        /// Example with true as the changed state: ticking a node adds it once, and unticking it
        /// removes it again. The Contains check keeps duplicates out of the list.
        /// </summary>
        public void OnSelectionChanged(object sender, EventArgs<ICheckable> e)
        {
            ICheckable item = e.Value;
            Selection = item;
            if (item.IsChecked == _changedState)
            {
                if (!_changed.Contains(item)) _changed.Add(item);
            }
            else
            {
                _changed.Remove(item);
            }
        }
    }
}
