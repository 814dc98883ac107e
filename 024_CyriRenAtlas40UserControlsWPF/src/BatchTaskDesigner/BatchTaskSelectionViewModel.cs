/*
 * Builds the batch task lists a user picks from: tasks stored in the document through the add-in
 * and, when the view settings allow, saved tasks loaded through AtlasUserControlIO. Every view
 * model shares one BatchTaskCheckSelection. Its HasSelectionChanged and UpdateLastSelection pair
 * decides when the navigation pane needs a fresh task. LoadBatchTasks rebuilds both lists and
 * restores the checked item. Delete, rename and import change the store behind a list. Pane
 * changes and double clicks mostly load the navigation pane through LoadNavigationPaneBatchTask.
 * The _isLoadingTask flag keeps those two handlers from running inside each other.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using BatchInsertDuplicate;
using CyriRen.Atlas40.UserControlsWPF;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using System.IO;

namespace BatchTaskDesigner
{
    public class BatchTaskSelectionViewModel
    {

        #region Private Field
        private readonly IBatchAddIn _addIn;
        private readonly BatchTaskSelectionViewSettings _viewSettings;
        /// <summary>
        /// Passed to every BatchTaskViewModel created here, so its Selection can be compared
        /// against the last recorded selection to see whether the user picked something new.
        /// </summary>
        private readonly BatchTaskCheckSelection _taskCheckSelection;

        /// <summary>
        /// Dummy node standing for creating a new task; handlers compare the selection to it by
        /// reference, not by title.
        /// </summary>
        private readonly BatchTaskViewModel _newNodeViewModel;
        private readonly BatchContentPaneBase _contentPane;
        private readonly ClientServiceResilientProxy _client;

        private readonly ObservableCollection<BatchTaskViewModel> _batchTasks = new ObservableCollection<BatchTaskViewModel>();
        private readonly ObservableCollection<BatchTaskViewModel> _savedTasks = new ObservableCollection<BatchTaskViewModel>();

        /// <summary>
        /// Set while a handler is loading a task into the navigation pane; a second call arriving
        /// meanwhile returns without doing anything.
        /// </summary>
        private bool _isLoadingTask;

        public ObservableCollection<BatchTaskViewModel>  BatchTasks
        {
            get { return _batchTasks; }
        }

        public ObservableCollection<BatchTaskViewModel> SavedBatchTasks
        {
            get { return _savedTasks; }
        }

        public BatchTaskCheckSelection TaskCheckSelection
        {
            get { return _taskCheckSelection; }
        }


        public BatchTaskViewModel NewNodeViewModel
        {
            get { return _newNodeViewModel; }
        }

        public BatchTaskSelectionViewSettings ViewSettings
        {
            get { return _viewSettings; }
        }

        #endregion

        #region Const
        /// <summary>
        /// Title given to the blank BatchTask loaded when the new-task node is chosen.
        /// </summary>
        public static string STR_NEW_BATCH_TASK = "New batch task";
        #endregion

        public BatchTaskSelectionViewModel(IBatchAddIn addIn, ClientServiceResilientProxy client, BatchTaskSelectionViewSettings viewSettings, BatchContentPaneBase contentPane)
        {
            _addIn = addIn;
            _contentPane = contentPane;
            _client = client;

            _taskCheckSelection = new BatchTaskCheckSelection();

            // The dummy gets the same check selection, so checking it takes part in the same
            // selection tracking as the real tasks.
            _newNodeViewModel = BatchTaskViewModel.CreateDummy(_taskCheckSelection);
            _viewSettings = viewSettings;
        }

        #region Interface for host 

        /// <summary>
        /// Both lists are cleared first, so repeated calls from RefreshTasks or DeleteBatchTask
        /// rebuild them instead of appending duplicates.
        /// </summary>
        public void LoadBatchTasks()
        {
            BatchTasks.Clear();
            SavedBatchTasks.Clear();

            List<BatchTask> tasks = _addIn.GetBatchTasksInDocument();
            
            // Sort batch tasks by name
            tasks.Sort(delegate (BatchTask item1, BatchTask item2) 
            {
                // Pairs where either task is null or untitled compare as equal (0), so such tasks
                // have no defined place in the order; titled ones sort by culture-aware string
                // order, e.g. "Beta" vs "Alpha" gives a positive result and "Alpha" comes first.
                int result = 0;
                if (item1 != null && item2 != null && !string.IsNullOrEmpty(item1.Title) && !string.IsNullOrEmpty(item2.Title))
                {
                    result = item1.Title.CompareTo(item2.Title);
                }
                return result;
            });
            // Load batch tasks from the document
            foreach (BatchTask task in tasks)
            {
                BatchTasks.Add(new BatchTaskViewModel(task, TaskCheckSelection)
                {
                    IsExpanded = false
                });
            }

            // Load saved batch tasks
            if (ViewSettings.IsSavedTaskVisible)
            {
                // Only queried when saved tasks are shown; a null result leaves SavedBatchTasks
                // empty without error.
                List<KeyValuePair<AtlasSavedQuery, BatchTask>> batchTasks = AtlasUserControlIO.LoadBatchTasks(_client, new TaskParameter() { AddIn = _addIn });
                if (batchTasks != null)
                {
                    foreach (KeyValuePair<AtlasSavedQuery, BatchTask> task in batchTasks)
                    {
                        AtlasSavedQuery query = task.Key;
                        BatchTask batchTask = task.Value;
                        // Saved entries also keep their AtlasSavedQuery, which DeleteBatchTask and
                        // RenameSavedBatchTask need to find the stored copy.
                        SavedBatchTasks.Add(new BatchTaskViewModel(batchTask, query, TaskCheckSelection)
                        {
                            IsExpanded = false
                        });
                    }
                }
            }

            // Runs after both lists are filled, so a selection from before the reload can be
            // matched against the new items.
            CheckFirstBatchTask();
        }

        /// <summary>
        /// Check first batch task when possible
        /// </summary>
        private void CheckFirstBatchTask()
        {
            // With nothing selected the fallback order is first document task, then first saved
            // task, then the new-task node.
            if (TaskCheckSelection.Selection == null)
            {
                // No selection 
                if (BatchTasks.Count > 0)
                {
                    BatchTasks[0].IsChecked = true;
                }
                else if (SavedBatchTasks.Count > 0)
                {
                    SavedBatchTasks[0].IsChecked = true;
                }
                else if (NewNodeViewModel != null)
                {
                    NewNodeViewModel.IsChecked = true;
                }
            }
            else if (TaskCheckSelection.Selection is BatchTaskViewModel)
            {
                // The selection still points at a view model from before the reload, and the lists
                // now hold new instances, so the match is made by title; the first exact,
                // case-sensitive match wins and document tasks are searched before saved ones.
                BatchTask task = ((BatchTaskViewModel)TaskCheckSelection.Selection).BatchTask;
                if (task != null)
                {
                    string checkedBatchTaskTitle = task.Title;

                    bool batchTaskFound = false;
                    List<BatchTaskViewModel> treeViewItems = new List<BatchTaskViewModel>();
                    treeViewItems.AddRange(BatchTasks);
                    treeViewItems.AddRange(SavedBatchTasks);
                    foreach (BatchTaskViewModel item in treeViewItems)
                    {
                        if (item.BatchTask != null && !string.IsNullOrEmpty(item.Title) && item.Title.Equals(checkedBatchTaskTitle))
                        {
                            item.IsChecked = true;
                            batchTaskFound = true;
                            break;
                        }
                    }
                    treeViewItems.Clear();
                    // nothing found, select last item
                    if (!batchTaskFound && NewNodeViewModel != null)
                    {
                        NewNodeViewModel.IsChecked = true;
                    }
                }
            }
        }

        public void RefreshTasks()
        {
            LoadBatchTasks();
        }

        /// <summary>
        /// Save a batch task into the document
        /// </summary>
        /// <param name="task"></param>
        public void ImportBatchTask(BatchTask task)
        {
            // Saves the task's templates into the document, passing ResolveDuplicateDialog.Show as
            // the handler for duplicates. The task itself, not a clone, then goes to the
            // navigation pane. The selection is recorded so a later pane change does not reload
            // it.
            task.SaveTemplatesIntoDocument(_addIn, BatchInsertDuplicate.ResolveDuplicateDialog.Show);
            _contentPane.NavigationPane.LoadBatchTask(task);

            TaskCheckSelection.UpdateLastSelection();
            _contentPane.NavigationPane.NextPane();
        }

        public void DeleteBatchTask(BatchTaskViewModel selection)
        {
            if (selection != null)
            {
                // Membership in SavedBatchTasks decides the store: any other item is treated as a
                // document task and deleted through the add-in.
                bool isSavedQuery = SavedBatchTasks.Contains(selection);

                if (isSavedQuery)
                {
                    SavedBatchTasks.Remove(selection);
                    if (selection.SavedQuery != null)
                    {
                        AtlasUserControlIO.DeleteBatchTask(selection.SavedQuery.QueryName, selection.SavedQuery.IsShared);
                    }
                }
                else
                {
                    BatchTask task = selection.BatchTask;
                    if (task != null)
                    {
                        _addIn.DeleteBatchTaskInDocument(task);
                    }
                }   
                
                // After the reload the new-task node is checked regardless of what
                // CheckFirstBatchTask picked.
                LoadBatchTasks();

                NewNodeViewModel.IsChecked = true;
            }
        }

        /// <summary>
        /// Checks only document tasks, not saved ones, with an ordinal, case-sensitive title
        /// comparison; a null or empty name never matches.
        /// </summary>
        public bool IsBatchTaskInDocument(string name)
        {
            bool isInDocument = false;
            foreach (var i in BatchTasks)
            {
                
                if (i != null && !string.IsNullOrEmpty(i.Title) && i.Title.Equals(name))
                {
                    isInDocument = true;
                    break; 
                }
            }
            return isInDocument;
        }

        public void RenameInDocumentBatchTask(BatchTaskViewModel batchTaskViewModel, string newName)
        {
            // The existing document entry is deleted before the title changes, then the same
            // BatchTask object is saved back; BatchTasks is not reloaded here.
            _addIn.DeleteBatchTaskInDocument(batchTaskViewModel.BatchTask);
            // Change name
            batchTaskViewModel.Title = newName;

            // save the changed batch task into the document
            _addIn.SaveBatchTask(batchTaskViewModel.BatchTask);
        }


        /// <summary>
        /// SavedQuery must be non-null. The old name is QueryName without its extension, e.g.
        /// "Monthly.xml" gives "Monthly". That stripped name is used both to delete the stored task
        /// and as the old-name argument when saving under the new title.
        /// </summary>
        public void RenameSavedBatchTask(BatchTaskViewModel batchTaskViewModel, string newName)
        {
            batchTaskViewModel.Title = newName;

            bool shared = batchTaskViewModel.SavedQuery.IsShared;
            string oldName = Path.GetFileNameWithoutExtension(batchTaskViewModel.SavedQuery.QueryName);
            AtlasUserControlIO.DeleteBatchTask(oldName, shared);

            TaskParameter taskParameter = new TaskParameter();
            taskParameter.AddIn = _addIn;
            AtlasUserControlIO.SaveBatchTask(batchTaskViewModel.BatchTask, shared, oldName, taskParameter);
        }

        /// <summary>
        /// In both branches the chosen task's SavedInfo is copied onto the given task. Only when
        /// the selection changed since it was last recorded is the navigation pane reloaded, with a
        /// clone of the chosen task or a blank new one. If the selection changed to null, nothing
        /// is loaded but the selection is still recorded.
        /// </summary>
        public void OnUpdateBatchTask(BatchTask task)
        {
            if (_taskCheckSelection.HasSelectionChanged())
            {
                if (_taskCheckSelection.Selection != _newNodeViewModel)
                {
                    //If it has been checked, means whether the batch task or the saved task, we need to load the batch task to batch task navigation paheNavigation.

                    BatchTaskViewModel selectedItem = (_taskCheckSelection.Selection as BatchTaskViewModel);
                    if (selectedItem != null)
                    {
                        //tell the navigation pane button which batch task are selected
                        BatchTask currentTask = selectedItem.BatchTask;
                        task.SavedInfo = currentTask.SavedInfo;
                        LoadNavigationPaneBatchTask(currentTask);
                    }
                }
                else
                {
                    LoadNavigationPaneBatchTask(new BatchTask(STR_NEW_BATCH_TASK));
                }
                _taskCheckSelection.UpdateLastSelection();
            }
            else
            {
                if (_taskCheckSelection.Selection != null && _taskCheckSelection.Selection != _newNodeViewModel)
                {
                    BatchTaskViewModel selectedItem = (_taskCheckSelection.Selection as BatchTaskViewModel);
                    if (selectedItem != null)
                    {
                        BatchTask currentTask = selectedItem.BatchTask;
                        task.SavedInfo = currentTask.SavedInfo;
                    }
                }
                
            }
        }

        /// <summary>
        /// The pane gets a clone, so the listed view model's BatchTask is not the object the pane
        /// works on; UpdateAllTasks runs on the clone with the add-in before loading.
        /// </summary>
        public void LoadNavigationPaneBatchTask(BatchTask task)
        {
            BatchTask copy = ObjectCopier.Clone(task);
            copy.UpdateAllTasks(new TaskParameter() { AddIn = _addIn });
            _contentPane.NavigationPane.LoadBatchTask(copy);
        }
        #endregion

        #region Action
        /// <summary>
        /// Ignored while another load runs or when the pane being shown is this view model itself.
        /// Leaving the pane loads the checked task only if the selection changed since last
        /// recorded. A null selection or the new-task node loads a blank task only when creating
        /// new tasks is visible. Recording the selection means switching panes again without a new
        /// pick loads nothing.
        /// </summary>
        public void OnPaneSelectionChanged(object content)
        {
            if (!_isLoadingTask)
            {
                _isLoadingTask = true;
                if (content != this)
                {
                    if (_taskCheckSelection.HasSelectionChanged())
                    {
                        ICheckable selection = _taskCheckSelection.Selection;
                        bool selectionChanged = (selection != null);
                        bool isNewBatchTaskChecked = (selection == NewNodeViewModel);
                        if (selectionChanged && !isNewBatchTaskChecked)
                        {
                            BatchTaskViewModel viewModel = (selection as BatchTaskViewModel);
                            if(viewModel != null)
                            {
                                LoadNavigationPaneBatchTask(viewModel.BatchTask);
                            }
                        }
                        else
                        {
                            if (ViewSettings.IsCreateNewVisible)
                            {
                                LoadNavigationPaneBatchTask(new BatchTask(STR_NEW_BATCH_TASK));
                            }
                        }

                        _taskCheckSelection.UpdateLastSelection();
                    }
                }
                _isLoadingTask = false;
            }
        }

        /// <summary>
        /// taskViewModel must not be null. Loads the task, or a blank one for the new-task node,
        /// and moves to the next pane. The item is then checked and the selection recorded so a
        /// later pane change does not load it again. Returns false only when another load is
        /// running.
        /// </summary>
        public bool OnBatchTaskDoubleClicked(BatchTaskViewModel taskViewModel)
        {
            bool result = false;
            if (!_isLoadingTask)
            {
                _isLoadingTask = true;

                bool isNewBatchTaskChecked = (taskViewModel == NewNodeViewModel);
                if (isNewBatchTaskChecked)
                {
                    LoadNavigationPaneBatchTask(new BatchTask(STR_NEW_BATCH_TASK));
                    _contentPane.NavigationPane.NextPane();
                }
                else
                {
                    LoadNavigationPaneBatchTask(taskViewModel.BatchTask);
                    _contentPane.NavigationPane.NextPane();
                }

                taskViewModel.IsChecked = true;
                _taskCheckSelection.UpdateLastSelection();

                _isLoadingTask = false;

                result = true;
            }
            
            return result;
        }
        #endregion

    }
}
