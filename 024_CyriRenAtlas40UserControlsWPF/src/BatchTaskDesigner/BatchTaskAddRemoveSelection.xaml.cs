#region Namespace Dependencies

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.UserControlsWPF;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

using AtlasCommon = CyriRen.Atlas40.AtlasCommon;
using AtlasCommonClient = CyriRen.Atlas40.AtlasCommonClient;
#endregion

namespace BatchTaskDesigner
{
    /// <summary>
    /// Interaction logic for BatchTaskAddRemoveSelection.xaml
    /// </summary>
    public partial class BatchTaskAddRemoveSelection : frmBase
    {
        #region Member Constants

        /// <summary>
        /// Public static and writable so the static constructor can swap these defaults for label
        /// resources. The x:Static headers in the XAML read them when InitializeComponent runs,
        /// after the static constructor has finished.
        /// </summary>
        public static string STR_TITLE_ID = "@LBL398";
        public static string STR_SELECTED_ID = "@LBL43";
        public static string STR_INDOCUMENT_ID = "@LBL229";
        public static string STR_APPLY_ID = "@LBL109";
        public static string STR_OK_ID = "@LBL37";

        public static string STR_TITLE = "Add/Remove Upload Templates";
        public static string STR_SELECTED = "Selected";
        public static string STR_INDOCUMENT = "In-document Templates";
        public static string STR_APPLY = "Apply";
        public static string STR_OK = "Ok";

        #endregion

        #region Protected Member Fields and Properties

        // object related data sets for the GUI
        private readonly ObservableCollection<TaskViewModel> _selectedTasks;
        private readonly ObservableCollection<TaskViewModel> _availableTasks;
        /// <summary>
        /// The managers are crossed on purpose. Rows in the Selected section report to the
        /// deselected manager, and rows in the document section report to the selected manager.
        /// Each manager's Changed list gathers the rows toggled in its own section.
        /// </summary>
        private readonly TaskItemCheckSelection _deselectedItemsSelectionManager;
        private readonly TaskItemCheckSelection _selectedItemsSelectionManager;
        private readonly PropertyGroupDescription _groupByDataSource;

        // host objects from calling form
        private readonly AtlasCommonClient.BatchUpload.IBatchAddIn _addIn;
        private readonly AtlasCommonClient.BatchUpload.BatchTask _batchTask;

        #endregion

        #region Constructor

        /// <summary>
        /// Replaces the default texts with the label resources
        /// </summary>
        static BatchTaskAddRemoveSelection()
        {
            // Runs once, before the first instance is built, so every dialog shows the resolved
            // labels and not the defaults.
            var labels = AtlasLabelResource.GetLabels(new List<string> { STR_TITLE_ID, STR_SELECTED_ID, STR_INDOCUMENT_ID, STR_APPLY_ID, STR_OK_ID });
            STR_TITLE = labels[STR_TITLE_ID];
            STR_SELECTED = labels[STR_SELECTED_ID];
            STR_INDOCUMENT = labels[STR_INDOCUMENT_ID];
            STR_APPLY = labels[STR_APPLY_ID];
            STR_OK = labels[STR_OK_ID];
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="batchTask"></param>
        /// <param name="addin"></param>
        /// <param name="host"></param>
        public BatchTaskAddRemoveSelection(AtlasCommonClient.BatchUpload.BatchTask batchTask, AtlasCommonClient.BatchUpload.IBatchAddIn addin, AtlasUserControlBase host)
            : base(host)
        {
            _batchTask = batchTask;
            _addIn = addin;
            // Second grouping level for the document section: tasks are grouped by primary data
            // source, and each group's name is the label the converter returns for the host's
            // selected connection.
            _groupByDataSource = new PropertyGroupDescription("Task.Template.PrimaryDataSource",
                new DataSourceToLabelConverter(ClientService.Client(true),
                    host.DataConnectionSelected));
            _selectedTasks = new ObservableCollection<TaskViewModel>();
            _availableTasks = new ObservableCollection<TaskViewModel>();
            _deselectedItemsSelectionManager = new TaskItemCheckSelection(isInitialStateChecked: false);
            _selectedItemsSelectionManager = new TaskItemCheckSelection(isInitialStateChecked: true);

            Width = 339; // looks good with a bit of spacing

            // Must run before PopulateData, because it creates tviSelected and tviInDocument,
            // which receive the ItemsSource.
            InitializeComponent();
            Location();
            PopulateData(batchTask);
        }

        /// <summary>
        /// Populate initial data set
        /// </summary>
        /// <param name="batchTask"></param>
        private void PopulateData(AtlasCommonClient.BatchUpload.BatchTask batchTask)
        {
            // Also runs after every Apply. Clearing the Changed lists here stops a second Apply
            // from repeating the same removals and additions.
            try
            {
                // ensure that the selection managers don't have any reference to any objects
                _deselectedItemsSelectionManager.Changed.Clear();
                _selectedItemsSelectionManager.Changed.Clear();

                 // create the 'Selected' list
                PopulateSelectedTasks(batchTask);
                PopulatedAvailableTasks();
            }
            catch (Exception ex)
            {
                ReportException("Populate tree failed", ex);
            }
        }

        /// <summary>
        /// Populates the Available section
        /// </summary>
        private void PopulatedAvailableTasks()
        {
            // Every template in the document is listed, including ones the batch task already
            // runs. Nothing is filtered against _selectedTasks.
            var alreadySelectedTemplates = _addIn.GetTemplatesInDocument();

            _availableTasks.Clear();

            foreach (var alreadySelectedTemplate in alreadySelectedTemplates)
            {
                var viewModel = BatchTaskViewModelFactory.Create(new AtlasCommonClient.BatchUpload.UploadTask(alreadySelectedTemplate),
                    _selectedItemsSelectionManager);
                _availableTasks.Add(viewModel);
            }

            var collectionView = CollectionViewSource.GetDefaultView(_availableTasks);
            // The default view is shared for the same collection and this method runs again after
            // each Apply. Without the Clear, the group descriptions would stack up.
            collectionView.GroupDescriptions.Clear();
            collectionView.GroupDescriptions.Add(new PropertyGroupDescription("Task.Template.DataConnection.Name"));
            collectionView.GroupDescriptions.Add(_groupByDataSource);
            // Bound to Groups, not to the items. Top nodes are connection names, each holding data
            // source groups, which in turn hold the task rows.
            tviInDocument.ItemsSource = collectionView.Groups;
        }

        /// <summary>
        /// Populates the Selected section
        /// </summary>
        /// <param name="batchTask"></param>
        private void PopulateSelectedTasks(AtlasCommonClient.BatchUpload.BatchTask batchTask)
        {
            _selectedTasks.Clear();

            foreach (var atlasUploadTask in batchTask.GetUploadTasks())
            {
                var viewModel = BatchTaskViewModelFactory.Create(atlasUploadTask, _deselectedItemsSelectionManager);
                // Rows start checked because they are in the task now. Unchecking one records it
                // with the deselected manager for removal.
                viewModel.IsChecked = true;
                _selectedTasks.Add(viewModel);
            }

            tviSelected.ItemsSource = _selectedTasks;
        }

        #endregion

        #region Event Handling

        private void Event_OK(object sender, RoutedEventArgs e)
        {
            try
            {
                ApplyChanges();
                // Close runs only if ApplyChanges did not throw. On failure the error is shown and
                // the dialog stays open.
                Close();
            }
            catch (Exception ex)
            {
                ReportException("OK failed", ex);
            }
        }

        private void Event_Apply(object sender, RoutedEventArgs e)
        {
            try
            {
                ApplyChanges();
            }
            catch (Exception ex)
            {
                ReportException("Apply changes failed", ex);
            }
        }

        /// <summary>
        /// The main tree view has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_TreeItemSelected(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                var model = trv.SelectedItem as TaskViewModel;
                if (model != null)
                {
                    // Only upload tasks with a template get a preview. Any other selection, such
                    // as a group header, leaves the previous preview showing.
                    var uploadTask = model.Task as UploadTask;
                    if (uploadTask != null && uploadTask.Template != null)
                    {
                        // HINT: we want to refresh the content so that the information is correct for this client
                        // users may have different access rights for the upload templates an result in a different outcome
                        // to when the task was inserted or last updated
                        uploadTask.UpdateUploadTemplate(new TaskParameter { AddIn = _addIn });

                        // ItemsSource has to be released before Items.Clear; WPF throws if Items
                        // is modified while ItemsSource is in use.
                        trvPreview.ItemsSource = null;
                        trvPreview.Items.Clear();
                        new UploadTemplatePropertiesPreview(ClientService.Client(true)).PopulateTree(trvPreview, uploadTask.Template, ClientService.Client(true));
                    }
                }
            }
            catch (Exception ex)
            {
                ReportException("TreeItemSelection failed", ex);
            }
        }


        #endregion

        /// <summary>
        /// Raised when the selection changes have been applied
        /// </summary>
        public event EventHandler ChangesApplied;

        /// <summary>
        /// Applies the deselected and selected tasks to the batch task
        /// </summary>
        private void ApplyChanges()
        {
            // HINT: when deselecting we need to promote all sub tasks to the parent - otherwise these tasks will be removed
            foreach (var deselectedItem in _deselectedItemsSelectionManager.Changed)
            {
                var model = deselectedItem as TaskViewModel;
                if (model != null)
                {
                    var task = model.Task;
                    if (task != null)
                    {
                        if (task.ParentTask != null)
                        {
                            // HINT: I need to preserve any sub tasks and move them to the parent at the same locaiton as when this task is deleted
                            int insertIndex = task.ParentTask.SubTasks.IndexOf(task);
                            foreach (var subTask in task.SubTasks)
                            {
                                task.ParentTask.InsertSubTask(subTask, insertIndex++);
                            }

                            task.ParentTask.RemoveSubTask(task);
                        }
                    }
                }
            }

            // Newly checked templates are added to the batch task's own top level.
            foreach (var selectedItem in _selectedItemsSelectionManager.Changed)
            {
                var task = ((TaskViewModel)selectedItem).Task;
                _batchTask.AddSubTask(task);
            }

            // Rebuilds both sections from the updated batch task; this also empties both Changed
            // lists.
            PopulateData(_batchTask);
            // Raised only after every change has been applied without an exception.
            if (ChangesApplied != null)
            {
                ChangesApplied(this, new EventArgs());
            }
        }

        private static void ReportException(string message, Exception exception)
        {
            // Logs the failure and then shows only the exception message, under the dialog title.
            AtlasEventLog.Write("Batch Task Add/Remove selection: " + message, exception);
            MessageBox.Show(exception.Message, STR_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
